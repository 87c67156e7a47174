using UnityEngine;

/// <summary>
/// Maneja la persistencia del progreso meta entre partidas.
/// Se encarga de guardar y cargar monedas y mejoras desbloqueadas.
/// Incluye el nuevo sistema de múltiples tipos de moneda y upgrades con niveles.
/// </summary>
public class MetaProgressionManager : MonoBehaviour
{
    // Instancia singleton para acceso global
    private static MetaProgressionManager _instance;
    /// <summary>
    /// Falls back to searching the scene, then creates a new object, so this never returns null; a
    /// created instance lives without any inspector setup.
    /// </summary>
    public static MetaProgressionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MetaProgressionManager>();
                if (_instance == null)
                {
                    GameObject singletonObject = new GameObject("MetaProgressionManager_AutoCreated");
                    _instance = singletonObject.AddComponent<MetaProgressionManager>();
                    Debug.Log("MetaProgressionManager no fue encontrado, una nueva instancia ha sido creada automáticamente.");
                }
            }
            return _instance;
        }
    }
    
    // === SISTEMA DE MONEDAS MÚLTIPLES ===
    
    // Claves para PlayerPrefs
    private const string CURRENCY_KEY_PREFIX = "Currency_";
    /// <summary>
    /// Level keys are built as this prefix plus the upgrade ID, so two upgrades sharing an ID share
    /// one saved level.
    /// </summary>
    private const string UPGRADE_LEVEL_KEY_PREFIX = "UpgradeLevel_";
    private const string TOTAL_CURRENCY_KEY = "TotalPlayerCurrency"; // Deprecated - mantener por compatibilidad
    private const string PURCHASED_UPGRADES_KEY_PREFIX = "UpgradePurchased_";
    
    private void Awake()
    {
        // Configurar el singleton
        if (_instance == null)
        {
            _instance = this;
            // Keeps the manager alive across scene loads so the menu and the game use the same
            // instance.
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            // A second copy, for example from reloading the menu scene, destroys itself so only
            // the first instance survives.
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Carga una moneda específica de PlayerPrefs
    /// </summary>
    public int LoadCurrency(CurrencyType currencyType)
    {
        // The key depends on the enum member name; renaming a CurrencyType member leaves its
        // stored balance behind and reads 0.
        string key = CURRENCY_KEY_PREFIX + currencyType.ToString();
        int amount = PlayerPrefs.GetInt(key, 0);
        
        return amount;
    }
    
    /// <summary>
    /// Guarda una moneda específica en PlayerPrefs
    /// </summary>
    public void SaveCurrency(CurrencyType currencyType, int amount)
    {
        string key = CURRENCY_KEY_PREFIX + currencyType.ToString();
        PlayerPrefs.SetInt(key, amount);
        // Saving to disk on every write means a crash right after a purchase still keeps the new
        // balance.
        PlayerPrefs.Save();
        
        string icon = CurrencyAmount.GetCurrencyIcon(currencyType);
        Debug.Log($"<color=green>Guardado {icon}{amount} ({currencyType})</color>");
    }
    
    /// <summary>
    /// Carga todas las monedas del jugador
    /// </summary>
    public CurrencyCollection LoadAllCurrencies()
    {
        CurrencyCollection currencies = new CurrencyCollection();
        
        // Recorrer todos los tipos de moneda disponibles
        foreach (CurrencyType type in System.Enum.GetValues(typeof(CurrencyType)))
        {
            int amount = LoadCurrency(type);
            // Zero or negative balances are left unset in the collection, which relies on its
            // default amount for missing types.
            if (amount > 0)
            {
                currencies.SetAmount(type, amount);
            }
        }
        
        return currencies;
    }
    
    /// <summary>
    /// Guarda todas las monedas del jugador
    /// </summary>
    public void SaveAllCurrencies(CurrencyCollection currencies)
    {
        // Guardar cada tipo de moneda (existente o no, para asegurar consistencia)
        foreach (CurrencyType type in System.Enum.GetValues(typeof(CurrencyType)))
        {
            // Every type is written, including those at zero, so a spent-down currency is saved as
            // 0 rather than keeping its old value.
            SaveCurrency(type, currencies.GetAmount(type));
        }
    }
    
    /// <summary>
    /// Añade monedas de un tipo específico al jugador
    /// </summary>
    public void AddCurrency(CurrencyType currencyType, int amount)
    {
        // Zero or negative amounts are ignored, so this method can never reduce a balance.
        if (amount <= 0) return;
        
        int current = LoadCurrency(currencyType);
        // No upper bound: adding near int.MaxValue wraps to a negative balance.
        SaveCurrency(currencyType, current + amount);
    }
    
    /// <summary>
    /// Intenta gastar una instancia de monedas (requiere que el jugador tenga suficiente)
    /// </summary>
    public bool TrySpendCurrencies(CurrencyCollection cost)
    {
        // Check and subtraction both work on one snapshot loaded here, then the whole set is
        // written back at once.
        CurrencyCollection currentCurrencies = LoadAllCurrencies();
        
        if (!currentCurrencies.HasEnough(cost))
        {
            Debug.Log($"<color=red>No hay suficiente moneda para pagar: {cost}</color>");
            return false;
        }
        
        // Restar el costo
        currentCurrencies.Subtract(cost);
        
        // Guardar el nuevo estado
        SaveAllCurrencies(currentCurrencies);
        
        Debug.Log($"<color=green>Monedas gastadas: {cost}</color>");
        return true;
    }
    
    // === DEPRECATED: MÉTODOS LEGACY PARA COMPATIBILIDAD ===
    
    /// <summary>
    /// Carga la moneda total del jugador de PlayerPrefs (deprecated - usar LoadCurrency con tipo específico)
    /// </summary>
    public int LoadTotalCurrency()
    {
        // Por defecto, la moneda total es equivalente al oro (tipo base)
        return LoadCurrency(CurrencyType.Gold);
    }
    
    /// <summary>
    /// Guarda la moneda total del jugador en PlayerPrefs (deprecated - usar SaveCurrency con tipo específico)
    /// </summary>
    public void SaveTotalCurrency(int totalAmount)
    {
        // Guardar en oro por defecto para mantener compatibilidad
        SaveCurrency(CurrencyType.Gold, totalAmount);
    }
    
    // === SISTEMA DE UPGRADES CON NIVELES ===
    
    /// <summary>
    /// Obtiene el nivel actual de un upgrade específico
    /// </summary>
    public int GetUpgradeLevel(string upgradeID)
    {
        string key = UPGRADE_LEVEL_KEY_PREFIX + upgradeID;
        return PlayerPrefs.GetInt(key, 0);
    }
    
    /// <summary>
    /// Establece el nivel de un upgrade específico
    /// </summary>
    private void SetUpgradeLevel(string upgradeID, int level)
    {
        string key = UPGRADE_LEVEL_KEY_PREFIX + upgradeID;
        PlayerPrefs.SetInt(key, level);
        PlayerPrefs.Save();
        
        Debug.Log($"<color=cyan>Upgrade '{upgradeID}' establecido a nivel {level}</color>");
    }
    
    /// <summary>
    /// Intenta comprar el siguiente nivel de un upgrade (nuevo sistema)
    /// </summary>
    public bool TryPurchaseNextLevel(PermanentUpgradeData upgrade)
    {
        // Upgrades without levels return false here; PurchaseUpgrade handles them instead.
        if (upgrade == null || !upgrade.HasLevels) return false;
        
        int currentLevel = GetUpgradeLevel(upgrade.upgradeID);
        // Levels start at 0 when unsaved, so the first purchase buys level 1; with MaxLevel 3,
        // buying is refused once the stored level is 3.
        int nextLevel = currentLevel + 1;
        
        // Verificar que no haya alcanzado el nivel máximo
        if (nextLevel > upgrade.MaxLevel)
        {
            Debug.Log($"<color=yellow>'{upgrade.upgradeName}' ya está al nivel máximo ({upgrade.MaxLevel})</color>");
            return false;
        }
        
        // Obtener el costo del siguiente nivel
        CurrencyCollection cost = upgrade.GetCostForLevel(nextLevel);
        
        // Intentar gastar la moneda
        if (TrySpendCurrencies(cost))
        {
            // Compra exitosa: actualizar nivel
            SetUpgradeLevel(upgrade.upgradeID, nextLevel);
            
            Debug.Log($"<color=green>¡{upgrade.upgradeName} mejorado a nivel {nextLevel}!</color>");
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Verifica si el jugador puede comprar el siguiente nivel de un upgrade
    /// </summary>
    public bool CanPurchaseNextLevel(PermanentUpgradeData upgrade)
    {
        // Repeats the checks of TryPurchaseNextLevel without spending, so both must change
        // together to stay consistent.
        if (upgrade == null || !upgrade.HasLevels) return false;
        
        int currentLevel = GetUpgradeLevel(upgrade.upgradeID);
        int nextLevel = currentLevel + 1;
        
        // Verificar que no haya alcanzado el nivel máximo
        if (nextLevel > upgrade.MaxLevel) return false;
        
        // Verificar que tenga suficiente moneda
        CurrencyCollection cost = upgrade.GetCostForLevel(nextLevel);
        CurrencyCollection currentCurrencies = LoadAllCurrencies();
        
        return currentCurrencies.HasEnough(cost);
    }
    
    /// <summary>
    /// Verifica si un upgrade está al nivel máximo
    /// </summary>
    public bool IsUpgradeMaxLevel(PermanentUpgradeData upgrade)
    {
        if (upgrade == null || !upgrade.HasLevels) return false;
        
        int currentLevel = GetUpgradeLevel(upgrade.upgradeID);
        return currentLevel >= upgrade.MaxLevel;
    }
    
    /// <summary>
    /// Método obsoleto para compatibilidad con el código anterior
    /// </summary>
    public bool PurchaseUpgrade(PermanentUpgradeData upgrade)
    {
        if (upgrade == null) return false;
        
        // Si el upgrade tiene niveles, usar el nuevo sistema
        if (upgrade.HasLevels)
        {
            return TryPurchaseNextLevel(upgrade);
        }
        
        // Sistema anterior para upgrades sin niveles (fallback de compatibilidad)
        if (IsUpgradePurchased(upgrade.upgradeID))
        {
            // Items without levels can be bought once only; the flag is never cleared except by
            // ResetAllProgress.
            return false;
        }
        
        // Nota: Este método anterior ya no descuenta monedas automáticamente
        
        // Marcar como comprado usando el sistema anterior
        PlayerPrefs.SetInt(PURCHASED_UPGRADES_KEY_PREFIX + upgrade.upgradeID, 1);
        PlayerPrefs.Save();
        
        Debug.Log($"<color=cyan>Mejora permanente '{upgrade.upgradeID}' marcada como comprada (sistema anterior).</color>");
        return true;
    }
    
    /// <summary>
    /// Método obsoleto para compatibilidad con el código anterior
    /// </summary>
    public bool IsUpgradePurchased(string upgradeID)
    {
        // Nuevo sistema: verificar si al menos es nivel 1
        int level = GetUpgradeLevel(upgradeID);
        // Any level of 1 or more counts as purchased before the older flag is checked.
        if (level > 0)
        {
            return true;
        }
        
        // Sistema anterior de compatibilidad
        return PlayerPrefs.GetInt(PURCHASED_UPGRADES_KEY_PREFIX + upgradeID, 0) == 1;
    }
    
    // === MÉTODOS DE RESET ===
    public void ResetAllProgress()
    {
        Debug.LogWarning("<color=red>--- BORRANDO TODO EL PROGRESO DEL JUGADOR ---</color>");
        
        // Forma más directa: borrar absolutamente todo en PlayerPrefs.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save(); // Asegurarse de que se guardan los cambios.

        Debug.LogWarning("<color=red>TODO EL PROGRESO HA SIDO BORRADO.</color>");
    }
    
    /// <summary>
    /// Método de utilidad para añadir monedas rápidamente (SOLO PARA DEBUG)
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void AddTestCurrencies()
    {
        AddCurrency(CurrencyType.Gold, 1000);
        AddCurrency(CurrencyType.Crystals, 50);
        AddCurrency(CurrencyType.Essence, 10);
        Debug.Log("<color=green>Monedas de prueba añadidas: 💰1000, 💎50, 🌟10</color>");
    }
}
