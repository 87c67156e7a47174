using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Controla una única carta de mejora en la interfaz de nivel de subida.
/// Muestra la información de la mejora y notifica al LevelUpUIManager cuando es seleccionada.
/// </summary>
public class UpgradeCardController : MonoBehaviour
{
    [Header("Referencias de UI de la Tarjeta")]
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Image iconImage;
    [SerializeField] private Button selectButton;

    private UpgradeData currentUpgrade;
    private LevelUpUIManager uiManager;

    /// <summary>
    /// Inicializa la tarjeta con los datos de la mejora que debe mostrar.
    /// </summary>
    /// <param name="upgradeData">Los datos de la mejora a mostrar.</param>
    /// <param name="manager">Referencia al LevelUpUIManager para notificar la selección.</param>
    public void Initialize(UpgradeData upgradeData, LevelUpUIManager manager)
    {
        // No null check is made on upgradeData, so a null upgrade throws on the name line when
        // nameText is set.
        currentUpgrade = upgradeData;
        uiManager = manager;

        // Actualizar los textos y la imagen de la tarjeta
        if (nameText != null)
            nameText.text = currentUpgrade.upgradeName;
        if (descriptionText != null)
            descriptionText.text = currentUpgrade.description;
        if (iconImage != null)
        {
            iconImage.sprite = currentUpgrade.icon;
            iconImage.enabled = currentUpgrade.icon != null;
        }

        // Conectar el evento del botón
        if (selectButton != null)
            selectButton.onClick.AddListener(OnCardSelected);

    }

    /// <summary>
    /// Se activa cuando el jugador hace clic en esta tarjeta de mejora.
    /// </summary>
    private void OnCardSelected()
    {
        if (uiManager != null && currentUpgrade != null)
        {
            uiManager.SelectUpgrade(currentUpgrade);
        }
    }
    
    private void OnDestroy()
    {
        if (selectButton != null)
        {
            selectButton.onClick.RemoveListener(OnCardSelected);
        }
    }
}
