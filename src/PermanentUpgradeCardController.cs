/*
 * Drives one upgrade card in a menu. It fills the card's texts and icon from a
 * PermanentUpgradeData, reads the player's level and currencies from the MetaProgressionManager
 * singleton, and enables the purchase button only when the next purchase is affordable. Initialize
 * must run first: it stores the data and one of two menu managers, then SetupCard checks the
 * required widgets and calls UpdateCardState. UpdateCardState takes the levelled path when
 * HasLevels is true and the single-purchase path otherwise, and both send the price through the
 * cost-format helpers. A click runs OnPurchaseAttempt, which buys through the manager, redraws the
 * card and asks the stored menu manager to refresh its currency display and gamepad navigation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controla tarjeta individual de mejora
/// </summary>
public class PermanentUpgradeCardController : MonoBehaviour
{
    /// <summary>
    /// nameText and iconImage are optional: when they are unassigned, SetupCard logs an error and
    /// carries on. purchaseButton and descriptionText are required: without either one, SetupCard
    /// stops before UpdateCardState runs.
    /// </summary>
    [Header("Referencias de UI")]
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Image iconImage;
    [SerializeField] private Button purchaseButton;
    /// <summary>
    /// Shown only for a bought single-purchase upgrade; the levelled path always hides it.
    /// </summary>
    [SerializeField] private GameObject purchasedOverlay;

    /// <summary>
    /// The three per-currency texts are the first place a price is drawn, and each is shown only
    /// for a currency whose amount is above zero. goldCostText also carries the COMPRADO and MÁXIMO
    /// labels. currencyContainer is hidden when every amount is zero, forced visible for those
    /// labels, and its layout group is reconfigured on each price update.
    /// </summary>
    [Header("Referencias de Monedas (Independientes)")]
    [SerializeField] private GameObject currencyContainer; // Contenedor para múltiples monedas
    [SerializeField] private TextMeshProUGUI goldCostText;
    [SerializeField] private TextMeshProUGUI crystalsCostText;
    [SerializeField] private TextMeshProUGUI essenceCostText;

    /// <summary>
    /// costText receives the price only when goldCostText, crystalsCostText and essenceCostText are
    /// all unassigned. It receives a label only when goldCostText is missing, and it also receives
    /// the error text from the levelled path. If it is left empty in the Inspector, SetupCard fills
    /// it from the card's children and keeps that choice for later calls.
    /// </summary>
    [Header("Compatibilidad (Obsoleto)")]
    [SerializeField] private TextMeshProUGUI costText; // Para retrocompatibilidad

    /// <summary>
    /// These level widgets are written only on the levelled path. The single-purchase path
    /// deactivates their GameObjects, and nothing in this class activates them again.
    /// </summary>
    [Header("Sistema de Niveles")]
    [SerializeField] private TextMeshProUGUI levelText; // "Lv 2/5"
    [SerializeField] private Image levelProgressBar; // Barra de progreso de niveles
    [SerializeField] private TextMeshProUGUI nextLevelText; // "Siguiente: 15% cristales"
    /// <summary>
    /// Active only when the saved level has reached MaxLevel.
    /// </summary>
    [SerializeField] private GameObject maxLevelOverlay; // Overlay para nivel máximo

    /// <summary>
    /// The flag gates only the Debug.Log traces; LogError calls and the purchase result messages
    /// print regardless.
    /// </summary>
    [Header("Debug")]
    [SerializeField] private bool enableDetailedLogging = true;

    /// <summary>
    /// Set by Initialize and read by every update and purchase step, which assume Initialize has
    /// already run.
    /// </summary>
    private PermanentUpgradeData upgradeData;
    /// <summary>
    /// Each Initialize overload sets one manager and nulls the other, so after a purchase only the
    /// manager passed most recently is refreshed.
    /// </summary>
    private HangarUIManager hangarManager;
    private MainMenuManager mainMenuManager;

    // Propiedad pública para acceder al botón de compra
    public Button PurchaseButton => purchaseButton;

    /// <summary>
    /// Binds the card to an upgrade shown in the hangar menu and draws it at once; calling it again
    /// rebinds and redraws the same card.
    /// </summary>
    public void Initialize(PermanentUpgradeData data, HangarUIManager manager)
    {
        upgradeData = data;
        hangarManager = manager;
        mainMenuManager = null; // Asegurar que esté limpio
        SetupCard();
    }

    /// <summary>
    /// Same as the hangar overload, but for the main menu, whose manager exposes the same two
    /// refresh calls used after a purchase.
    /// </summary>
    public void Initialize(PermanentUpgradeData data, MainMenuManager manager)
    {
        upgradeData = data;
        mainMenuManager = manager;
        hangarManager = null; // Asegurar que esté limpio
        SetupCard();
    }

    /// <summary>
    /// Checks run in a fixed order. Null data comes first, then nameText and iconImage (logged
    /// only), then purchaseButton, descriptionText and costText, any of which ends setup before
    /// UpdateCardState. Because the listener is attached before the descriptionText and costText
    /// checks, a card that stops at one of them still reacts to clicks.
    /// </summary>
    private void SetupCard()
    {
        if (enableDetailedLogging)
        {
            Debug.Log($"[SetupCard] Iniciando configuración para upgrade: {(upgradeData != null ? upgradeData.upgradeName : "NULL")}");
        }

        if (upgradeData == null)
        {
            Debug.LogError("SetupCard: upgradeData es null", this);
            return;
        }

        // Verificar cada componente antes de usarlo
        if (enableDetailedLogging)
        {
            Debug.Log($"[SetupCard] Verificando componentes UI para {upgradeData.upgradeName}:");
            Debug.Log($"  - nameText: {(nameText != null ? "OK" : "NULL")}");
            Debug.Log($"  - descriptionText: {(descriptionText != null ? "OK" : "NULL")}");
            Debug.Log($"  - costText: {(costText != null ? "OK" : "NULL")}");
            Debug.Log($"  - iconImage: {(iconImage != null ? "OK" : "NULL")}");
            Debug.Log($"  - purchaseButton: {(purchaseButton != null ? "OK" : "NULL")}");
            Debug.Log($"  - purchasedOverlay: {(purchasedOverlay != null ? "OK" : "NULL")}");
            Debug.Log($"  - levelText: {(levelText != null ? "OK" : "NULL")}");
            Debug.Log($"  - levelProgressBar: {(levelProgressBar != null ? "OK" : "NULL")}");
            Debug.Log($"  - nextLevelText: {(nextLevelText != null ? "OK" : "NULL")}");
            Debug.Log($"  - maxLevelOverlay: {(maxLevelOverlay != null ? "OK" : "NULL")}");
        }

        // Configurar componentes básicos con verificaciones
        if (nameText != null)
        {
            nameText.text = upgradeData.upgradeName ?? "Sin nombre";
            if (enableDetailedLogging)
            {
                Debug.Log($"[SetupCard] nameText configurado: {nameText.text}");
            }
        }
        else
        {
            Debug.LogError("SetupCard: nameText no está asignado", this);
        }

        if (iconImage != null)
        {
            iconImage.sprite = upgradeData.icon;
            if (enableDetailedLogging)
            {
                Debug.Log($"[SetupCard] iconImage configurado: {(upgradeData.icon != null ? upgradeData.icon.name : "NULL")}");
            }
        }
        else
        {
            Debug.LogError("SetupCard: iconImage no está asignado", this);
        }

        if (purchaseButton != null)
        {
            // SetupCard runs on every Initialize, so the listener is removed before it is added:
            // a card initialized again still makes one purchase attempt per click.
            purchaseButton.onClick.RemoveListener(OnPurchaseAttempt);
            purchaseButton.onClick.AddListener(OnPurchaseAttempt);
            if (enableDetailedLogging)
            {
                Debug.Log($"[SetupCard] purchaseButton configurado con listener");
            }
        }
        else
        {
            Debug.LogError("SetupCard: purchaseButton no está asignado", this);
            return; // Este es crítico, no podemos continuar sin él
        }

        // Verificar descriptionText
        if (descriptionText == null)
        {
            Debug.LogError("SetupCard: descriptionText no está asignado - ESTO CAUSARÁ ERROR", this);
            return; // No podemos continuar sin descriptionText
        }

        // Verificar costText pero buscar alternativas si es null
        if (costText == null)
        {
            if (enableDetailedLogging)
            {
                Debug.Log($"[SetupCard] costText no está asignado, buscando texto alternativo...");
            }

            // The found text is written into the costText field itself, so later SetupCard calls
            // skip the search and the error handlers further down can write to it.
            costText = FindAppropriateTextForCost();
            
            if (costText != null)
            {
                if (enableDetailedLogging)
                {
                    Debug.Log($"[SetupCard] Usando {costText.name} como costText temporal");
                }
            }
            else
            {
                Debug.LogError("SetupCard: No se encontró ningún texto apropiado que pueda usarse como costText", this);
                return;
            }
        }

        // Llamar a UpdateCardState con las verificaciones ya hechas
        if (enableDetailedLogging)
        {
            Debug.Log($"[SetupCard] Llamando a UpdateCardState()...");
        }
        UpdateCardState();
        
        if (enableDetailedLogging)
        {
            Debug.Log($"[SetupCard] Configuración completada para {upgradeData.upgradeName}");
        }
    }

    /// <summary>
    /// Actualiza la tarjeta según el sistema de niveles o el sistema anterior.
    /// </summary>
    private void UpdateCardState()
    {
        // Redraws the whole card from the current saved state. It is called at the end of
        // SetupCard and again after each successful purchase. MetaProgressionManager.Instance is
        // read on every call. When it is missing, the button is disabled and the texts keep
        // whatever they showed before.
        if (enableDetailedLogging)
        {
            Debug.Log($"[UpdateCardState] Iniciando para {upgradeData.upgradeName}");
        }

        MetaProgressionManager metaManager = MetaProgressionManager.Instance;
        if (metaManager == null)
        {
            Debug.LogError("UpdateCardState: MetaProgressionManager no encontrado", this);
            purchaseButton.interactable = false;
            return;
        }

        // Nuevo sistema de niveles
        if (upgradeData.HasLevels)
        {
            // HasLevels chooses between an upgrade bought one level at a time and a single
            // purchase tracked only as bought or not bought.
            UpdateCardStateWithLevels(metaManager);
        }
        else
        {
            // Fallback al sistema original anterior si no tiene niveles configurados
            UpdateCardStateOldSystem(metaManager);
        }
    }

    /// <summary>
    /// Actualiza tarjeta con sistema de niveles
    /// </summary>
    private void UpdateCardStateWithLevels(MetaProgressionManager metaManager)
    {
        // Shows the level owned and the description and cost of the next level, and allows a
        // purchase while the player can pay for it. Each lookup sits in its own try block, so one
        // failing description or cost leaves the rest of the card drawn. Failures outside those
        // blocks fall to the outer catch, which shows an error state and disables the button.
        if (enableDetailedLogging)
        {
            Debug.Log($"[UpdateCardStateWithLevels] Iniciando para {upgradeData.upgradeName}");
        }

        try
        {
            if (enableDetailedLogging)
            {
                Debug.Log($"[UpdateCardStateWithLevels] Obteniendo nivel actual...");
            }

            // Example: with MaxLevel 5 and a saved level of 2, nextLevel is 3, isMaxLevel is false
            // and levelText reads "Lv 2/5". At a saved level of 5 or more, isMaxLevel is true and
            // the card switches to its maximum state.
            int currentLevel = metaManager.GetUpgradeLevel(upgradeData.upgradeID);
            int nextLevel = currentLevel + 1;
            bool isMaxLevel = currentLevel >= upgradeData.MaxLevel;

            if (enableDetailedLogging)
            {
                Debug.Log($"[UpdateCardStateWithLevels] Nivel actual: {currentLevel}, Siguiente: {nextLevel}, Es máximo: {isMaxLevel}");
            }

            // Actualizar texto de nivel
            if (levelText != null)
            {
                levelText.text = $"Lv {currentLevel}/{upgradeData.MaxLevel}";
                if (enableDetailedLogging)
                {
                    Debug.Log($"[UpdateCardStateWithLevels] levelText actualizado: {levelText.text}");
                }
            }

            // Actualizar barra de progreso
            if (levelProgressBar != null)
            {
                // The fill runs from 0 at level 0 to 1 at MaxLevel; for example, level 2 of 5
                // gives 2/5 = 0.4.
                float progress = (float)currentLevel / upgradeData.MaxLevel;
                levelProgressBar.fillAmount = progress;
                if (enableDetailedLogging)
                {
                    Debug.Log($"[UpdateCardStateWithLevels] levelProgressBar actualizado: {progress}");
                }
            }

            // Configurar overlays
            if (purchasedOverlay != null)
            {
                // En el nuevo sistema, "comprado" no existe, siempre está desbloqueado
                purchasedOverlay.SetActive(false);
            }
            
            if (maxLevelOverlay != null)
            {
                maxLevelOverlay.SetActive(isMaxLevel);
            }

            if (enableDetailedLogging)
            {
                Debug.Log($"[UpdateCardStateWithLevels] Overlays configurados");
            }

            // At the maximum, the description is the one for the current level. The price area
            // shows MÁXIMO in green through goldCostText, and nextLevelText is emptied rather than
            // hidden.
            if (isMaxLevel)
            {
                if (enableDetailedLogging)
                {
                    Debug.Log($"[UpdateCardStateWithLevels] Configurando estado máximo nivel...");
                }

                // MAX LEVEL - No se puede comprar más
                purchaseButton.interactable = false;
                var maxDescription = upgradeData.GetDescriptionForLevel(currentLevel);
                descriptionText.text = $"MÁXIMO: {maxDescription}";
                
                // Aplicar formato especial para nivel máximo
                ApplySpecialCostFormat("MÁXIMO", Color.green);
                
                // Ocultar texto de siguiente nivel ya que no hay más niveles
                if (nextLevelText != null)
                {
                    nextLevelText.text = "";
                }

                if (enableDetailedLogging)
                {
                    Debug.Log($"[UpdateCardStateWithLevels] Estado máximo nivel configurado");
                }
            }
            else
            {
                if (enableDetailedLogging)
                {
                    Debug.Log($"[UpdateCardStateWithLevels] Configurando estado normal...");
                }

                // Mostrar nivel actual
                if (currentLevel > 0)
                {
                    // Level 0 means nothing is bought yet, so the base description is shown
                    // instead of a level description. From level 1 on, the level's description is
                    // prefixed with "Actual:".
                    try
                    {
                        var currentDescription = upgradeData.GetDescriptionForLevel(currentLevel);
                        descriptionText.text = $"Actual: {currentDescription}";
                        
                        if (enableDetailedLogging)
                        {
                            Debug.Log($"[UpdateCardStateWithLevels] Descripción actual configurada: {currentDescription}");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError($"[UpdateCardStateWithLevels] Error en GetDescriptionForLevel({currentLevel}): {ex.Message}");
                        descriptionText.text = "Actual: Error al cargar descripción";
                    }
                }
                else
                {
                    descriptionText.text = upgradeData.description;
                    if (enableDetailedLogging)
                    {
                        Debug.Log($"[UpdateCardStateWithLevels] Descripción base configurada");
                    }
                }

                // Mostrar próximo nivel
                if (nextLevelText != null)
                {
                    // In this branch, nextLevel is one above the current level and at most
                    // MaxLevel, so the description asked for is that of the level the button would
                    // buy.
                    try
                    {
                        var nextDescription = upgradeData.GetDescriptionForLevel(nextLevel);
                        nextLevelText.text = $"Siguiente: {nextDescription}";
                        
                        if (enableDetailedLogging)
                        {
                            Debug.Log($"[UpdateCardStateWithLevels] Descripción siguiente configurada: {nextDescription}");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError($"[UpdateCardStateWithLevels] Error en GetDescriptionForLevel({nextLevel}): {ex.Message}");
                        nextLevelText.text = "Siguiente: Error al cargar descripción";
                    }
                }

                // Mostrar costo
                try
                {
                    // The cost is read again in the next try block, so a failure while formatting
                    // the price does not stop the button state from being set. canAfford comes
                    // from HasEnough on the loaded currency collection and is a single value
                    // shared by every currency text.
                    var cost = upgradeData.GetCostForLevel(nextLevel);
                    var canAfford = metaManager.LoadAllCurrencies().HasEnough(cost);
                    ApplyImprovedCostFormat(cost, canAfford);
                    
                    if (enableDetailedLogging)
                    {
                        Debug.Log($"[UpdateCardStateWithLevels] Costo siguiente configurado: {cost}");
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"[UpdateCardStateWithLevels] Error en GetCostForLevel({nextLevel}): {ex.Message}");
                    costText.text = "Error";
                    costText.color = Color.red;
                }

                // Verificar si puede comprar
                try
                {
                    // The button state depends only on this check; for it to match the price shown
                    // above, both blocks must use the same nextLevel.
                    var costToBuy = upgradeData.GetCostForLevel(nextLevel);
                    bool canAfford = metaManager.LoadAllCurrencies().HasEnough(costToBuy);
                    purchaseButton.interactable = canAfford;
                    
                    if (enableDetailedLogging)
                    {
                        Debug.Log($"[UpdateCardStateWithLevels] Interacción del botón: {canAfford}");
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"[UpdateCardStateWithLevels] Error verificando si se puede comprar: {ex.Message}");
                    purchaseButton.interactable = false;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Reached by failures outside the inner try blocks, such as reading the saved level;
            // the card then shows a generic error and cannot be bought.
            Debug.LogError($"[UpdateCardStateWithLevels] Error general: {ex.Message}");
            
            // Configurar estado de error
            descriptionText.text = "Error al cargar datos";
            costText.text = "Error";
            costText.color = Color.red;
            purchaseButton.interactable = false;
        }
    }

    /// <summary>
    /// Sistema anterior para retrocompatibilidad
    /// </summary>
    private void UpdateCardStateOldSystem(MetaProgressionManager metaManager)
    {
        // Verificación de seguridad
        if (upgradeData == null)
        {
            Debug.LogError("UpdateCardStateOldSystem: upgradeData es null", this);
            purchaseButton.interactable = false;
            return;
        }

        // Draws an upgrade that is bought once. A bought upgrade shows COMPRADO and its overlay
        // with the button disabled. An unbought one shows its base cost and can be bought only
        // when affordable.
        bool isPurchased = metaManager.IsUpgradePurchased(upgradeData.upgradeID);

        // Ocultar elementos del sistema de niveles
        if (levelText != null) levelText.gameObject.SetActive(false);
        if (levelProgressBar != null) levelProgressBar.gameObject.SetActive(false);
        if (nextLevelText != null) nextLevelText.gameObject.SetActive(false);
        if (maxLevelOverlay != null) maxLevelOverlay.SetActive(false);

        // Both branches show the same base description, with "Sin descripción" when it is null;
        // only the price area, the button and the overlay differ.
        if (isPurchased)
        {
            purchaseButton.interactable = false;
            
            // Mostrar "COMPRADO" de forma especial
            ApplySpecialCostFormat("COMPRADO", Color.green);
            
            // Mantener la descripción original
            if (descriptionText != null)
            {
                descriptionText.text = upgradeData.description ?? "Sin descripción";
            }
            
            if (purchasedOverlay != null) 
            {
                purchasedOverlay.SetActive(true);
            }
        }
        else
        {
            if (purchasedOverlay != null) purchasedOverlay.SetActive(false);
            
            // Actualizar descripción
            if (descriptionText != null)
            {
                descriptionText.text = upgradeData.description ?? "Sin descripción";
            }
            
            // Mostrar el costo de forma mejorada
            var cost = upgradeData.GetBaseCost();
            // GetBaseCost supplies the multi-currency price shown here, while TryPurchaseOldSystem
            // charges upgradeData.cost against a single saved total, so the two come from
            // different fields.
            bool canAfford = metaManager.LoadAllCurrencies().HasEnough(cost);
            
            ApplyImprovedCostFormat(cost, canAfford);
            purchaseButton.interactable = canAfford;
        }
    }

    /// <summary>
    /// Aplica formato mejorado al texto de costo
    /// Primero intenta usar los campos separados, luego fallback al sistema anterior
    /// </summary>
    private void ApplyImprovedCostFormat(CurrencyCollection cost, bool canAfford)
    {
        // Primero intentar usar el sistema de textos separados
        ApplySeparatedCostFormat(cost, canAfford);
        
        // Si no hay textos separados configurados, usar el sistema anterior como fallback
        if (goldCostText == null && crystalsCostText == null && essenceCostText == null)
        {
            // The separate texts are always written first, and costText gets the price only when
            // none of the three is assigned. Example: with only goldCostText assigned, a
            // 50-crystal cost hides the gold text and shows no price at all, since costText is
            // skipped.
            ApplyLegacyCostFormat(cost, canAfford);
        }
    }

    /// <summary>
    /// Aplica formato usando textos separados para cada moneda
    /// </summary>
    private void ApplySeparatedCostFormat(CurrencyCollection cost, bool canAfford)
    {
        // Each currency gets its own text, shown only when its amount is above zero; the empty
        // currencyName passed here keeps each text to the bare number.
        if (enableDetailedLogging)
        {
            Debug.Log($"[ApplySeparatedCostFormat] Configurando textos separados para: {cost}");
        }

        // Verificar si mostrar el contenedor de monedas
        EnsureCurrencyContainerVisible(cost);

        // Configurar cada tipo de moneda por separado
        var goldAmount = cost.GetAmount(CurrencyType.Gold);
        ConfigureCurrencyText(goldCostText, goldAmount, "", CurrencyType.Gold, canAfford);

        var crystalsAmount = cost.GetAmount(CurrencyType.Crystals);
        ConfigureCurrencyText(crystalsCostText, crystalsAmount, "", CurrencyType.Crystals, canAfford);

        var essenceAmount = cost.GetAmount(CurrencyType.Essence);
        ConfigureCurrencyText(essenceCostText, essenceAmount, "", CurrencyType.Essence, canAfford);

        if (enableDetailedLogging)
        {
            Debug.Log($"[ApplySeparatedCostFormat] Oro: {goldAmount} Cristales: {crystalsAmount} Esencia: {essenceAmount}");
        }
    }

    /// <summary>
    /// Asegura que el contenedor de monedas esté visible y configurado
    /// </summary>
    private void EnsureCurrencyContainerVisible(CurrencyCollection cost)
    {
        // Hides the whole price row when the cost is zero in every currency, such as a free
        // upgrade, instead of showing empty slots. A container hidden this way is shown again by
        // ApplySpecialCostFormat or by a later non-zero cost.
        if (currencyContainer == null) return;

        bool hasAnyCost = cost.GetAmount(CurrencyType.Gold) > 0 || 
                         cost.GetAmount(CurrencyType.Crystals) > 0 || 
                         cost.GetAmount(CurrencyType.Essence) > 0;

        currencyContainer.SetActive(hasAnyCost);

        // Asegurarse de que el contenedor tiene el layout correcto
        ConfigureCurrencyContainerLayout();

        if (enableDetailedLogging)
        {
            Debug.Log($"[EnsureCurrencyContainerVisible] Contenedor visible: {hasAnyCost}");
        }
    }

    /// <summary>
    /// Configura el layout del contenedor de monedas
    /// </summary>
    private void ConfigureCurrencyContainerLayout()
    {
        // Both layout groups are looked up and, if present, overwritten on every price update, so
        // Inspector values for these properties do not last.
        if (currencyContainer == null) return;

        // Si tiene layout group horizontal, configurarlo
        var layoutGroup = currencyContainer.GetComponent<HorizontalLayoutGroup>();
        if (layoutGroup != null)
        {
            layoutGroup.spacing = 10f;
            layoutGroup.childAlignment = TextAnchor.MiddleCenter;
            layoutGroup.childForceExpandWidth = false;
            layoutGroup.childForceExpandHeight = false;
            layoutGroup.childControlWidth = true;
            layoutGroup.childControlHeight = true;
            
            if (enableDetailedLogging)
            {
                Debug.Log($"[ConfigureCurrencyContainerLayout] Horizontal Layout configurado");
            }
        }

        // O grid layout si lo tiene
        var gridLayout = currencyContainer.GetComponent<GridLayoutGroup>();
        if (gridLayout != null)
        {
            gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // Three fixed columns give one cell per currency, so the gold, crystal and essence
            // texts fit in one row.
            gridLayout.constraintCount = 3;
            gridLayout.spacing = new Vector2(5f, 5f);
            gridLayout.cellSize = new Vector2(80f, 25f);
            gridLayout.childAlignment = TextAnchor.MiddleCenter;
            
            if (enableDetailedLogging)
            {
                Debug.Log($"[ConfigureCurrencyContainerLayout] Grid Layout configurado");
            }
        }
    }

    /// <summary>
    /// Configura un texto individual de moneda
    /// </summary>
    private void ConfigureCurrencyText(TextMeshProUGUI textComponent, int amount, string currencyName, CurrencyType currencyType, bool canAfford)
    {
        // Missing texts are skipped, and amounts of zero or below hide the text. Otherwise the
        // text shows the amount in the currency's own color when the whole cost is affordable and
        // in red when not. Every visible amount therefore turns red together, even if only one
        // currency is short.
        if (textComponent == null) return;

        bool shouldShow = amount > 0;
        textComponent.gameObject.SetActive(shouldShow);

        if (shouldShow)
        {
            // Solo la cantidad, o "nombre: cantidad" si hay nombre
            textComponent.text = string.IsNullOrEmpty(currencyName) ? amount.ToString() : $"{currencyName}: {amount}";
            
            // Aplicar color
            if (canAfford)
            {
                textComponent.color = CurrencyAmount.GetCurrencyColor(currencyType);
            }
            else
            {
                textComponent.color = Color.red;
            }

            // Configurar estilo
            textComponent.fontStyle = FontStyles.Bold;
            // Style is set on every call, which also undoes the 16-point size that
            // ApplySpecialCostFormat gives goldCostText.
            textComponent.fontSize = 14f;
            textComponent.alignment = TextAlignmentOptions.Center;
            textComponent.textWrappingMode = TextWrappingModes.Normal;

            if (enableDetailedLogging)
            {
                Debug.Log($"[ConfigureCurrencyText] {currencyType}: {textComponent.text} (Visible: {shouldShow})");
            }
        }
    }

    /// <summary>
    /// Aplica formato especial para casos como "COMPRADO" o "MÁXIMO"
    /// </summary>
    private void ApplySpecialCostFormat(string specialText, Color specialColor)
    {
        // Puts a status word in the price area in place of a cost. goldCostText shows it and the
        // crystal and essence texts are hidden, so the label takes the price's place. costText
        // receives the word only when goldCostText is unassigned, and then gets the larger
        // 18-point style.
        if (enableDetailedLogging)
        {
            Debug.Log($"[ApplySpecialCostFormat] Aplicando texto especial: {specialText}");
        }

        // Asegurar que el contenedor esté visible para mostrar el texto especial
        if (currencyContainer != null)
        {
            currencyContainer.SetActive(true);
        }

        // Records whether the label reached goldCostText; costText is written only when it did
        // not.
        bool textApplied = false;

        // Usar goldCostText para mostrar el mensaje especial
        if (goldCostText != null)
        {
            goldCostText.gameObject.SetActive(true);
            goldCostText.text = specialText;
            goldCostText.color = specialColor;
            goldCostText.fontStyle = FontStyles.Bold;
            goldCostText.fontSize = 16f;
            goldCostText.alignment = TextAlignmentOptions.Center;
            textApplied = true;
        }

        // Ocultar los otros textos de moneda
        if (crystalsCostText != null) crystalsCostText.gameObject.SetActive(false);
        if (essenceCostText != null) essenceCostText.gameObject.SetActive(false);

        // Fallback al costText del sistema anterior si no se aplicó ningún texto
        if (!textApplied && costText != null)
        {
            costText.text = specialText;
            costText.color = specialColor;
            ApplyMaxLevelTextStyle();
        }

        if (enableDetailedLogging)
        {
            Debug.Log($"[ApplySpecialCostFormat] Texto especial configurado: {specialText}");
        }
    }

    /// <summary>
    /// Aplica el formato del sistema anterior como fallback
    /// </summary>
    private void ApplyLegacyCostFormat(CurrencyCollection cost, bool canAfford)
    {
        // Writes the whole cost as one string into costText, black when affordable and red when
        // not. Wrapping and overflow let the three-line form for three currencies show in full
        // instead of being cut.
        if (costText == null) return;

        string formattedCostText = GetFormattedCostText(cost);
        costText.text = formattedCostText;
        costText.color = canAfford ? Color.black : Color.red;
        costText.textWrappingMode = TextWrappingModes.Normal;
        costText.overflowMode = TextOverflowModes.Overflow;
        
        // Configurar estilo para mejor visualización
        costText.fontStyle = FontStyles.Bold;
        costText.fontSize = 16f;
        costText.alignment = TextAlignmentOptions.Center;
        
        if (enableDetailedLogging)
        {
            Debug.Log($"[ApplyLegacyCostFormat] Formato aplicado: {formattedCostText}");
        }
    }

    /// <summary>
    /// Aplica estilo especial al texto de nivel máximo
    /// </summary>
    private void ApplyMaxLevelTextStyle()
    {
        // Used only for the costText fallback of ApplySpecialCostFormat; its 18-point size is
        // larger than the 16 points ApplyLegacyCostFormat uses.
        if (costText == null) return;

        costText.fontStyle = FontStyles.Bold;
        costText.fontSize = 18f;
        costText.alignment = TextAlignmentOptions.Center;
    }

    /// <summary>
    /// Genera texto de costo con formato mejorado
    /// </summary>
    private string GetFormattedCostText(CurrencyCollection cost)
    {
        // Builds the single-text price and skips currencies at zero. Gold 100 and crystals 5 give
        // "💰100  💎5", joined with two spaces. All three currencies present go on separate lines, a
        // single currency stands alone, and none at all gives "Gratis".
        var parts = new List<string>();
        
        // Formatear cada moneda con iconos/emojis para mejor visualización
        var goldAmount = cost.GetAmount(CurrencyType.Gold);
        if (goldAmount > 0)
        {
            parts.Add($"💰{goldAmount}");
        }

        var crystalsAmount = cost.GetAmount(CurrencyType.Crystals);
        if (crystalsAmount > 0)
        {
            parts.Add($"💎{crystalsAmount}");
        }

        var essenceAmount = cost.GetAmount(CurrencyType.Essence);
        if (essenceAmount > 0)
        {
            parts.Add($"🌟{essenceAmount}");
        }

        // Unir con saltos de línea si hay más de 2, o con espacios si son 2 o menos
        if (parts.Count > 2)
        {
            return string.Join("\n", parts);
        }
        else if (parts.Count > 1)
        {
            return string.Join("  ", parts);
        }
        else if (parts.Count == 1)
        {
            return parts[0];
        }
        
        return "Gratis";
    }

    /// <summary>
    /// Runs on each click of the purchase button. On the levelled path, paying and saving are left
    /// to TryPurchaseNextLevel; on the single-purchase path, TryPurchaseOldSystem does them. Only a
    /// successful purchase redraws the card; a failed one only logs.
    /// </summary>
    private void OnPurchaseAttempt()
    {
        Debug.Log($"<color=lime>OnPurchaseAttempt: Se ha hecho clic en el botón para comprar '{upgradeData.upgradeName}'.</color>");

        MetaProgressionManager metaManager = MetaProgressionManager.Instance;
        if (metaManager == null) 
        {
            Debug.LogError("MetaProgressionManager no encontrado!");
            return;
        }

        // Nuevo sistema de compra con niveles
        bool purchaseSuccessful = false;
        
        if (upgradeData.HasLevels)
        {
            // Intentar comprar el siguiente nivel
            purchaseSuccessful = metaManager.TryPurchaseNextLevel(upgradeData);
        }
        else
        {
            // Fallback al sistema anterior si no tiene niveles
            purchaseSuccessful = TryPurchaseOldSystem(metaManager);
        }

        if (purchaseSuccessful)
        {
            // Mostrar información del resultado
            int newLevel = metaManager.GetUpgradeLevel(upgradeData.upgradeID);
            // The level is read back from the manager after the purchase, so the log shows the
            // saved level rather than a local count.
            Debug.Log($"<color=green>¡Compra exitosa! '{upgradeData.upgradeName}' ahora está en nivel {newLevel}.</color>");
            
            // Actualizar la tarjeta y refrescar la UI
            UpdateCardState();
            
            // Refrescar cualquiera de los managers que estén asignados
            if (hangarManager != null)
            {
                // The hangar manager is checked first, though Initialize leaves only one of the
                // two set. Navigation is refreshed after the card because UpdateCardState may have
                // just disabled this button, for example on reaching the maximum level.
                hangarManager.UpdateCurrencyDisplay();
                hangarManager.UpdateGamepadNavigation();
            }
            else if (mainMenuManager != null)
            {
                mainMenuManager.UpdateCurrencyDisplay();
                mainMenuManager.UpdateGamepadNavigation();
            }
        }
        else
        {
            Debug.Log($"<color=red>No se pudo comprar '{upgradeData.upgradeName}'. Verifica los fondos.</color>");
        }
    }

    /// <summary>
    /// Sistema de compra anterior para retrocompatibilidad
    /// </summary>
    private bool TryPurchaseOldSystem(MetaProgressionManager metaManager)
    {
        // Single-purchase buy. It refuses when the upgrade is already bought or when the single
        // saved total is below upgradeData.cost. Otherwise it deducts the cost, saves the new
        // total and marks the upgrade bought.
        if (metaManager.IsUpgradePurchased(upgradeData.upgradeID))
        {
            Debug.Log("La mejora ya está comprada.");
            return false;
        }

        var userMoney = metaManager.LoadTotalCurrency();
        if (userMoney < upgradeData.cost)
        {
            Debug.Log($"No hay suficiente moneda. Tienes: {userMoney}, necesitas: {upgradeData.cost}");
            return false;
        }

        // Logica old system
        int newAmount = userMoney - upgradeData.cost;
        // The balance is saved before the upgrade is marked, so when PurchaseUpgrade returns false
        // the saved total is set back to its prior value. Example: holding 300 with a cost of 120
        // saves 180, and on failure 300 is saved again.
        metaManager.SaveTotalCurrency(newAmount);
        
        if (!metaManager.PurchaseUpgrade(upgradeData))
        {
            Debug.LogError("Error al marcar la mejora como comprada. Devolviendo moneda...");
            metaManager.SaveTotalCurrency(userMoney);
            return false;
        }

        return true;
    }

    private void OnDestroy()
    {
        // Detaches the click handler that SetupCard added, when the card is destroyed.
        if (purchaseButton != null) purchaseButton.onClick.RemoveListener(OnPurchaseAttempt);
    }

    /// <summary>
    /// Busca el texto más apropiado para usar como costText si el asignado es null
    /// </summary>
    private TextMeshProUGUI FindAppropriateTextForCost()
    {
        // Buscar todos los TextMeshProUGUI en esta tarjeta
        var allTextComponents = GetComponentsInChildren<TextMeshProUGUI>();
        
        // Textos a excluir (que ya están asignados para otros propósitos)
        var excludedTexts = new[] { nameText, descriptionText, levelText, nextLevelText };
        
        // Picks a text to use as costText in two passes over the TextMeshProUGUI components on
        // this object and its children; GetComponentsInChildren without includeInactive skips
        // inactive ones. The first pass prefers a name containing "cost", "price", "gold" or
        // "currency" in any letter case. The second pass takes the first text not already in use,
        // and null means none qualified.
        if (enableDetailedLogging)
        {
            Debug.Log($"[FindAppropriateTextForCost] Encontrados {allTextComponents.Length} textos, excluyendo {excludedTexts.Length}");
        }

        // Buscar por nombre que sugiera que es para costos
        foreach (var text in allTextComponents)
        {
            if (text == null) continue;
            
            // Only nameText, descriptionText, levelText and nextLevelText are excluded, so one of
            // the per-currency texts can be picked, for example one whose name contains "gold".
            string textName = text.name.ToLower();
            if (textName.Contains("cost") || textName.Contains("price") || 
                textName.Contains("gold") || textName.Contains("currency"))
            {
                // Verificar que no esté en la lista de excluidos
                bool isExcluded = false;
                // Exclusion compares references, so an unassigned entry in the list excludes
                // nothing.
                foreach (var excluded in excludedTexts)
                {
                    if (text == excluded)
                    {
                        isExcluded = true;
                        break;
                    }
                }
                
                if (!isExcluded)
                {
                    if (enableDetailedLogging)
                    {
                        Debug.Log($"[FindAppropriateTextForCost] Encontrado por nombre: {text.name}");
                    }
                    return text;
                }
            }
        }

        // Como fallback, usar el primer texto disponible que no esté excluido
        foreach (var text in allTextComponents)
        {
            // The order returned by GetComponentsInChildren decides which text wins here, so
            // adding or reordering children can change which one becomes costText.
            if (text == null) continue;
            
            bool isExcluded = false;
            foreach (var excluded in excludedTexts)
            {
                if (text == excluded)
                {
                    isExcluded = true;
                    break;
                }
            }
            
            if (!isExcluded)
            {
                if (enableDetailedLogging)
                {
                    Debug.Log($"[FindAppropriateTextForCost] Usando como fallback: {text.name}");
                }
                return text;
            }
        }

        if (enableDetailedLogging)
        {
            Debug.Log($"[FindAppropriateTextForCost] No se encontró ningún texto apropiado");
        }

        return null;
    }
}
