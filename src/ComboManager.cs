using UnityEngine;
using TMPro;

/// <summary>
/// Gestiona la lógica del sistema de combos, su contador en la UI y sus tiers de recompensa.
/// </summary>
public class ComboManager : MonoBehaviour
{
    /// <summary>
    /// Scene-wide singleton; a second ComboManager destroys its whole GameObject in Awake, so keep
    /// it on a dedicated object.
    /// </summary>
    public static ComboManager Instance { get; private set; }

    public int CurrentCombo { get; private set; }
    public int HighestCombo { get; private set; }
    /// <summary>
    /// Starts at 1 and only takes a tier's multiplier once CurrentCombo reaches that tier's
    /// threshold.
    /// </summary>
    public float CurrentComboMultiplier { get; private set; }

    [Header("UI Components")]
    [Tooltip("El objeto de texto (TextMeshPro) que mostrará el contador de combo.")]
    [SerializeField] private TextMeshProUGUI comboText;
    
    [Tooltip("El Animator del objeto de texto para ejecutar la animación de 'punch' al sumar un combo.")]
    [SerializeField] private Animator comboTextAnimator;
    
    [Tooltip("El nombre exacto del trigger en el Animator para la animación de combo.")]
    [SerializeField] private string comboAnimationTrigger = "ComboPulse";

    [Header("Combo Settings")]
    [Tooltip("A partir de qué número de combo se empieza a mostrar el contador.")]
    [SerializeField] private int minComboToShow = 3;
    
    [Tooltip("Define los colores y multiplicadores del texto según el número de combos alcanzado.")]
    [SerializeField] private ComboTier[] comboTiers;

    /// <summary>
    /// Instance is set in Awake so other scripts can call AddCombo from their own Start without a
    /// null reference.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    private void Start()
    {
        if (comboText == null || comboTextAnimator == null)
        {
            Debug.LogError("ComboManager: Faltan referencias de UI (Combo Text o Animator). El sistema no funcionará.", this);
            // Disabling stops Update-style callbacks only; AddCombo and BreakCombo can still be
            // called and would hit the null comboText.
            this.enabled = false;
            return;
        }
        comboText.gameObject.SetActive(false);
        CurrentCombo = 0;
        HighestCombo = 0;
        UpdateComboMultiplier();
    }

    /// <summary>
    /// Llamado cuando el jugador consigue un combo.
    /// Incrementa el contador y actualiza la UI si se alcanza un nuevo tier.
    /// </summary>
    public void AddCombo()
    {
        // HighestCombo is never reset after Start, so it holds the best streak for this
        // component's lifetime.
        CurrentCombo++;
        if (CurrentCombo > HighestCombo)
        {
            HighestCombo = CurrentCombo;
        }

        UpdateComboUI();
        
        // --- Recompensa por combo ---
        UpdateComboMultiplier(); // Actualiza el multiplicador basado en el nuevo combo
    }

    /// <summary>
    /// Llamado cuando el jugador pierde el combo (ej. recibe daño).
    /// Resetea el contador y oculta la UI.
    /// </summary>
    public void BreakCombo()
    {
        // Skipping at zero avoids a log line and a redundant UI update when hits land with no
        // streak.
        if (CurrentCombo == 0) return; // No hay combo que romper

        Debug.Log($"<color=red>COMBO ROTO!</color> Racha final: {CurrentCombo}. Máxima racha de la partida: {HighestCombo}.");
        
        CurrentCombo = 0;
        UpdateComboUI();
        UpdateComboMultiplier();
    }
    
    /// <summary>
    /// Actualiza el texto y el color del contador de combos.
    /// </summary>
    private void UpdateComboUI()
    {
        // Below minComboToShow the counter is hidden but the combo and multiplier still count;
        // with the default 3, hits 1 and 2 are invisible.
        if (CurrentCombo >= minComboToShow)
        {
            comboText.gameObject.SetActive(true);
            comboText.text = $"x{CurrentCombo}";

            // Busca el color correspondiente al combo actual
            Color currentColor = Color.white; // Color por defecto
            if (comboTiers != null && comboTiers.Length > 0)
            {
                // The last tier whose threshold is reached wins, so tiers must be ordered by
                // ascending threshold; with thresholds 5, 10, 20 and combo 12 the second tier's
                // colour applies.
                foreach (var tier in comboTiers)
                {
                    if (CurrentCombo >= tier.threshold)
                    {
                        currentColor = tier.color;
                    }
                }
            }
            comboText.color = currentColor;

            // Ejecuta la animación de "punch"
            if (comboTextAnimator != null && !string.IsNullOrEmpty(comboAnimationTrigger))
            {
                // The trigger fires on every visible increment, not only when a tier changes.
                comboTextAnimator.SetTrigger(comboAnimationTrigger);
            }
        }
        else
        {
            comboText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Actualiza el multiplicador de recompensa basado en el combo actual.
    /// </summary>
    private void UpdateComboMultiplier()
    {
        CurrentComboMultiplier = 1f; // Valor por defecto
        if (comboTiers != null && comboTiers.Length > 0)
        {
            foreach (var tier in comboTiers)
            {
                // Same ascending-order rule as the colour lookup; an unordered array can give a
                // lower tier's multiplier.
                if (CurrentCombo >= tier.threshold)
                {
                    CurrentComboMultiplier = tier.multiplier;
                }
            }
        }
    }

    /// <summary>
    /// Estructura para definir los tiers de combo directamente en el editor.
    /// </summary>
    [System.Serializable]
    public struct ComboTier
    {
        public string tierName;
        /// <summary>
        /// Compared with &gt;= against CurrentCombo; a threshold of 0 or less applies from the
        /// start, including after a break.
        /// </summary>
        public int threshold;
        public Color color;
        public float multiplier;
    }
}
