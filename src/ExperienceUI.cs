using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExperienceUI : MonoBehaviour
{
    [Header("Referencias de UI")]
    [SerializeField] private Slider xpSlider;
    [SerializeField] private TextMeshProUGUI levelText;

    private PlayerProgression playerProgression;

    /// <summary>
    /// OnXPChanged is static, so the handler is removed in OnDisable. Otherwise a disabled or
    /// destroyed UI would keep receiving updates.
    /// </summary>
    void OnEnable()
    {
        // Nos suscribimos al evento para que la UI se actualice sola
        PlayerProgression.OnXPChanged += UpdateUI;
    }

    void OnDisable()
    {
        // Es una buena práctica desuscribirse
        PlayerProgression.OnXPChanged -= UpdateUI;
    }

    void Start()
    {
        // Al empezar, encontramos al jugador
        playerProgression = FindObjectOfType<PlayerProgression>();
        if (playerProgression == null)
        {
            Debug.LogWarning("ExperienceUI no pudo encontrar un PlayerProgression en la escena.");
            gameObject.SetActive(false); // Ocultamos la UI si no hay jugador
        }
    }

    private void UpdateUI()
    {
        if (playerProgression == null) return;

        // Actualizar la barra de experiencia
        if (xpSlider != null && playerProgression.XpToNextLevel > 0)
        {
            // The fill is a fraction, e.g. 30 of 120 XP gives 0.25, so the slider is expected to
            // run from 0 to 1. A zero requirement leaves it unchanged.
            xpSlider.value = (float)playerProgression.CurrentXP / playerProgression.XpToNextLevel;
        }

        // Actualizar el texto del nivel
        if (levelText != null)
        {
            levelText.text = $"LVL {playerProgression.CurrentLevel}";
        }
    }
}
