using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Controla un único item de mejora en la tienda del juego. Maneja su propia presentación
/// visual, incluyendo el nombre, coste and overlays de estado (Comprado, No disponible).
/// </summary>
public class StoreItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    
    [Header("Referencias de UI del Item")]
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private Image iconImage;
    [SerializeField] private Button purchaseButton;

    // Overlay que se muestra cuando la mejora ya ha sido comprada.
    [SerializeField] private GameObject purchasedOverlay;
    // Overlay que se muestra cuando el jugador no tiene suficiente moneda para comprar.
    [SerializeField] private GameObject unaffordableOverlay;

    /// <summary>
    /// These fields are only set by Setup. Any card used before Setup runs has null data and
    /// managers.
    /// </summary>
    private PermanentUpgradeData upgradeData;
    private InGameStoreUI storeManager;
    private MetaProgressionManager metaProgressionManager;
    private GameManager gameManager;

    /// <summary>
    /// Configura la tarjeta con los datos de una mejora permanente.
    /// </summary>
    /// <param name="data">El puntero al ScriptableObject con los datos de la mejora.</param>
    public void Setup(PermanentUpgradeData data, InGameStoreUI manager)
    {
        upgradeData = data;
        storeManager = manager;
        // The manager singletons are cached at setup time. GameManager may be null, and
        // UpdateVisualState then treats the currency as 0, for example showing a cost of 50 as
        // unaffordable.
        metaProgressionManager = MetaProgressionManager.Instance;
        gameManager = GameManager.Instance;

        if (upgradeData == null)
        {
            Debug.LogError("Setup llamado con UpgradeData nulo.");
            gameObject.SetActive(false);
            return;
        }

        nameText.text = upgradeData.upgradeName;

        // El precio ahora siempre es un número simple, independientemente de la moneda.
        priceText.text = upgradeData.cost.ToString();

        iconImage.sprite = upgradeData.icon;

        // AddListener runs on every Setup call. Calling Setup again on the same card would fire
        // the purchase handler more than once per click.
        purchaseButton.onClick.AddListener(OnPurchaseButtonClicked);

        UpdateVisualState();
    }

    /// <summary>
    /// Actualiza el estado visual de la tarjeta (comprado, disponible, etc.) y el estado del botón.
    /// </summary>
    private void UpdateVisualState()
    {
        // metaProgressionManager is used without a null check, so Setup needs a
        // MetaProgressionManager instance to exist.
        bool isPurchased = metaProgressionManager.IsUpgradePurchased(upgradeData.upgradeID);

        int currentCurrency = gameManager != null ? gameManager.CurrentCurrency : 0;
        bool canAfford = currentCurrency >= upgradeData.cost;
        Debug.Log($"[StoreItemDebug] Chequeando item: '{upgradeData.upgradeName}' | Coste: {upgradeData.cost} | Moneda del jugador: {currentCurrency} | ¿Puede comprar?: {canAfford} | ¿Ya comprado?: {isPurchased}");

        if (isPurchased)
        {
            purchaseButton.interactable = false; // Deshabilitar el botón es suficiente.
            if (purchasedOverlay != null) purchasedOverlay.SetActive(true);
            if (unaffordableOverlay != null) unaffordableOverlay.SetActive(false);
        }
        else // No está comprado, ahora evaluamos si es asequible
        {
            if (purchasedOverlay != null) purchasedOverlay.SetActive(false);
            purchaseButton.interactable = canAfford;
            if (unaffordableOverlay != null) unaffordableOverlay.SetActive(!canAfford);
        }
    }

    /// <summary>
    /// Acción que se ejecuta al hacer clic en el botón de compra.
    /// </summary>
    private void OnPurchaseButtonClicked()
    {
        // Doble comprobación por seguridad.
        if (metaProgressionManager.IsUpgradePurchased(upgradeData.upgradeID))
        {
            // Ya está comprado, no hacer nada.
            return;
        }

        // An upgrade with levels is paid by PurchaseUpgrade itself; one without levels is paid
        // here first. If the purchase fails, no stats are applied.
        if ((upgradeData.HasLevels || gameManager.SpendCurrency(upgradeData.cost))
            && metaProgressionManager.PurchaseUpgrade(upgradeData))
        {
            Debug.Log($"Mejora '{upgradeData.upgradeName}' comprada con éxito.");

            // --- REFRESCAR INMEDIATO --- 
            // Buscamos al jugador en escena y le decimos que actualice sus stats al instante.
            PlayerStats playerStats = FindObjectOfType<PlayerStats>();
            if (playerStats != null)
            {
                playerStats.ApplyPermanentUpgrade(upgradeData);
            }
            // This call passes true and rebuilds the store right after a purchase, so the other
            // cards can update their affordability against the new balance.
            storeManager.GenerateStoreItems(true);
        }
        else
        {
            Debug.Log($"No se pudo comprar la mejora '{upgradeData.upgradeName}'. Fondos insuficientes.");
        }
    }

    /// <summary>
    /// Only this card's own handler is removed from the button.
    /// </summary>
    private void OnDestroy()
    {
        if (purchaseButton != null)
        {
            purchaseButton.onClick.RemoveListener(OnPurchaseButtonClicked);
        }
    }
    
    // --- Implementación de la interfaz de eventos de ratón ---

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (storeManager != null && upgradeData != null)
        {
            storeManager.ShowDescription(upgradeData.description);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (storeManager != null)
        {
            storeManager.HideDescription();
        }
    }
}
