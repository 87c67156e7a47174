using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

/// <summary>
/// Handles pausing: freezes time, shows the in-run shop and pause buttons, and turns player input
/// off and on.
/// </summary>
public class PauseManager : MonoBehaviour
{
    [Header("Paneles Principales")]
    [Tooltip("El panel que contiene la UI del juego (izquierda).")]
    [SerializeField] private GameObject leftPanel;
    [Tooltip("El panel que contendrá la tienda de mejoras (derecha).")]
    [SerializeField] private GameObject rightPanel;

    [Header("Elementos de UI Reactivos")]
    [Tooltip("El fondo del panel izquierdo, cuyo alfa cambiará al pausar.")]
    [SerializeField] private Image leftPanelBackground;
    [Tooltip("El contenedor de la UI de la tienda, que se activará al pausar.")]
    [SerializeField] private GameObject storeContainer;
    [Tooltip("El contenedor de los botones de pausa (Reanudar, Salir), que se activará al pausar.")]
    [SerializeField] private GameObject pauseButtonsContainer;
    [Tooltip("El botón que se seleccionará automáticamente al pausar el juego.")]
    [SerializeField] private GameObject firstSelectedButton;

    [Header("Configuración de Pausa")]
    [Tooltip("Color del fondo del panel izquierdo cuando el juego está en pausa.")]
    [SerializeField] private Color leftPanelPausedColor = new Color(0, 0, 0, 0.75f);
    [Tooltip("El nombre exacto de la escena del menú principal a cargar.")]
    [SerializeField] private string mainMenuSceneName = "MainMenu";

    private PlayerInput playerInput;
    private bool isPaused = false;
    private Color leftPanelPlayingColor;

    private void Awake()
    {
        if (leftPanelBackground != null)
        {
            // Guardamos el color transparente original para poder restaurarlo.
            leftPanelPlayingColor = leftPanelBackground.color;
        }
        
        // El juego debe comenzar con la tienda oculta.
        if (storeContainer != null)
        {
            storeContainer.SetActive(false);
        }

        // Y con los botones de pausa también ocultos.
        if (pauseButtonsContainer != null)
        {
            pauseButtonsContainer.SetActive(false);
        }

        // Comprobaciones de seguridad
        if (leftPanel == null || rightPanel == null || leftPanelBackground == null || storeContainer == null || pauseButtonsContainer == null)
        {
            Debug.LogError("PauseManager: Faltan una o más referencias de UI. Por favor, asigna todos los paneles y contenedores en el Inspector.");
            // Disabling the component does not stop public methods like OnPause from running; they
            // still check each reference for null.
            enabled = false;
        }
    }

    // --- MÉTODO GLOBAL PARA MENSAJES --- 
    // Recibe el evento del PlayerInput
    public void OnPause()
    {
        // Called by name from a PlayerInput action using Send Messages, so the method name must
        // match the action.
        TogglePause();
    }

    // Lógica centralizada para alternar entre pausa y reanudación.
    public void TogglePause()
    {
        // Flag is flipped first, then PauseGame or ResumeGame sets it again to the same value, so
        // calling them directly also keeps it in sync.
        isPaused = !isPaused;
        if (isPaused)
        {
            PauseGame();
        }
        else
        {
            ResumeGame();
        }
    }

    public void PauseGame()
    {
        isPaused = true;
        // Time scale 0 stops scaled time updates; UI still responds because the EventSystem runs
        // on unscaled time.
        Time.timeScale = 0f;

        // Hacer el panel izquierdo semi-transparente.
        if (leftPanelBackground != null)
        {
            leftPanelBackground.color = leftPanelPausedColor;
        }

        // Mostrar la tienda y los botones de pausa.
        if (storeContainer != null)
        {
            storeContainer.SetActive(true);
        }
        if (pauseButtonsContainer != null)
        {
            pauseButtonsContainer.SetActive(true);
        }

        // Desactivar el input del jugador para detener el movimiento.
        FindPlayerInputAndSetActive(false);

        // Seleccionar automáticamente el botón inicial de pausa.
        if (firstSelectedButton != null)
        {
            EventSystem.current.SetSelectedGameObject(firstSelectedButton);
        }
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;

        // Restaurar el panel izquierdo a su estado original.
        if (leftPanelBackground != null)
        {
            // Aseguramos que el panel vuelva a no ser transparente.
            leftPanelBackground.color = leftPanelPlayingColor;
        }

        // Ocultar la tienda y los botones de pausa.
        if (storeContainer != null)
        {
            storeContainer.SetActive(false);
        }
        if (pauseButtonsContainer != null)
        {
            pauseButtonsContainer.SetActive(false);
        }

        // Reactivar el input del jugador.
        FindPlayerInputAndSetActive(true);
    }

    private void FindPlayerInputAndSetActive(bool active)
    {
        if (playerInput == null)
        {
            // The PlayerInput is found once and kept; if it is destroyed, the Unity null check
            // makes the next call search again.
            playerInput = FindObjectOfType<PlayerInput>();
        }

        if (playerInput != null)
        {
            if (active)
            {
                playerInput.ActivateInput();
            }
            else
            {
                playerInput.DeactivateInput();
                // The pause action alone stays on, so the same key resumes the game.
                playerInput.actions["Pause"].Enable();
            }
        }
    }

    /// <summary>
    /// Tiende un puente de navegación explícito entre el botón de pausa y el primer botón de la tienda.
    /// </summary>
    /// <param name="firstStoreButton">El primer botón de compra activo en la tienda.</param>
    public void LinkStoreNavigation(Button firstStoreButton)
    {
        if (firstSelectedButton != null && firstStoreButton != null)
        {
            // Obtenemos el componente Button del botón de pausa.
            Button pauseButton = firstSelectedButton.GetComponent<Button>();
            if (pauseButton != null)
            {
                // Creamos una nueva navegación que solo apunta explícitamente a la derecha.
                Navigation nav = pauseButton.navigation;
                // Explicit mode clears automatic neighbours, so the pause button keeps only the
                // targets set on this struct copy plus any set before.
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnRight = firstStoreButton;
                pauseButton.navigation = nav;

                // También hacemos que el primer botón de la tienda pueda volver al botón de pausa.
                Navigation storeNav = firstStoreButton.navigation;
                storeNav.mode = Navigation.Mode.Explicit;
                // Makes the link two-way so the gamepad can leave the shop and return to the pause
                // buttons.
                storeNav.selectOnLeft = pauseButton; // Apunta al botón de pausa.
                firstStoreButton.navigation = storeNav;
            }
        }
        else
        {
            Debug.LogWarning("[GamepadFix] No se pudo crear el puente de navegación: el botón de pausa o el de la tienda son nulos.");
        }
    }

    public void GoToMainMenu()
    {
        // Nos aseguramos de que el tiempo vuelva a la normalidad antes de cambiar de escena.
        Time.timeScale = 1f;
        Debug.Log("Volviendo al menú principal: " + mainMenuSceneName);
        SceneManager.LoadScene(mainMenuSceneName);
    }
}
