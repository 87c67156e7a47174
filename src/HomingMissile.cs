using UnityEngine;

/// <summary>
/// Misil teledirigido del jugador. PlayerShooting lo instancia en cada homingMissileFirePoint y le
/// pasa el objetivo visible más cercano y el daño (Initialize). Sale hacia su transform.up y gira
/// hacia el objetivo a rotationSpeed grados por segundo; si el objetivo desaparece, sigue recto.
/// Daña al primer IDamageable de hitLayers que toca.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class HomingMissile : MonoBehaviour
{
    [Header("Vuelo")]
    [Tooltip("Velocidad del misil.")]
    [SerializeField] private float speed = 10f;
    [Tooltip("Grados por segundo que el misil puede girar hacia su objetivo.")]
    [SerializeField] private float rotationSpeed = 270f;
    [Tooltip("Segundos antes de que el misil se destruya solo.")]
    [SerializeField] private float lifetime = 5f;

    [Header("Impacto")]
    [Tooltip("Capas que el misil puede golpear (enemigos, jefe...).")]
    [SerializeField] private LayerMask hitLayers;
    [Tooltip("Efecto de explosión que se instancia al impactar. Opcional.")]
    [SerializeField] private GameObject impactEffectPrefab;

    private Rigidbody2D rb;
    private Transform target;
    private float damage;
    private bool hasHit = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        ProjectileUtils.DestroyProjectileWithParticlesDelayed(transform, lifetime);
    }

    /// <summary>
    /// El segundo argumento es el daño: PlayerShooting no tiene estadística de daño para los
    /// misiles y pasa un valor fijo; la velocidad es del prefab, como en los demás proyectiles.
    /// </summary>
    public void Initialize(Transform newTarget, float missileDamage)
    {
        target = newTarget;
        damage = missileDamage;
    }

    void FixedUpdate()
    {
        if (target != null)
        {
            Vector2 toTarget = target.position - transform.position;
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward, toTarget);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, rotationSpeed * Time.fixedDeltaTime);
            }
        }
        // Siempre hacia donde apunta: sale recto por su transform.up hasta tener objetivo.
        rb.linearVelocity = transform.up * speed;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasHit || ((1 << other.gameObject.layer) & hitLayers) == 0) return;
        hasHit = true;

        // Como la ametralladora: fuera de pantalla el misil desaparece sin dañar.
        if (ScreenUtils.IsPositionOnScreen(transform.position))
        {
            IDamageable damageable = other.GetComponentInParent<IDamageable>();
            if (damageable != null)
            {
                damageable.TakeDamage(damage, transform.position, transform.up);
            }

            if (impactEffectPrefab != null)
            {
                Instantiate(impactEffectPrefab, transform.position, Quaternion.identity);
            }
        }
        ProjectileUtils.DestroyProjectileWithParticles(transform);
    }
}
