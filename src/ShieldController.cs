using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ShieldController : MonoBehaviour
{
    private PlayerPowerUpManager powerUpManager;
    private ParticleSystem[] shieldParticleSystems; // Usamos un array para manejar todas las partículas
    private Color startColor;
    private Color endColor;
    private float maxHealth;
    private float currentHealth;

    /// <summary>
    /// Health is both the maximum and the current value, so the shield starts at full colour. A
    /// health of zero makes the colour ratio divide by zero.
    /// </summary>
    public void Initialize(PlayerPowerUpManager manager, float health, Color sColor, Color eColor)
    {
        powerUpManager = manager;
        maxHealth = health;
        currentHealth = health;
        startColor = sColor;
        endColor = eColor;

        // Encontramos TODOS los sistemas de partículas dentro de este objeto y sus hijos.
        shieldParticleSystems = GetComponentsInChildren<ParticleSystem>();
        
        if (shieldParticleSystems.Length == 0)
        {
            Debug.LogWarning("ShieldController no encontró ningún ParticleSystem en su GameObject o hijos para cambiar de color.");
        }
        else
        {
            // Forzamos la actualización del color de TODAS las partículas al inicio.
            UpdateShieldVisuals(currentHealth);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Enemy"))
        {
            EnemyHealth enemyHealth = other.GetComponent<EnemyHealth>();
            if (enemyHealth != null && !enemyHealth.IsDying)
            {
                // Read before TakeDamage, because the hit can lower or zero the enemy's health.
                float enemyHealthBeforeHit = enemyHealth.CurrentHealth;
                // The enemy takes the shield's whole remaining health as damage, while the shield
                // loses the enemy's pre-hit health. Example: a 100 HP shield hitting a 30 HP enemy
                // deals 100 and drops to 70.
                float shieldDamageAmount = this.currentHealth; // Guardamos la salud actual del escudo antes de ser destruido

                enemyHealth.TakeDamage(shieldDamageAmount, Vector3.zero, Vector3.zero, 0f, false, null); 

                // Shield damage goes through the manager, which is expected to report the new
                // value back through UpdateShieldVisuals.
                powerUpManager.TakeShieldDamage(enemyHealthBeforeHit); 
            }
        }
        else if (other.CompareTag("EnemyProjectile"))
        {
            IProjectile projectile = other.GetComponent<IProjectile>();
            if (projectile != null)
            {
                // Daña el escudo con el daño del proyectil
                powerUpManager.TakeShieldDamage(projectile.Damage);
            }

            // Destruye el proyectil enemigo que golpeó el escudo
            Destroy(other.gameObject);
        }
        else if (other.CompareTag("HomingMine"))
        {
            HomingMine mine = other.GetComponent<HomingMine>();
            if (mine != null)
            {
                Debug.Log("<color=gold>¡ESCUDO DORADO DESTRUYE MINA! Desintegración automática.</color>");
                // Mines cost the shield no health.
                mine.Explode();
            }
        }
    }

    /// <summary>
    /// Sets the stored health as well as the colour, so callers must pass the shield's real health.
    /// </summary>
    public void UpdateShieldVisuals(float newHealth)
    {
        currentHealth = newHealth;
        if (shieldParticleSystems.Length > 0)
        {
            // Clamped so health above the maximum or below zero still yields a ratio from 0 to 1.
            // Example: 25 of 100 gives 0.25, a colour a quarter of the way from the end colour
            // back to the start colour.
            float healthPercentage = Mathf.Clamp01(currentHealth / maxHealth);
            Color newColor = Color.Lerp(endColor, startColor, healthPercentage);
            
            foreach (var ps in shieldParticleSystems)
            {
                var mainModule = ps.main;
                // Only the start colour of particles emitted from now on changes; particles
                // already alive keep their colour.
                mainModule.startColor = newColor;
            }
        }
    }
}
