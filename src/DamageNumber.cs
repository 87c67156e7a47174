using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Floating number that drifts and fades out, then hands itself back to DamageNumberManager's pool.
/// The same instance is reused, so every animation must end with the scale restored.
/// </summary>
public class DamageNumber : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textMesh;
    [SerializeField] private float lifetime = 0.8f;
    [SerializeField] private float moveSpeed = 1.5f;
    [SerializeField] private Vector3 moveDirection = new Vector3(0, 1, 0);

    private float timer;
    private Color initialColor;
    /// <summary>
    /// Captured once in Awake, before any critical enlargement, so it stays the base size across
    /// pool reuses.
    /// </summary>
    private Vector3 originalScale;

    void Awake()
    {
        if (textMesh == null)
        {
            textMesh = GetComponentInChildren<TextMeshProUGUI>();
        }
        
        // Guardamos la escala original
        originalScale = transform.localScale;
    }

    public void Initialize(int damageAmount, Color color)
    {
        if (textMesh == null)
        {
            Debug.LogError("DamageNumber: ¡Referencia a textMesh es NULA!", this);
            return;
        }

        Debug.Log($"<color=yellow>Inicializando número de daño con valor '{damageAmount}' y color '{color}'.</color>", this.gameObject);

        textMesh.text = damageAmount.ToString();
        textMesh.color = color;
        // Only the RGB of this color is kept, because the fade rewrites alpha every frame.
        initialColor = color;
        // Alpha is timer / lifetime. With the default 0.8 s lifetime, 0.4 s remaining gives half
        // opacity.
        timer = lifetime;
        
        StartCoroutine(Animate());
    }

    /// <summary>
    /// Inicializa el número de daño con efectos especiales para golpes críticos
    /// </summary>
    /// <param name="damageAmount">Cantidad de daño</param>
    /// <param name="color">Color del número (normalmente rojo)</param>
    public void InitializeCritical(int damageAmount, Color color)
    {
        if (textMesh == null)
        {
            Debug.LogError("DamageNumber: ¡Referencia a textMesh es NULA!", this);
            return;
        }

        textMesh.text = damageAmount.ToString();
        textMesh.color = color;
        initialColor = color;
        
        // Para golpes críticos duran un poco más y se mueven más bruscamente
        timer = lifetime * 1.3f;
        
        // Hacerlo inicialmente más grande
        transform.localScale = originalScale * 1.15f;
        
        Debug.Log($"<color=red>¡NÚMERO DE DAÑO CRÍTICO! Valor: {damageAmount}</color>", this.gameObject);
        
        // Iniciar corrutina de animación específica para crítico
        StartCoroutine(AnimateCritical());
    }

    private IEnumerator Animate()
    {
        while (timer > 0)
        {
            transform.position += moveDirection * moveSpeed * Time.deltaTime;
            timer -= Time.deltaTime;
            float alpha = Mathf.Clamp01(timer / lifetime);
            textMesh.color = new Color(initialColor.r, initialColor.g, initialColor.b, alpha);
            yield return null;
        }
        
        // Restauramos la escala original antes de devolverlo al pool
        transform.localScale = originalScale;
        
        // Returning to the pool relies on DamageNumberManager.Instance existing when the animation
        // ends.
        DamageNumberManager.Instance.ReturnToPool(this);
    }
    
    /// <summary>
    /// Animación especial para números de daño críticos con efectos adicionales
    /// </summary>
    private IEnumerator AnimateCritical()
    {
        // Primera fase: Punch de tamaño (crecimiento y reducción rápida)
        float punchDuration = 0.15f;
        // Must equal the 1.15 factor applied in InitializeCritical, so the punch starts from the
        // size already shown.
        Vector3 criticalScale = originalScale * 1.15f;
        Vector3 maxPunchScale = originalScale * 1.4f;
        
        // The timer does not count down during the two 0.15 s punch phases. With default values a
        // critical stays visible about 0.3 s longer than its 1.04 s timer (0.8 × 1.3).
        float elapsedTime = 0f;
        
        // Fase de crecimiento
        while (elapsedTime < punchDuration)
        {
            float t = elapsedTime / punchDuration;
            transform.localScale = Vector3.Lerp(criticalScale, maxPunchScale, t);
            
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // Fase de reducción a tamaño normal pero ligeramente más grande
        elapsedTime = 0f;
        while (elapsedTime < punchDuration)
        {
            float t = elapsedTime / punchDuration;
            transform.localScale = Vector3.Lerp(maxPunchScale, criticalScale, t);
            
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // Segunda fase: Movimiento más dinámico y ascendente
        Vector3 criticalMoveDirection = new Vector3(
            Random.Range(-0.3f, 0.3f), // Movimiento lateral aleatorio
            1.2f,                      // Movimiento hacia arriba más pronunciado
            0
        );
        
        // The sideways drift is random per number, so overlapping criticals spread apart. With the
        // default speed of 1.5 this gives 1.95, so the number rises 1.2 × 1.95 = 2.34 units per
        // second and drifts sideways up to about 0.59.
        float enhancedMoveSpeed = moveSpeed * 1.3f;
        
        // Animación de desvanecimiento y movimiento
        while (timer > 0)
        {
            // Movimiento más brusco
            transform.position += criticalMoveDirection * enhancedMoveSpeed * Time.deltaTime;
            // Alpha below divides by the same 1.3 × lifetime the timer started from, so fading
            // begins at full opacity and reaches zero with the timer.
            timer -= Time.deltaTime;
            
            // Desvanecimiento similar al normal
            float alpha = Mathf.Clamp01(timer / (lifetime * 1.3f));
            textMesh.color = new Color(initialColor.r, initialColor.g, initialColor.b, alpha);
            
            yield return null;
        }
        
        // Restauramos la escala original antes de devolverlo al pool
        transform.localScale = originalScale;
        
        DamageNumberManager.Instance.ReturnToPool(this);
    }
}
