using UnityEngine;

/// <summary>
/// Falls under a physics force capped at downwardSpeed, can spin, takes knockback, and destroys
/// itself below the screen.
/// </summary>
[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))] // Asegura los componentes necesarios
public class Obstacle : MonoBehaviour, IDamageable // Implementar IDamageable
{
    [Header("Movement")]
    [Tooltip("Velocidad deseada a la que el obstáculo se mueve hacia abajo. La fuerza real se ajusta con Force Multiplier.")]
    public float downwardSpeed = 2f; 
    [Tooltip("Multiplicador de la fuerza aplicada hacia abajo. Ajusta esto junto con Linear Drag para alcanzar downwardSpeed.")]
    [SerializeField] private float downwardForceMultiplier = 5f;
    [Tooltip("Velocidad a la que el obstáculo rota sobre sí mismo (grados por segundo). 0 para no rotar.")]
    public float rotationSpeed = 0f;
    [Tooltip("Multiplicador para la fuerza de knockback recibida. Útil para obstáculos pesados/ligeros.")]
    [SerializeField] private float knockbackResistanceFactor = 1f;
    [Tooltip("Si es verdadero, el impulso descendente del obstáculo se detendrá al ser golpeado por un proyectil que lo permita.")]
    [SerializeField] private bool detenerImpulsoDescendenteAlImpacto = true;

    [Header("Off-Screen Destruction")]
    [Tooltip("Cuánto puede salir el obstáculo por debajo de la pantalla antes de ser destruido.")]
    [SerializeField] private float offscreenBufferY = 2f;

    private Camera mainCamera;
    private float screenBottomY_World;
    private float objectHalfHeight; // Mitad de la altura del objeto para la comprobación fuera de pantalla
    private Rigidbody2D rb;

    void Awake()
    {
        mainCamera = Camera.main;
        if (mainCamera != null)
        {
            screenBottomY_World = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, mainCamera.nearClipPlane)).y;
        }
        else
        {
            Debug.LogError("Obstacle: Main Camera not found! Off-screen destruction might not work reliably.");
        }

        // Obtener la altura del objeto para la comprobación fuera de pantalla de forma más robusta
        Renderer objRenderer = GetComponentInChildren<Renderer>();
        if (objRenderer != null)
        {
            objectHalfHeight = objRenderer.bounds.extents.y; // extents es la mitad del tamaño de los bounds
        }
        else
        {
            objectHalfHeight = 0.5f; // Valor por defecto si no se encuentra renderer
            Debug.LogWarning($"Obstacle {gameObject.name} could not find a Renderer to determine its height. Using default.");
        }

        rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Gravity is off so the only downward push is the force applied in FixedUpdate.
            rb.gravityScale = 0f; 
            // Without damping, the constant force would keep accelerating until the speed cap
            // below clamps it.
            if (rb.linearDamping <= 0f) // IMPORTANTE: Usar linearDamping
            {
                Debug.LogWarning($"Obstacle {gameObject.name} has Linear Drag (rb.drag) <= 0. Downward movement with AddForce might accelerate indefinitely. Set Linear Drag > 0 in Inspector (e.g., 1 o 2).");
            }
        }
        else
        {
            Debug.LogError($"Obstacle {gameObject.name} is missing a Rigidbody2D component required for physics interaction!");
            enabled = false;
            return;
        }
    }
    
    // El SetSpeed público se mantiene para que el Spawner pueda influir en la velocidad base
    public void SetSpeed(float newSpeed)
    {
        this.downwardSpeed = newSpeed;
    }

    void FixedUpdate()
    {
        if (rb == null) return;

        // Aplicar fuerza hacia abajo basada en un multiplicador
        // La linear drag del Rigidbody ayudará a establecer una velocidad terminal.
        rb.AddForce(Vector2.down * downwardForceMultiplier * rb.mass);
        
        // Limitar la velocidad terminal a downwardSpeed
        if (rb.linearVelocity.y < -downwardSpeed) // rb.velocity.y es negativo al caer
        {
             rb.linearVelocity = new Vector2(rb.linearVelocity.x, -downwardSpeed);
        }

        // Aplicar rotación basada en rotationSpeed
        if (rotationSpeed != 0f)
        {
            // Angular velocity is overwritten every step, so knockback spin never persists and a
            // zero rotationSpeed always stops rotation.
            rb.angularVelocity = rotationSpeed; // Establecer la velocidad angular directamente
        }
        else
        {
            rb.angularVelocity = 0f;
        }

        // Comprobación fuera de pantalla sigue siendo relevante con física
        if (mainCamera != null && (transform.position.y + objectHalfHeight) < (screenBottomY_World - offscreenBufferY))
        {
            Destroy(gameObject); 
        }
    }
    
    // Método TakeDamage para satisfacer la interfaz IDamageable
    public void TakeDamage(float damageAmount, Vector3 hitPoint = default(Vector3), Vector3 knockbackDirection = default(Vector3), float knockbackForce = 0f, bool projectileHaltsMomentum = false, GameObject damageSource = null)
    {
        if (rb == null) return;

        // Si está configurado y el proyectil lo permite, detener el impulso descendente propio del obstáculo
        if (detenerImpulsoDescendenteAlImpacto && projectileHaltsMomentum)
        {
            // Zeroing vertical speed lets the force ramp back up from rest instead of continuing
            // at the capped speed.
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f); // Detener movimiento vertical por su propio script
        }
        
        // Aplicar fuerza de knockback
        // Hacemos que knockbackResistanceFactor reduzca la fuerza final aplicada.
        float effectiveKnockback = knockbackForce / Mathf.Max(0.01f, knockbackResistanceFactor); // Evitar división por cero o negativo
        rb.AddForce(knockbackDirection * effectiveKnockback, ForceMode2D.Impulse);
    }
}
