using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// Pauses play to announce an unlocked ability, then hands off to the level-up upgrade choice when
/// the player continues.
/// </summary>
public class AbilityUnlockUIManager : MonoBehaviour
{
    [Header("Referencias de UI")]
    [SerializeField] private GameObject abilityUnlockPanel;
    [SerializeField] private TextMeshProUGUI abilityNameText;
    [SerializeField] private TextMeshProUGUI abilityDescriptionText;
    [SerializeField] private Image abilityIconImage;
    [SerializeField] private Button continueButton;

    private PlayerProgression playerProgression;

    private void OnEnable()
    {
        // The event is static, so the handler is removed in OnDisable; while this object is
        // disabled, unlocks show no panel.
        PlayerProgression.OnAbilityUnlocked += ShowAbilityUnlockPanel;
    }

    private void OnDisable()
    {
        PlayerProgression.OnAbilityUnlocked -= ShowAbilityUnlockPanel;
    }

    private void Awake()
    {
        playerProgression = FindObjectOfType<PlayerProgression>();
        
        if (abilityUnlockPanel != null)
        {
            abilityUnlockPanel.SetActive(false);
        }

        if (continueButton != null)
        {
            continueButton.onClick.AddListener(OnContinueButtonPressed);
        }
    }

    // Acepta los datos de la habilidad directamente
    private void ShowAbilityUnlockPanel(AbilityData abilityData)
    {
        if (abilityUnlockPanel == null) return;

        // Desactivar el input del jugador ANTES de pausar el juego
        if (playerProgression != null)
        {
            PlayerInput playerInput = playerProgression.GetComponent<PlayerInput>();
            if (playerInput != null)
            {
                playerInput.DeactivateInput();
            }
        }

        // Detener cualquier temblor automático y restaurar tiempo normal
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.StopAllShakes();
        }
        // Called before the pause below, so setting the time scale to 0 is the last write to it
        // here.
        if (TimeManager.Instance != null)
        {
            TimeManager.Instance.RestoreNormalTime();
        }

        // Pausar el juego
        Time.timeScale = 0f;

        // Asegurar que se detenga cualquier temblor
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.StopAllShakes();
        }

        // Actualizar UI con los datos que nos han pasado
        if (abilityNameText != null)
        {
            abilityNameText.text = abilityData.abilityName;
        }
        
        if (abilityDescriptionText != null)
        {
            abilityDescriptionText.text = abilityData.description;
        }
        
        if (abilityIconImage != null)
        {
            abilityIconImage.sprite = abilityData.icon;
            // With no icon the Image is hidden instead of drawing an empty sprite box.
            abilityIconImage.enabled = abilityData.icon != null;
        }

        // Mostrar el panel
        abilityUnlockPanel.SetActive(true);

        // Seleccionar el botón de continuar
        if (continueButton != null)
        {
            // Gives keyboard or gamepad focus to the button, since the player's own input is
            // deactivated.
            EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
        }
    }

    private void OnContinueButtonPressed()
    {
        // Ocultar el panel
        if (abilityUnlockPanel != null)
        {
            abilityUnlockPanel.SetActive(false);
        }
        Debug.Log("Panel de habilidad cerrado. Mostrando selección de mejoras...");

        // AHORA, mostrar el panel de selección de mejoras.
        if (playerProgression != null)
        {
            // The time scale stays at 0 and player input stays deactivated here, so the upgrade
            // choice opens while play is paused.
            playerProgression.TriggerLevelUpImprovementSelection();
        }
    }
}
