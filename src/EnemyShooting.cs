/*
 * Spawns the projectile prefab at firePoint's position and rotation on a countdown, first after
 * initialDelay seconds and then every 1 / fireRate seconds, and plays a random clip from
 * shootSounds through AudioManager when the list has clips and an instance exists. Start disables
 * the component when the prefab or fire point is unassigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyShooting : MonoBehaviour
{
    [SerializeField] private GameObject projectilePrefab;
    [SerializeField] private Transform firePoint;
    [SerializeField] private float fireRate = 1f;
    [SerializeField] private float initialDelay = 0.5f;
    
    [Header("Sound FX")]
    [Tooltip("Lista de sonidos de disparo. Se elegirá uno al azar. Opcional.")]
    [SerializeField] private List<AudioClip> shootSounds = new List<AudioClip>();
    [Tooltip("Volumen para el sonido de disparo del enemigo."), Range(0f, 1f)]
    [SerializeField] private float shootSoundVolume = 0.7f;

    private float fireTimer;

    void Start()
    {
        if (projectilePrefab == null || firePoint == null) { Debug.LogError($"EnemyShooting on {gameObject.name}: Projectile Prefab or Fire Point not assigned!"); enabled = false; return; }
        fireTimer = initialDelay;
    }

    void Update()
    {
        fireTimer -= Time.deltaTime;
        if (fireTimer <= 0)
        {
            Shoot();
            // fireRate is shots per second: 2 gives 0.5 s between shots. The timer is reset, not
            // added to, so the overshoot of a long frame is dropped and at most one shot fires per
            // frame.
            fireTimer = 1f / fireRate;
        }
    }

    void Shoot()
    {
        Instantiate(projectilePrefab, firePoint.position, firePoint.rotation);
        // Play random sound from list via AudioManager
        if (shootSounds != null && shootSounds.Count > 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFXAtPoint(shootSounds, firePoint.position, shootSoundVolume);
        }
    }
}
