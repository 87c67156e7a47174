using UnityEngine;

/// <summary>
/// Proyectil láser del jefe (LaserBeamAbility, SemicircleProjectileVolleyAbility y el disparo que
/// BossHealth devuelve al desviar el plasma). Vuela hacia su transform.up a la velocidad de
/// Initialize, girando hacia homingTarget si es teledirigido, y daña al jugador al tocarlo. El
/// fantasma del dash (GhostCollider) lo intercepta para el contraataque de alas contra
/// ShooterTransform. Bateado por el jugador, pasa a la capa BattedProjectiles, vuela hacia el
/// objetivo que le dan y daña al jefe o a los enemigos.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class BossLaserProjectile : MonoBehaviour, IProjectile, IBattable
{
    [Header("Vuelo")]
    [Tooltip("Segundos antes de que el láser se destruya solo.")]
    [SerializeField] private float lifetime = 5f;

    [Header("Bateo")]
    [Tooltip("Velocidad del láser cuando el jugador lo batea.")]
    [SerializeField] private float battedSpeed = 25f;

    [Header("Efectos")]
    [Tooltip("Efecto que se instancia al impactar. Opcional.")]
    [SerializeField] private GameObject impactEffectPrefab;

    /// <summary>
    /// El láser es de un solo uso: una vez golpeado no se vuelve a batear (DeflectTrigger y Bat lo
    /// comprueban). Un láser que ya nace de un desvío (isDeflected) empieza marcado.
    /// </summary>
    [HideInInspector] public bool hasBeenBatted = false;

    /// <summary>
    /// El jefe que lo disparó: el objetivo del contraataque de alas.
    /// </summary>
    public Transform ShooterTransform => shooterTransform;

    public float Damage => damage;

    private Rigidbody2D rb;
    private Transform shooterTransform;
    private float speed;
    private float damage;
    private bool enableHoming;
    private float homingStrength;
    private Transform homingTarget;
    /// <summary>
    /// True cuando el jugador lo bateó: desde entonces daña a los enemigos y no al jugador.
    /// </summary>
    private bool battedByPlayer = false;
    private Transform battedTarget;
    private bool hasHit = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        ProjectileUtils.DestroyProjectileWithParticlesDelayed(transform, lifetime);
    }

    void Start()
    {
        // El tutorial del contraataque señala el primer láser del jefe (solo se muestra una vez).
        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.TryShowLaserCounterTutorial(transform);
        }
    }

    /// <summary>
    /// Lo llama quien lo instancia, ya rotado hacia su dirección de salida. homingStrength son
    /// grados por segundo; sin enableHoming o sin homingTarget vuela recto.
    /// </summary>
    public void Initialize(Transform shooter, float speed, float damage, bool enableHoming, float homingStrength, Transform homingTarget, bool isDeflected)
    {
        shooterTransform = shooter;
        this.speed = speed;
        this.damage = damage;
        this.enableHoming = enableHoming;
        this.homingStrength = homingStrength;
        this.homingTarget = homingTarget;
        hasBeenBatted = isDeflected;
        rb.linearVelocity = transform.up * speed;
    }

    /// <summary>
    /// IBattable: el láser vuela hacia newTarget y lo sigue mientras exista.
    /// </summary>
    public void Bat(Transform newTarget)
    {
        if (hasBeenBatted) return;
        hasBeenBatted = true;
        battedByPlayer = true;
        battedTarget = newTarget;
        speed = battedSpeed;
        gameObject.layer = LayerMask.NameToLayer("BattedProjectiles");

        Vector2 direction = newTarget != null ? (Vector2)(newTarget.position - transform.position) : -(Vector2)transform.up;
        if (direction.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
        }
        rb.linearVelocity = transform.up * speed;
        Debug.Log($"<color=orange>¡Láser del jefe bateado!</color> {gameObject.name} → {(newTarget != null ? newTarget.name : "rebote")}");
    }

    void FixedUpdate()
    {
        Transform steerTarget = battedByPlayer ? battedTarget : (enableHoming ? homingTarget : null);
        if (steerTarget != null)
        {
            Vector2 toTarget = steerTarget.position - transform.position;
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward, toTarget);
                // Bateado va directo a su objetivo; teledirigido gira como mucho homingStrength grados/s.
                transform.rotation = battedByPlayer
                    ? lookRotation
                    : Quaternion.RotateTowards(transform.rotation, lookRotation, homingStrength * Time.fixedDeltaTime);
            }
        }
        // La velocidad se rehace cada paso, así que el láser sigue su dirección aunque su cuerpo
        // tenga gravedad (LaserBeamAbility puede añadir el script a un prefab que no lo tenía).
        rb.linearVelocity = transform.up * speed;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasHit) return;

        if (!battedByPlayer)
        {
            // Solo el collider del propio jugador: su escudo (hijo) destruye el láser por su cuenta.
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            if (playerHealth == null) return;

            hasHit = true;
            playerHealth.TakeDamage(damage, transform.position, transform.up, 0f, false, gameObject);
            // Con el deflect activo PlayerHealth no daña y batea lo que lo causó: el láser sigue vivo.
            if (battedByPlayer)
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
            damageable.TakeDamage(damage, transform.position, transform.up, 0f, false, gameObject);
        }

        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, transform.position, Quaternion.identity);
        }
        ProjectileUtils.DestroyProjectileWithParticles(transform);
    }
}
