/*
 * Provides keyboard and context-menu shortcuts for inspecting and changing the saved currencies
 * held by the MetaProgressionManager singleton. Update polls three configurable keys and routes
 * them to the show, add-test and reset actions. Each action first checks that
 * MetaProgressionManager.Instance exists, and logs an error and returns if it does not. The add,
 * reset and simulate actions each end by calling ShowAllCurrencies, so every change is followed by
 * a fresh read of the three stored values and of the whole collection.
 */
using UnityEngine;

/// <summary>
/// Componente de debugging para mostrar/cambiar las monedas guardadas
/// </summary>
public class CurrencyDebugger : MonoBehaviour
{
    [Header("Debugging Controls")]
    [Tooltip("Presiona para mostrar todas las monedas guardadas")]
    [SerializeField] private KeyCode showCurrenciesKey = KeyCode.F1;
    [Tooltip("Presiona para añadir monedas de prueba")]
    [SerializeField] private KeyCode addTestCurrenciesKey = KeyCode.F2;
    [Tooltip("Presiona para resetear todas las monedas")]
    [SerializeField] private KeyCode resetCurrenciesKey = KeyCode.F3;

    private void Update()
    {
        // The three checks are independent, so if several keys go down in the same frame they run
        // in this order: show, then add, then reset.
        if (Input.GetKeyDown(showCurrenciesKey)) ShowAllCurrencies();
        if (Input.GetKeyDown(addTestCurrenciesKey)) AddTestCurrencies();
        if (Input.GetKeyDown(resetCurrenciesKey)) ResetAllCurrencies();
    }

    /// <summary>
    /// Muestra todas las monedas en la consola
    /// </summary>
    [ContextMenu("Show All Currencies")]
    public void ShowAllCurrencies()
    {
        // Every public action repeats this guard because it can also be run from the context menu,
        // which does not pass through Update.
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("MetaProgressionManager no encontrado!");
            return;
        }

        MetaProgressionManager manager = MetaProgressionManager.Instance;
        
        Debug.Log("=== ESTADO ACTUAL DE MONEDAS ===");
        // Values are read back through LoadCurrency each time rather than cached, so the printed
        // numbers are whatever the manager returns at this moment.
        int gold = manager.LoadCurrency(CurrencyType.Gold);
        int crystals = manager.LoadCurrency(CurrencyType.Crystals);
        int essence = manager.LoadCurrency(CurrencyType.Essence);
        // The color tags are Unity console rich text and only tint the log lines.
        Debug.Log($"<color=#FFD700>Gold: {gold}</color>");
        Debug.Log($"<color=#00BFFF>Crystals: {crystals}</color>");
        Debug.Log($"<color=#DA70D6>Essence: {essence}</color>");
        Debug.Log("================================");
        
        // También mostramos los datos como objeto
        CurrencyCollection allCurrencies = manager.LoadAllCurrencies();
        // Interpolation calls ToString on the collection, so CurrencyCollection sets the format of
        // this line.
        Debug.Log($"Como CurrencyCollection: {allCurrencies}");
    }

    /// <summary>
    /// Añade algunas monedas de prueba
    /// </summary>
    [ContextMenu("Add Test Currencies")]
    public void AddTestCurrencies()
    {
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("MetaProgressionManager no encontrado!");
            return;
        }

        MetaProgressionManager manager = MetaProgressionManager.Instance;
        
        // Añadimos monedas de prueba
        manager.AddCurrency(CurrencyType.Gold, 100);
        manager.AddCurrency(CurrencyType.Crystals, 10);
        manager.AddCurrency(CurrencyType.Essence, 1);
        
        Debug.Log("<color=green>Añadidas monedas de prueba: +100 Gold, +10 Crystals, +1 Essence</color>");
        
        // Mostramos las nuevas cantidades
        ShowAllCurrencies();
    }

    /// <summary>
    /// Resetea todas las monedas a 0
    /// </summary>
    [ContextMenu("Reset All Currencies")]
    public void ResetAllCurrencies()
    {
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("MetaProgressionManager no encontrado!");
            return;
        }

        MetaProgressionManager manager = MetaProgressionManager.Instance;
        
        // Resets by writing 0 through SaveCurrency for each type instead of subtracting with
        // AddCurrency, so the result is 0 whatever the previous balance was.
        manager.SaveCurrency(CurrencyType.Gold, 0);
        manager.SaveCurrency(CurrencyType.Crystals, 0);
        manager.SaveCurrency(CurrencyType.Essence, 0);
        
        Debug.Log("<color=red>Todas las monedas reseteadas a 0</color>");
        ShowAllCurrencies();
    }

    /// <summary>
    /// Simula la recolección de monedas en el mundo
    /// </summary>
    [ContextMenu("Simulate Currency Pickups")]
    public void SimulateCurrencyPickups()
    {
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("MetaProgressionManager no encontrado!");
            return;
        }

        Debug.Log("<color=yellow>Simulando recolección de monedas...</color>");
        
        // Simulamos recoger algunas monedas
        MetaProgressionManager manager = MetaProgressionManager.Instance;
        
        // 5 monedas de oro
        for (int i = 0; i < 5; i++)
        {
            // Integer Random.Range excludes its upper bound, so each pickup adds 1 to 4 gold and
            // the five pickups together add between 5 and 20.
            manager.AddCurrency(CurrencyType.Gold, Random.Range(1, 5));
            Debug.Log($"Recogido Gold #{i+1}");
        }
        
        // 2 cristales
        for (int i = 0; i < 2; i++)
        {
            // Crystals and essence use fixed amounts, so one simulation always adds exactly 2
            // crystals and 1 essence.
            manager.AddCurrency(CurrencyType.Crystals, 1);
            Debug.Log($"Recogido Crystal #{i+1}");
        }
        
        // 1 esencia
        manager.AddCurrency(CurrencyType.Essence, 1);
        Debug.Log($"Recogido Essence #1");
        
        // Mostramos los resultados
        ShowAllCurrencies();
    }
    
    private void OnGUI()
    {
    }
} 
