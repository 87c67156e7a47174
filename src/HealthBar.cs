using UnityEngine;
using UnityEngine.UI;
using System.Collections; // Necesario para Corrutinas

/// <summary>
/// Gestiona la visualización de la barra de vida de un personaje o estructura.
/// Se encarga de actualizar la barra de llenado y de hacer que siempre mire a la cámara.
/// </summary>
public class HealthBar : MonoBehaviour
{
    [Tooltip("The UI Image component that represents the filled portion of the health bar (the part that changes instantly).")]
    [SerializeField] private Image healthBarFillImage; // Barra principal (se modifica al instante)
    [Tooltip("The UI Image component for the sub-bar that drains slowly after taking damage.")]
    [SerializeField] private Image subHealthBarFillImage; // Barra secundaria (se drena lentamente)
    [Tooltip("The speed at which the sub-health bar drains.")]
    [SerializeField] private float subBarDrainSpeed = 2f; // Velocidad a la que se drena la barra secundaria

    private Camera mainCamera;
    private Coroutine drainCoroutine; // Referencia a la corrutina de drenado de la barra secundaria

    private void Awake()
    {
        // Asegurarse de que tenemos las referencias a las imágenes
        if (healthBarFillImage == null)
        {
            Debug.LogError("HealthBarFillImage is not assigned in the Inspector for " + gameObject.name + "! Disabling HealthBar component.");
            // With the component disabled LateUpdate stops, but UpdateHealthBar can still be
            // called, which is why it checks the image again.
            enabled = false; // Deshabilitar el componente para evitar errores adicionales
            return;
        }

        // Cached once, so a camera tagged MainCamera later on is not picked up.
        mainCamera = Camera.main;
    }

    private void LateUpdate()
    {
        // Solo hacer el billboarding si el Canvas es World Space
        Canvas parentCanvas = GetComponentInParent<Canvas>();
        if (mainCamera != null && parentCanvas != null && parentCanvas.renderMode == RenderMode.WorldSpace)
        {
            // The bar copies the camera's orientation rather than pointing at its position, so
            // every bar lies parallel to the screen and none appears skewed near the edges.
            transform.LookAt(transform.position + mainCamera.transform.rotation * Vector3.forward,
                             mainCamera.transform.rotation * Vector3.up);
        }
    }

    /// <summary>
    /// Updates the fill amount of the health bar. (Sets the main bar instantly and starts draining the sub-bar)
    /// </summary>
    /// <param name="currentHealth">The current health value.</param>
    /// <param name="maxHealth">The maximum health value.</param>
    public void UpdateHealthBar(float currentHealth, float maxHealth)
    {
        if (healthBarFillImage == null)
        {
            return; // Evitar NullReferenceException si el componente está activo pero no hay imagen
        }

        // For example, 30 of 120 health gives 0.25. Health above the maximum clamps to 1, and a
        // maxHealth of 0 or less shows an empty bar.
        float targetFillAmount = maxHealth <= 0 ? 0f : Mathf.Clamp01(currentHealth / maxHealth);

        // Si la vida aumenta, detener el drenaje y sincronizar ambas barras al instante
        if (targetFillAmount > healthBarFillImage.fillAmount)
        {
            if (drainCoroutine != null)
            {
                StopCoroutine(drainCoroutine);
                drainCoroutine = null;
            }
            healthBarFillImage.fillAmount = targetFillAmount;
            if (subHealthBarFillImage != null)
            {
                subHealthBarFillImage.fillAmount = targetFillAmount;
            }
            return;
        }

        // 1. Actualizar la barra principal instantáneamente
        healthBarFillImage.fillAmount = targetFillAmount;

        // 2. Iniciar o actualizar el drenado de la barra secundaria
        if (subHealthBarFillImage != null && subHealthBarFillImage.gameObject.activeInHierarchy)
        {
            // Si ya hay un drenado en marcha, detenerlo y empezar uno nuevo
            if (drainCoroutine != null)
            {
                // The new drain starts from the sub bar's current fill, so rapid hits continue
                // smoothly instead of snapping back.
                StopCoroutine(drainCoroutine);
            }
            drainCoroutine = StartCoroutine(DrainSubBar(targetFillAmount));
        }
    }

    /// <summary>
    /// Corrutina que drena la barra secundaria (sub-barra) hacia la barra principal.
    /// </summary>
    /// <param name="targetAmount">El valor final al que debe llegar la barra secundaria.</param>
    private IEnumerator DrainSubBar(float targetAmount)
    {
        // El valor inicial de la barra secundaria es su fillAmount actual
        float startAmount = subHealthBarFillImage.fillAmount;
        
        // Interpolar (Lerp) de forma gradual y suave
        float timer = 0f;
        
        // El ciclo se mantiene activo mientras la barra secundaria sea mayor que la barra principal
        while (subHealthBarFillImage.fillAmount > targetAmount)
        {
            // t is timer × speed, so each drain lasts 1 / speed seconds whatever the distance: 0.5
            // s at speed 2. Going from 0.8 to 0.5, the sub bar shows 0.65 after 0.25 s. If it
            // already sits at or below the target, the loop never runs and the bar is set straight
            // to the target.
            timer += Time.deltaTime;
            
            // El valor de Lerp se puede multiplicar por la velocidad para drenar más rápido o lento
            subHealthBarFillImage.fillAmount = Mathf.Lerp(startAmount, targetAmount, timer * subBarDrainSpeed); 
            
            yield return null; // Esperar al siguiente frame
        }
        
        // Asegurar que el valor final sea exactamente el target
        subHealthBarFillImage.fillAmount = targetAmount;
        
        // Cleared so a later heal does not try to stop a coroutine that has already ended.
        drainCoroutine = null; // Marcar la corrutina como terminada
    }

    /// <summary>
    /// Optional: A method to hide/show the health bar.
    /// </summary>
    /// <param name="isActive">True to show, false to hide.</param>
    public void SetActive(bool isActive)
    {
        // Deactivating the object also stops any drain coroutine running on it.
        gameObject.SetActive(isActive);
    }
}
