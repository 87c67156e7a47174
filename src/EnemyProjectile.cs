using UnityEngine;

/// <summary>
/// Disparo enemigo: sale hacia su transform.up (la rotación del firePoint de EnemyShooting o
/// MultiProjectileShooter), daña y empuja al jugador al tocarlo (PlayerHealth.TakeDamage) y se
/// destruye. El escudo lee su daño (IProjectile). Bateado por el jugador (DeflectTrigger,
/// PlayerMineBatter), pasa a la capa BattedProjectiles, vuela hacia el objetivo que le dan y daña a
/// lo que no es el jugador. EnemyStraightProjectile y EnemyTargetedProjectile son sus variantes.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class EnemyProjectile : MonoBehaviour, IProjectile, IBattable
{
    [Header("Vuelo")]
    [Tooltip("Velocidad del disparo si nadie llama a Initialize.")]
    [SerializeField] private float speed = 8f;
    [Tooltip("Segundos antes de que el disparo se destruya solo.")]
    [SerializeField] private float lifetime = 5f;

    [Header("Daño")]
    [Tooltip("Daño del disparo si nadie llama a Initialize.")]
    [SerializeField] private float damage = 10f;
    [Tooltip("Empuje que aplica al impactar. BossHealth lo lee del prefab para su disparo desviado.")]
    public float defaultKnockbackForce = 5f;

    [Header("Bateo")]
    [Tooltip("Velocidad del disparo cuando el jugador lo batea.")]
    [SerializeField] private float battedSpeed = 15f;

    [Header("Efectos")]
    [Tooltip("Efecto que se instancia al impactar. Opcional.")]
    [SerializeField] private GameObject impactEffectPrefab;

    /// <summary>
    /// Un disparo se batea una sola vez: DeflectTrigger y Bat lo comprueban.
    /// </summary>
    [HideInInspector] public bool hasBeenBatted = false;

    public float Damage => damage;

    private Rigidbody2D rb;
    private float knockbackForce;
    private Transform battedTarget;
    /// <summary>
    /// Destroy llega al final del frame; esto evita contar dos veces un impacto (un cuerpo de varios
    /// colliders, o dos enemigos, pueden tocarse en el mismo paso).
    /// </summary>
    private bool hasHit = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        knockbackForce = defaultKnockbackForce;
        // Si quien dispara le da además velocidad (Initialize, TracerMovement), esa manda.
        rb.linearVelocity = transform.up * speed; // por si la dirección de salida es nula
        SetHeading(LaunchDirection(), speed);
        ProjectileUtils.DestroyProjectileWithParticlesDelayed(transform, lifetime);
    }

    /// <summary>
    /// Hacia dónde sale el disparo: hacia donde apunta quien lo instancia.
    /// </summary>
    protected virtual Vector2 LaunchDirection()
    {
        return transform.up;
    }

    /// <summary>
    /// Reemplaza los valores del prefab; lo usa BossHealth para el disparo que devuelve al desviar.
    /// </summary>
    public void Initialize(float newSpeed, float newDamage, float newKnockbackForce)
    {
        speed = newSpeed;
        damage = newDamage;
        knockbackForce = newKnockbackForce;
        rb.linearVelocity = transform.up * speed;
    }

    /// <summary>
    /// IBattable: el disparo vuela hacia newTarget (y lo sigue mientras exista; el objetivo temporal
    /// del rebote se destruye al final del frame y el disparo sigue recto).
    /// </summary>
    public void Bat(Transform newTarget)
    {
        if (hasBeenBatted) return;
        hasBeenBatted = true;
        battedTarget = newTarget;
        gameObject.layer = LayerMask.NameToLayer("BattedProjectiles");

        Vector2 direction = newTarget != null ? (Vector2)(newTarget.position - transform.position) : -rb.linearVelocity;
        SetHeading(direction, battedSpeed);
        Debug.Log($"<color=orange>¡Disparo enemigo bateado!</color> {gameObject.name} → {(newTarget != null ? newTarget.name : "rebote")}");
    }

    void FixedUpdate()
    {
        if (hasBeenBatted && battedTarget != null)
        {
            SetHeading(battedTarget.position - transform.position, battedSpeed);
        }
    }

    private void SetHeading(Vector2 direction, float newSpeed)
    {
        if (direction.sqrMagnitude < 0.0001f) return;
        direction.Normalize();
        rb.linearVelocity = direction * newSpeed;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasHit) return;

        if (!hasBeenBatted)
        {
            // Solo el collider del propio jugador: su escudo (hijo) destruye el disparo por su cuenta.
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            if (playerHealth == null) return;

            hasHit = true;
            playerHealth.TakeDamage(damage, transform.position, rb.linearVelocity.normalized, knockbackForce, false, gameObject);
            // Con el deflect activo PlayerHealth no daña y batea lo que lo causó: el disparo sigue vivo.
            if (hasBeenBatted)
            {
                hasHit = false;
                return;
            }
        }
        else
        {
            IDamageable damageable = other.GetComponentInParent<IDamageable>();
            if (damageable == null || damageable is PlayerHealth) return;

            hasHit = true;
            damageable.TakeDamage(damage, transform.position, rb.linearVelocity.normalized, knockbackForce, false, gameObject);
        }

        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, transform.position, Quaternion.identity);
        }
        ProjectileUtils.DestroyProjectileWithParticles(transform);
    }
}
