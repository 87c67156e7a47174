using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Cierra la elección de mejora al subir de nivel: la carta elegida (UpgradeCardController) aplica
/// su mejora al PlayerStats del jugador, el panel de las cartas se oculta y el juego se reanuda.
/// La elección se abre en pausa y con el input del jugador desactivado (AbilityUnlockUIManager la
/// deja así), por eso al cerrarla vuelven el tiempo y el input.
/// </summary>
public class LevelUpUIManager : MonoBehaviour
{
    [Header("Referencias de UI")]
    [Tooltip("Panel que contiene las cartas de mejora. Se oculta al elegir una.")]
    [SerializeField] private GameObject levelUpPanel;

    private PlayerStats playerStats;

    /// <summary>
    /// Aplica la mejora elegida al jugador y cierra la elección.
    /// </summary>
    /// <param name="upgrade">Los datos de la mejora de la carta seleccionada.</param>
    public void SelectUpgrade(UpgradeData upgrade)
    {
        // Se busca una vez y se guarda; si el jugador se destruye, el null de Unity hace que se
        // vuelva a buscar.
        if (playerStats == null)
        {
            playerStats = FindObjectOfType<PlayerStats>();
        }

        if (playerStats != null)
        {
            playerStats.ApplyUpgrade(upgrade);
            Debug.Log($"Mejora seleccionada: {upgrade.upgradeName}");
        }
        else
        {
            Debug.LogError("LevelUpUIManager: no se encontró PlayerStats en la escena. La mejora no se aplicó.");
        }

        CloseSelection();
    }

    private void CloseSelection()
    {
        // Oculto, ningún botón de carta puede volver a pulsarse.
        if (levelUpPanel != null)
        {
            levelUpPanel.SetActive(false);
        }

        Time.timeScale = 1f;

        if (playerStats != null)
        {
            PlayerInput playerInput = playerStats.GetComponent<PlayerInput>();
            if (playerInput != null)
            {
                playerInput.ActivateInput();
            }
        }
    }
}
