using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement; 
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Drives the main menu: scene start, quit, progress reset and the permanent-upgrade overlay with
/// gamepad navigation between its card buttons.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    [Header("Navegación con Gamepad")]
    [Tooltip("El primer botón que se seleccionará para la navegación con gamepad.")]
    [SerializeField] private GameObject firstSelectedButton;

    [Header("Configuración de Escenas")]
    [Tooltip("El nombre exacto de la primera escena del juego a cargar.")]
    [SerializeField] private string gameSceneName = "SampleScene"; 

    [Header("Panel Overlay de Upgrades")]
    [Tooltip("El panel completo que contiene todo el sistema de upgrades permanentes.")]
    [SerializeField] private GameObject upgradesOverlayPanel;
    [Tooltip("El fondo semi-transparente del overlay.")]
    [SerializeField] private Image overlayBackground;
    [Tooltip("Botón para cerrar el panel de upgrades.")]
    [SerializeField] private Button closeUpgradesButton;

    [Header("Upgrades System")]
    [Tooltip("Texto que muestra el oro del jugador.")]
    [SerializeField] private TextMeshProUGUI goldText;
    
    [Tooltip("Texto que muestra los cristales del jugador.")]
    [SerializeField] private TextMeshProUGUI crystalsText;
    
    [Tooltip("Texto que muestra la esencia del jugador.")]
    [SerializeField] private TextMeshProUGUI essenceText;
    
    [Tooltip("Contenedor donde se crearán las tarjetas de upgrades.")]
    [SerializeField] private Transform upgradesContainer; 
    
    [Tooltip("Prefab para las tarjetas de upgrades permanentes.")]
    [SerializeField] private GameObject permanentUpgradeCardPrefab;
    
    [Tooltip("Lista de todas las mejoras permanentes disponibles.")]
    [SerializeField] private List<PermanentUpgradeData> allPermanentUpgrades;

    [Header("Compatibilidad (Deprecated)")]
    [Tooltip("Texto que muestra la moneda total del jugador (sistema anterior).")]
    [SerializeField] private TextMeshProUGUI totalCurrencyText;

    private bool isUpgradesOverlayOpen = false;

    void Start()
    {
        // Inicializar el panel de upgrades
        InitializeUpgradesOverlay();
        
        if (firstSelectedButton != null)
        {
            // Clearing the selection first makes the EventSystem treat the next call as a fresh
            // selection even if this button was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(firstSelectedButton);
        }
        
        // Actualizar la visualización de monedas
        UpdateCurrencyDisplay();
        
        // Actualizar las monedas cada segundo para mostrar cambios en tiempo real
        InvokeRepeating("UpdateCurrencyDisplay", 1f, 1f);
    }
    
    /// <summary>
    /// Inicializa el panel overlay de upgrades
    /// </summary>
    private void InitializeUpgradesOverlay()
    {
        // Starts with the overlay hidden, so OpenUpgradesOverlay always begins from a closed state
        // and its open flag matches what is on screen.
        if (upgradesOverlayPanel != null)
        {
            upgradesOverlayPanel.SetActive(false);
        }
        
        if (closeUpgradesButton != null)
        {
            // Listener is added once here in Start; adding it elsewhere as well would make a
            // single click call CloseUpgradesOverlay more than once.
            closeUpgradesButton.onClick.AddListener(CloseUpgradesOverlay);
        }
        
        isUpgradesOverlayOpen = false;
    }

    public void StartGame()
    {
        Debug.Log("Cargando escena de juego: " + gameSceneName);
        // The name must match a scene included in the build, or LoadScene fails at runtime.
        SceneManager.LoadScene(gameSceneName); 
    }

    public void ResetProgressButton()
    {
        Debug.LogWarning("Botón de Resetear Progreso pulsado. Llamando a ResetAllProgress...");
        if (MetaProgressionManager.Instance != null)
        {
            // Only PlayerPrefs is cleared; values already shown or cached in memory stay until
            // they are reloaded, hence the restart message below.
            MetaProgressionManager.Instance.ResetAllProgress();
            Debug.Log("<color=green>¡El progreso ha sido reseteado! Por favor, reinicia el juego para que todos los cambios surtan efecto.</color>");
        }
        else
        {
            Debug.LogError("No se pudo encontrar una instancia de MetaProgressionManager para resetear el progreso.");
        }
    }

    public void QuitGame()
    {
        Debug.Log("Saliendo del juego..."); 
        Application.Quit(); 
    }
    
    // ========== MÉTODOS DEL PANEL OVERLAY DE UPGRADES ==========
    
    /// <summary>
    /// Abre el overlay de upgrades
    /// </summary>
    public void OpenUpgradesOverlay()
    {
        // Guard keeps repeated open requests from rebuilding the cards and stealing gamepad focus
        // again.
        if (isUpgradesOverlayOpen) return;
        
        isUpgradesOverlayOpen = true;
        
        if (upgradesOverlayPanel != null)
        {
            upgradesOverlayPanel.SetActive(true);
        }
        
        // Actualizar la información de monedas
        UpdateCurrencyDisplay();
        
        // Populizar los upgrades
        PopulateUpgradeCards();
        
        Debug.Log("Panel de upgrades abierto");
    }
    
    /// <summary>
    /// Cierra el overlay de upgrades
    /// </summary>
    public void CloseUpgradesOverlay()
    {
        // Without this guard, a second close would reset the selection to the main button even
        // when the overlay was already shut.
        if (!isUpgradesOverlayOpen) return;
        
        isUpgradesOverlayOpen = false;
        
        if (upgradesOverlayPanel != null)
        {
            upgradesOverlayPanel.SetActive(false);
        }
        
        // Restaurar la selección en el botón principal
        if (firstSelectedButton != null)
        {
            EventSystem.current.SetSelectedGameObject(firstSelectedButton);
        }
        
        Debug.Log("Panel de upgrades cerrado");
    }
    
    /// <summary>
    /// Actualiza la visualización de las tres monedas
    /// </summary>
    public void UpdateCurrencyDisplay()
    {
        // Instance creates a manager when none exists, so this check passes in practice; the
        // display reads straight from PlayerPrefs every time.
        if (MetaProgressionManager.Instance == null) return;
        
        MetaProgressionManager progressionManager = MetaProgressionManager.Instance;
        
        // Actualizar texto de oro
        if (goldText != null)
        {
            int goldAmount = progressionManager.LoadCurrency(CurrencyType.Gold);
            goldText.text = string.Format("{0}", goldAmount);
            goldText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Gold);
        }
        
        // Actualizar texto de cristales
        if (crystalsText != null)
        {
            int crystalsAmount = progressionManager.LoadCurrency(CurrencyType.Crystals);
            crystalsText.text = string.Format("{0}", crystalsAmount);
            crystalsText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Crystals);
        }
        
        // Actualizar texto de esencia
        if (essenceText != null)
        {
            int essenceAmount = progressionManager.LoadCurrency(CurrencyType.Essence);
            essenceText.text = string.Format("{0}", essenceAmount);
            essenceText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Essence);
        }
        
        // Compatibilidad: moneda total (deprecated)
        if (totalCurrencyText != null)
        {
            // The total is just the Gold balance, because LoadTotalCurrency returns Gold.
            totalCurrencyText.text = progressionManager.LoadTotalCurrency().ToString();
        }
    }
    
    /// <summary>
    /// Puebla el panel overlay con las tarjetas de mejoras permanentes (nuevo sistema)
    /// </summary>
    private void PopulateUpgradeCards()
    {
        // VALIDACIÓN: Verificar que el contenedor existe
        if (upgradesContainer == null || permanentUpgradeCardPrefab == null)
        {
            Debug.LogError("[MainMenu] upgradesContainer o permanentUpgradeCardPrefab no están asignados");
            return;
        }
        
        // Limpiar el contenedor existente
        for (int i = upgradesContainer.childCount - 1; i >= 0; i--)
        {
            // Destroyed at once, from the last card back: Destroy would wait for the end of the
            // frame, and UpdateGamepadNavigation below would still link and focus the old cards.
            DestroyImmediate(upgradesContainer.GetChild(i).gameObject);
        }
        
        // VALIDACIÓN: Verificar que tenemos mejoras disponibles
        if (allPermanentUpgrades == null || allPermanentUpgrades.Count == 0)
        {
            Debug.LogWarning("[MainMenu] No hay mejoras permanentes configuradas en allPermanentUpgrades");
            // The container was already emptied above, so an empty list leaves a blank panel and
            // no gamepad navigation set up.
            return;
        }
        
        // Crear las tarjetas para cada mejora
        foreach (PermanentUpgradeData upgradeData in allPermanentUpgrades)
        {
            // VALIDACIÓN: Verificar que la mejora no sea null
            if (upgradeData == null)
            {
                Debug.LogError("[MainMenu] Una de las mejoras en allPermanentUpgrades es null. Saltando esta mejora...");
                continue;
            }
            
            // Instanciar la tarjeta
            GameObject cardGO = Instantiate(permanentUpgradeCardPrefab, upgradesContainer);
            
            // Obtener el componente del controlador de tarjeta
            PermanentUpgradeCardController cardController = cardGO.GetComponent<PermanentUpgradeCardController>();
            if (cardController != null)
            {
                try 
                {
                    // Inicializar la tarjeta con los datos de mejora permanente
                    cardController.Initialize(upgradeData, this);
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"[MainMenu] Error al inicializar tarjeta para '{upgradeData.upgradeName}': {e.Message}");
                    // A card that fails to initialize is removed, so one bad data asset does not
                    // leave a half-built card in the list.
                    Destroy(cardGO); // Limpiar la tarjeta fallida
                }
            }
            else
            {
                Debug.LogError("[MainMenu] El prefab de tarjeta no tiene el script PermanentUpgradeCardController");
                Destroy(cardGO);
            }
        }
        
        // Configurar navegación por gamepad después de crear todas las tarjetas
        UpdateGamepadNavigation();
    }
    
    /// <summary>
    /// Método de prueba para añadir monedas rápidamente (SOLO PARA DEBUG)
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void AddTestCurrencies()
    {
        // Calls Instance directly with no null check; Instance creates a manager if none is in the
        // scene.
        MetaProgressionManager.Instance.AddCurrency(CurrencyType.Gold, 1000);
        MetaProgressionManager.Instance.AddCurrency(CurrencyType.Crystals, 50);
        MetaProgressionManager.Instance.AddCurrency(CurrencyType.Essence, 10);
        Debug.Log("Se añadieron 1000 Gold, 50 Crystals, 10 Essence");
        RefreshCurrencyDisplay();
    }
    
    /// <summary>
    /// Método de diagnóstico para verificar todas las mejoras asignadas
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void DebugAllUpgrades()
    {
        Debug.Log("=== DEBUGGING TODOS LOS UPGRADES ===");
        if (allPermanentUpgrades == null || allPermanentUpgrades.Count == 0)
        {
            Debug.LogError("allPermanentUpgrades es null o vacío!");
            return;
        }
        
        // Only null entries are reported; non-null entries just print their index, counted from 1.
        for (int i = 0; i < allPermanentUpgrades.Count; i++)
        {
            var upgrade = allPermanentUpgrades[i];
            Debug.Log($"--- Upgrade {i+1} ---");
            
            if (upgrade == null)
            {
                Debug.LogError($"Upgrade {i+1} es NULL!");
                continue;
            }
        }
    }
    
    /// <summary>
    /// Refresca la visualización de monedas (método público para llamar externamente)
    /// </summary>
    public void RefreshCurrencyDisplay()
    {
        UpdateCurrencyDisplay();
    }

    // === MÉTODO DE NAVEGACIÓN GAMEPAD PARA PERMANENT UPGRADES ===
    public void UpdateGamepadNavigation()
    {
        // Only interactable purchase buttons join the chain, so maxed or unaffordable cards are
        // skipped by up and down movement.
        List<Button> purchaseButtons = new List<Button>();
        
        // Recolectar todos los botones de compra activos en permanent upgrades
        foreach (Transform child in upgradesContainer)
        {
            var controller = child.GetComponent<PermanentUpgradeCardController>();
            if (controller != null && controller.PurchaseButton.interactable)
            {
                purchaseButtons.Add(controller.PurchaseButton);
            }
        }
        
        // Configurar navegación secuencial
        for (int i = 0; i < purchaseButtons.Count; i++)
        {
            // Navigation is a struct, so it is copied, edited and assigned back; editing the copy
            // alone changes nothing.
            Navigation nav = purchaseButtons[i].navigation;
            // Explicit mode forms a loop: close button, then first card, down to the last card,
            // then back to the close button.
            nav.mode = Navigation.Mode.Explicit;
            
            // Conectar con botón anterior
            nav.selectOnUp = i > 0 ? purchaseButtons[i - 1] : closeUpgradesButton;
            // Conectar con botón siguiente
            nav.selectOnDown = i < purchaseButtons.Count - 1 ? purchaseButtons[i + 1] : closeUpgradesButton;
            
            purchaseButtons[i].navigation = nav;
        }
        
        // Configurar botón de cierre
        if (closeUpgradesButton != null)
        {
            Navigation closeNav = closeUpgradesButton.navigation;
            closeNav.mode = Navigation.Mode.Explicit;
            // With no purchasable cards the close button gets no up or down target and stays the
            // only focus.
            closeNav.selectOnUp = purchaseButtons.Count > 0 ? purchaseButtons[purchaseButtons.Count - 1] : null;
            closeNav.selectOnDown = purchaseButtons.Count > 0 ? purchaseButtons[0] : null;
            closeUpgradesButton.navigation = closeNav;
        }
        
        // Seleccionar primer elemento focusable
        GameObject firstSelectable = null;
        if (purchaseButtons.Count > 0)
        {
            firstSelectable = purchaseButtons[0].gameObject;
        }
        else if (closeUpgradesButton != null)
        {
            firstSelectable = closeUpgradesButton.gameObject;
        }
        
        if (firstSelectable != null)
        {
            // Focus goes to the first purchasable card, or to the close button when none can be
            // bought.
            EventSystem.current.SetSelectedGameObject(firstSelectable);
            Debug.Log("Navegación de upgrades configurada. Foco en: " + firstSelectable.name);
        }
    }
}
