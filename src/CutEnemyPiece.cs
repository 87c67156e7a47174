/*
 * Pushes two rigidbodies apart with an upward-outward impulse and opposite spins on start, then
 * one coroutine waits lifeTime seconds and runs the explosion steps in order: spawn the prefab,
 * play one random clip through AudioManager, shake the camera, destroy this object. Each step is
 * skipped when its reference, list or singleton is missing.
 */
using UnityEngine;
using System.Collections.Generic; // Para List<>

public class CutEnemyPiece : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Rigidbody2D leftHalfRb;
    [SerializeField] private Rigidbody2D rightHalfRb;
    
    [Header("Explosion Effects")]
    [SerializeField] private GameObject explosionPrefab;
    
    [Header("Settings")]
    [SerializeField] private float separationForce = 5f;
    [SerializeField] private float torqueForce = 50f;
    [SerializeField] private float lifeTime = 0.75f;
    [SerializeField] private float explosionShakeDuration = 0.25f;
    [SerializeField] private float explosionShakeMagnitude = 0.2f;
    
    [Header("Explosion Sound FX")]
    [Tooltip("Lista de sonidos de explosión para las piezas del enemigo. Se elegirá uno al azar.")]
    [SerializeField] private List<AudioClip> explosionSounds = new List<AudioClip>();
    [Tooltip("Volumen para los sonidos de explosión de las piezas del enemigo.")]
    [SerializeField, Range(0f, 1f)] private float explosionSoundVolume = 0.8f;
    
    void Start()
    {
        ApplySeparationForce();
        StartCoroutine(ExplodeAfterDelay());
    }
    
    void ApplySeparationForce()
    {
        // Aplicar fuerza a la parte izquierda
        if (leftHalfRb != null)
        {
            // (-1, 0.5) normalizes to about (-0.894, 0.447), so the default force of 5 gives an
            // impulse of about (-4.47, 2.24); the right half mirrors x.
            Vector2 leftForce = (Vector2.left + Vector2.up * 0.5f).normalized * separationForce;
            leftHalfRb.AddForce(leftForce, ForceMode2D.Impulse);
            leftHalfRb.AddTorque(torqueForce);
        }
        
        // Aplicar fuerza a la parte derecha
        if (rightHalfRb != null)
        {
            Vector2 rightForce = (Vector2.right + Vector2.up * 0.5f).normalized * separationForce;
            rightHalfRb.AddForce(rightForce, ForceMode2D.Impulse);
            // The negated torque makes the halves spin in opposite directions.
            rightHalfRb.AddTorque(-torqueForce);
        }
    }
    
    System.Collections.IEnumerator ExplodeAfterDelay()
    {
        // WaitForSeconds uses scaled time, so the countdown stalls while Time.timeScale is 0.
        yield return new WaitForSeconds(lifeTime);
        
        // Crear explosión
        if (explosionPrefab != null)
        {
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        }
        
        // Reproducir sonido de explosión usando AudioManager
        if (AudioManager.Instance != null && explosionSounds != null && explosionSounds.Count > 0)
        {
            AudioManager.Instance.PlayRandomSFXAtPoint(explosionSounds, transform.position, explosionSoundVolume);
        }
        
        // Trigger screen shake
        if (CameraShake.Instance != null)
        {
            // TriggerShake ends any continuous shake and replaces a running one-off shake.
            CameraShake.Instance.TriggerShake(explosionShakeDuration, explosionShakeMagnitude);
        }
        
        // Destruir este objeto padre, lo que destruirá también las dos mitades
        Destroy(gameObject);
    }
} 
