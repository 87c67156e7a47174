using UnityEngine;
using System.Collections.Generic; // Para la lista de clips

public class MachineGunProjectile : MonoBehaviour
{
    public float speed = 30f;
    public float lifetime = 2f; // Shorter lifetime for machine gun
    [Tooltip("Factor de cuánto se desvía el knockback basado en el punto de impacto. 0 = directo hacia atrás del proyectil, 0.5 = influencia moderada de la desviación.")]
    [SerializeField] private float knockbackDeviationFactor = 0.3f;
    [Tooltip("Si es verdadero, este proyectil intentará detener el impulso descendente del objetivo al impactar.")]
    [SerializeField] private bool detieneImpulsoObjetivoAlImpacto = true;
    
    [Header("Sound FX")]
    [Tooltip("Lista de sonidos de impacto. Se elegirá uno al azar.")]
    [SerializeField] private List<AudioClip> impactSounds = new List<AudioClip>(); 
    [Tooltip("Volumen para los sonidos de impacto de la ametralladora.")]
    [SerializeField, Range(0f, 1f)] private float impactSoundVolume = 0.6f;
    
    private float damage;
    private float knockbackForce;
    private GameObject impactEffectPrefab;
    private LayerMask hitLayers;
    private Rigidbody2D rb;
    private int _bouncesRemaining; // Para rebotes

    /// <summary>
    /// The projectile's lifetime timer starts here, so lifetime must be set before the object is
    /// instantiated; changing it in Initialize has no effect.
    /// </summary>
    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        if (rb == null)
        {
            Debug.LogError("MachineGunProjectile requires a Rigidbody2D component!");
            ProjectileUtils.DestroyProjectileWithParticles(transform);
            return;
        }

        // Auto-destroy after lifetime
        ProjectileUtils.DestroyProjectileWithParticlesDelayed(transform, lifetime);
    }

    /// <summary>
    /// The caller must call this right after instantiating; until then damage is 0 and hitLayers is
    /// empty, so every trigger is ignored.
    /// </summary>
    public void Initialize(float dmg, float knockback, GameObject impactPrefab, LayerMask layers, Vector2 initialVelocity, int bounces = 0)
    {
        damage = dmg;
        knockbackForce = knockback;
        impactEffectPrefab = impactPrefab;
        hitLayers = layers;
        _bouncesRemaining = bounces;

        if (rb != null)
        {
            rb.linearVelocity = initialVelocity;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Check if we hit an obstacle layer
        if (((1 << collision.gameObject.layer) & hitLayers) == 0) // Using hitLayers directly
        {
            return;
        }
        
        // Additional check to ensure the projectile is still on screen before processing the hit
        if (!ScreenUtils.IsPositionOnScreen(transform.position))
        {
            ProjectileUtils.DestroyProjectileWithParticles(transform);
            return; // No procesar el impacto si está fuera de pantalla
        }

        // Check if hit a damageable entity
        IDamageable damageable = collision.GetComponentInParent<IDamageable>();
        if (damageable != null)
        {
            ApplyDamageAndKnockback(damageable, collision);
        }

        // Instantiate impact effect
        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, transform.position, Quaternion.identity);
        }

        // Play impact sound
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFXAtPoint(this.impactSounds, transform.position, impactSoundVolume);
        }
        
        // Handle rebounds
        if (_bouncesRemaining > 0)
        {
            _bouncesRemaining--;
            Bounce(collision); // Call the bounce logic
        }
        else
        {
             // Destroy projectile with particle effects
            ProjectileUtils.DestroyProjectileWithParticles(transform);
        }
    }
    
    private void ApplyDamageAndKnockback(IDamageable damageable, Collider2D collision)
    {
        Vector3 projectilePos = transform.position;
        Vector3 targetCenter = collision.bounds.center;
        Vector3 projectileTravelDirection = rb.linearVelocity.normalized;
        Vector3 knockbackDirectionVector;

        Vector3 directionFromTargetCenterToProjectile = projectilePos - targetCenter;

        // With factor 0.3, a bullet moving along (1,0) that hits above the target's center, where
        // the offset is (0,1), is pushed along (1,0.3), which normalizes to about (0.96,0.29).
        if (directionFromTargetCenterToProjectile.sqrMagnitude < 0.001f || knockbackDeviationFactor <= 0f)
        {
            knockbackDirectionVector = projectileTravelDirection;
        }
        else
        {
            directionFromTargetCenterToProjectile.Normalize();
            // The knockback direction is a blend of the projectile's travel direction
            // and the direction from the target's center to where the projectile hit.
            // This makes the push feel more like it's coming from the point of impact.
            knockbackDirectionVector = (projectileTravelDirection + directionFromTargetCenterToProjectile * knockbackDeviationFactor).normalized;
            
            // If the blend results in a zero vector (e.g., projectileTravelDirection is opposite to directionFromTargetCenterToProjectile
            // and they cancel out), default back to the projectileTravelDirection.
            if (knockbackDirectionVector.sqrMagnitude < 0.001f)
            {
                 knockbackDirectionVector = projectileTravelDirection;
            }
        }
        
        // --- Damage Calculation ---
        float currentDamage = damage;
        bool isCritical = false;
        
        // Aplicar efectos de critical hit si el jugador tiene PlayerStats
        PlayerStats playerStats = GameObject.FindWithTag("Player")?.GetComponent<PlayerStats>();
        if (playerStats != null)
        {
            var (finalDamage, critical) = playerStats.CalculateFinalDamage(damage, true);
            currentDamage = finalDamage;
            isCritical = critical;
        }
        
        // Mostrar número de daño si fue crítico
        if (isCritical && DamageNumberManager.Instance != null)
        {
            DamageNumberManager.Instance.ShowDamageNumber(
                projectilePos, 
                Mathf.RoundToInt(currentDamage),
                Color.red,
                true);
                
            Debug.Log($"<color=red>¡CRÍTICO! Daño: {currentDamage} (base: {damage})</color>");
        }
        // --- End Damage Calculation ---
        
        damageable.TakeDamage(currentDamage, projectilePos, knockbackDirectionVector, knockbackForce, detieneImpulsoObjetivoAlImpacto, null);
    }

    private void Bounce(Collider2D collision)
    {
        // Simple bounce logic based on collision normal
        Vector2 normal = (transform.position - collision.bounds.center).normalized; // Default normal

        // If the collision is with an environment tile, try to get the actual normal
        if(collision.CompareTag("Environment"))
        {
             // Cast a ray along the velocity from one unit behind to find the normal of the surface we hit
             RaycastHit2D hit = Physics2D.Raycast((Vector2)transform.position - rb.linearVelocity.normalized, rb.linearVelocity.normalized, 2f, hitLayers);
             if (hit.collider != null)
             {
                 normal = hit.normal;
             }
        }
        
        Vector2 reflectedVelocity = Vector2.Reflect(rb.linearVelocity, normal);
        rb.linearVelocity = reflectedVelocity;
        
        // Update rotation to match new velocity
         transform.rotation = Quaternion.LookRotation(Vector3.forward, reflectedVelocity);
    }
}
