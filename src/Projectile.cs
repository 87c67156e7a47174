using UnityEngine;

/// <summary>
/// El disparo cargado del cañón de plasma del jugador. PlayerShooting lo instancia en
/// plasmaGunFirePoint con la rotación de ese punto y solo le pasa el daño (SetDamage): el propio
/// proyectil sale hacia su transform.up. Daña al primer IDamageable de hitLayers que toca; un jefe
/// que pueda desviarlo (BossHealth.TryDeflectProjectile, por el tag "PlayerPlasma") lo destruye y
/// dispara de vuelta.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class Projectile : MonoBehaviour
{
    [Header("Vuelo")]
    [Tooltip("Velocidad del disparo de plasma.")]
    [SerializeField] private float speed = 20f;
    [Tooltip("Segundos antes de que el disparo se destruya solo.")]
    [SerializeField] private float lifetime = 3f;

    [Header("Impacto")]
    [Tooltip("Capas que el plasma puede golpear (enemigos, jefe...).")]
    [SerializeField] private LayerMask hitLayers;
    [Tooltip("Efecto que se instancia al impactar. Opcional.")]
    [SerializeField] private GameObject impactEffectPrefab;

    private Rigidbody2D rb;
    private float damage;
    /// <summary>
    /// Destroy llega al final del frame; esto evita que un segundo collider tocado en el mismo paso
    /// reciba daño también.
    /// </summary>
    private bool hasHit = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.linearVelocity = transform.up * speed;
        ProjectileUtils.DestroyProjectileWithParticlesDelayed(transform, lifetime);
    }

    /// <summary>
    /// Lo llama PlayerShooting justo después de instanciarlo; hasta entonces el daño es 0.
    /// </summary>
    public void SetDamage(float newDamage)
    {
        damage = newDamage;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasHit || ((1 << other.gameObject.layer) & hitLayers) == 0) return;

        // Como la ametralladora: fuera de pantalla el disparo desaparece sin dañar.
        if (!ScreenUtils.IsPositionOnScreen(transform.position))
        {
            hasHit = true;
            ProjectileUtils.DestroyProjectileWithParticles(transform);
            return;
        }

        // Un jefe en estado de desviar se queda con el disparo: lo destruye él y dispara de vuelta.
        BossHealth boss = other.GetComponentInParent<BossHealth>();
        if (boss != null && boss.TryDeflectProjectile(gameObject))
        {
            hasHit = true;
            Debug.Log($"Plasma desviado por {boss.name}");
            return;
        }

        hasHit = true;
        IDamageable damageable = other.GetComponentInParent<IDamageable>();
        if (damageable != null)
        {
            damageable.TakeDamage(damage, transform.position, rb.linearVelocity.normalized);
        }

        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, transform.position, Quaternion.identity);
        }
        ProjectileUtils.DestroyProjectileWithParticles(transform);
    }
}
