using UnityEngine;
using UnityEngine.UI; // Necesario para manipular componentes UI como Image

public class ShieldStatusUI : MonoBehaviour
{
    [Header("UI Element References")]
    [Tooltip("La imagen que actúa como barra de vida. Debe ser de tipo 'Filled'.")]
    [SerializeField] private Image healthBarImage;

    [Tooltip("La imagen que actúa como indicador de tiempo. Debe ser de tipo 'Filled'.")]
    [SerializeField] private Image timerImage;

    void Awake()
    {
        // Validar referencias en Awake para un diagnóstico temprano.
        if (healthBarImage == null)
        {
            Debug.LogError("ShieldStatusUI: No se ha asignado la 'Health Bar Image'.", this);
            // Deactivating does not stop Awake, so the timer check below still runs and logs its
            // own errors.
            gameObject.SetActive(false); // Desactivar si no está configurado.
        }
        else if (healthBarImage.type != Image.Type.Filled)
        {
            Debug.LogWarning("ShieldStatusUI: La imagen de la barra de vida no es de tipo 'Filled'. No se actualizará correctamente.", this);
        }

        if (timerImage == null)
        {
            Debug.LogError("ShieldStatusUI: No se ha asignado la 'Timer Image'.", this);
            gameObject.SetActive(false); // Desactivar si no está configurado.
            return;
        }
        if (timerImage.type != Image.Type.Filled)
        {
            Debug.LogWarning("ShieldStatusUI: La imagen del temporizador no es de tipo 'Filled'. No se actualizará correctamente.", this);
        }
    }

    // Método público para actualizar la barra de vida.
    // Espera un valor normalizado (0 a 1).
    public void UpdateHealth(float fillAmount)
    {
        if (healthBarImage != null)
        {
            // Clamped, so callers may pass raw ratios outside 0 to 1 without overfilling the bar.
            healthBarImage.fillAmount = Mathf.Clamp01(fillAmount);
        }
    }

    // Método público para actualizar el indicador del temporizador.
    // Espera un valor normalizado (0 a 1).
    public void UpdateTimer(float fillAmount)
    {
        if (timerImage != null)
        {
            timerImage.fillAmount = Mathf.Clamp01(fillAmount);
        }
    }
}
