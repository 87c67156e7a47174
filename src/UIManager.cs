using UnityEngine;
using TMPro;

/// <summary>
/// Implementa el patrón Singleton para centralizar la gestión de la UI del juego.
/// Su función principal es recibir actualizaciones del estado del juego y reflejarlas en la interfaz de usuario.
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Only the first instance to reach Awake is kept. A later duplicate destroys its whole
    /// GameObject, including any other components on it.
    /// </summary>
    private static UIManager _instance;

    /// <summary>
    /// Propiedad estática para acceder a la instancia única del UIManager.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            // The getter logs an error but still returns null, so callers still have to check the
            // result.
            if (_instance == null)
            {
                Debug.LogError("UIManager is NULL!");
            }
            return _instance;
        }
    }

    [Header("In-Game UI")]
    // Texto que muestra el oro actual del jugador.
    [SerializeField] private TextMeshProUGUI goldText;
    // Texto que muestra los cristales actuales del jugador.
    [SerializeField] private TextMeshProUGUI crystalsText;
    // Texto que muestra la esencia actual del jugador.
    [SerializeField] private TextMeshProUGUI essenceText;

    /// <summary>
    /// Se ejecuta al inicio para establecer la instancia Singleton.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Inicia la actualización automática de las monedas.
    /// </summary>
    private void Start()
    {
        UpdateAllCurrencies();
        // The first call draws the values immediately. After that the repeats start after 1 second
        // and run every 0.5 seconds. InvokeRepeating uses scaled time, so the refresh stops while
        // the time scale is 0.
        InvokeRepeating(nameof(UpdateAllCurrencies), 1f, 0.5f); // Actualizar cada 0.5 segundos
    }
    
    /// <summary>
    /// Actualiza el texto de moneda legacy para compatibilidad.
    /// </summary>
    /// <param name="amount">La cantidad actual de moneda a mostrar.</param>
    public void UpdateCurrency(int amount)
    {
        if (goldText != null)
        {
            goldText.text = amount.ToString();
            goldText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Gold);
        }
    }
    
    /// <summary>
    /// Actualiza todas las monedas mostradas en la UI.
    /// </summary>
    public void UpdateAllCurrencies()
    {
        if (MetaProgressionManager.Instance != null)
        {
            // The currencies are loaded from MetaProgressionManager on every tick, twice per
            // second.
            CurrencyCollection currencies = MetaProgressionManager.Instance.LoadAllCurrencies();
            
            if (goldText != null)
            {
                int goldAmount = currencies.GetAmount(CurrencyType.Gold);
                goldText.text = goldAmount.ToString();
                goldText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Gold);
            }
            
            if (crystalsText != null)
            {
                int crystalsAmount = currencies.GetAmount(CurrencyType.Crystals);
                crystalsText.text = crystalsAmount.ToString();
                crystalsText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Crystals);
            }
            
            if (essenceText != null)
            {
                int essenceAmount = currencies.GetAmount(CurrencyType.Essence);
                essenceText.text = essenceAmount.ToString();
                essenceText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Essence);
            }
        }
        else
        {
            // Fallback si no hay MetaProgressionManager
            if (goldText != null)
            {
                goldText.text = "0";
                goldText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Gold);
            }
            
            if (crystalsText != null)
            {
                crystalsText.text = "0";
                crystalsText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Crystals);
            }
            
            if (essenceText != null)
            {
                essenceText.text = "0";
                essenceText.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Essence);
            }
        }
    }
}
