using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fires a randomly chosen prefab from firePoint on a fixed cooldown, after an initial delay, and
/// only while a sibling PatrolEnemyMovement reports aiming at the player (if one exists).
/// </summary>
public class MultiProjectileShooter : MonoBehaviour
{
    [Header("Shooting Settings")]
    [SerializeField] private List<GameObject> projectilePrefabs;
    [SerializeField] private Transform firePoint;
    [SerializeField] private float fireRate = 1f;
    [SerializeField] private float initialDelay = 1.5f;
    private float                fireTimer;
    private bool                 canShoot; // Flag to control shooting after delay

    private PatrolEnemyMovement patrolMovement; // Reference to check aiming status

    [Header("Sound FX")]
    [Tooltip("Lista de sonidos de disparo. Se elegirá uno al azar. Se usará para todos los proyectiles de la lista. Opcional.")]
    [SerializeField] private List<AudioClip> shootSounds = new List<AudioClip>();
    [Tooltip("Volumen para el sonido de disparo del enemigo.")]
    [SerializeField][Range(0f, 1f)] private float shootSoundVolume = 0.7f;

    void Start()
    {
        // Disabling here stops Update too, so Shoot can assume a non-empty list.
        if (projectilePrefabs == null || projectilePrefabs.Count == 0)
        {
            Debug.LogWarning($"MultiProjectileShooter on {gameObject.name}: No projectile prefabs assigned!");
            this.enabled = false; // Disable this script if no projectiles are assigned
            return;
        }

        if (firePoint == null)
        {
            Debug.LogWarning($"MultiProjectileShooter on {gameObject.name}: Fire Point not assigned! Using transform position as fallback.");
            // Falling back keeps every later firePoint access non-null.
            firePoint = transform; // Fallback to script's own transform
        }

        patrolMovement = GetComponent<PatrolEnemyMovement>(); // Get the patrol movement script
        if (patrolMovement == null)
        {
            // This script is intended to work with PatrolEnemyMovement.
            // Without it, the enemy shoots based on cooldown only.
            Debug.LogWarning($"MultiProjectileShooter on {gameObject.name}: PatrolEnemyMovement component not found. The enemy will shoot based on cooldown only, without checking if it's facing the player.");
        }

        // Initial delay logic
        Invoke(nameof(EnableShooting), initialDelay);
        // A random start in [0, 1/fireRate) staggers enemies spawned together; at fireRate 2 the
        // first shot lands 0 to 0.5 s after shooting is enabled. fireRate of zero would make this
        // infinite.
        fireTimer = Random.Range(0f, 1f / fireRate); // Randomize initial timer slightly
    }

    private void EnableShooting()
    {
        canShoot = true;
    }

    void Update()
    {
        if (!canShoot) return; // Don't shoot if initial delay is not over

        // Only shoot if the PatrolEnemyMovement component says it's aiming at the player
        if (patrolMovement != null && !patrolMovement.IsAimingAtPlayer)
        {
            return; // Don't shoot if not aiming at the player
        }

        // The timer only counts down while aimed, so time spent turning does not bank shots.
        fireTimer -= Time.deltaTime;
        if (fireTimer <= 0)
        {
            Shoot();
            // Reset rather than accumulate, so a long frame never yields a burst of catch-up
            // shots.
            fireTimer = 1f / fireRate;
        }
    }

    private void Shoot()
    {
        if (projectilePrefabs.Count == 0) return;

        int randomIndex = Random.Range(0, projectilePrefabs.Count);
        GameObject projectileToInstantiate = projectilePrefabs[randomIndex];

        // A null slot skips this shot without resetting anything else; the cooldown still restarts
        // in Update.
        if (projectileToInstantiate == null)
        {
            Debug.LogWarning($"MultiProjectileShooter on {gameObject.name}: Selected projectile prefab at index {randomIndex} is null.");
            return;
        }

        Instantiate(projectileToInstantiate, firePoint.position, firePoint.rotation);

        // Play shoot sound
        if (shootSounds != null && shootSounds.Count > 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFXAtPoint(shootSounds, firePoint.position, shootSoundVolume);
        }
    }
}
