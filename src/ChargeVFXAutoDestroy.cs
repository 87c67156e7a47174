using UnityEngine;

public class ChargeVFXAutoDestroy : MonoBehaviour
{
    [Tooltip("Tiempo máximo de vida en segundos. Si es 0 o negativo, solo se destruye por evento de muerte del jefe o por su ParticleSystem si está configurado para autodestruirse.")]
    public float maxLifetime = 0f;

    private ParticleSystem _particleSystem;
    private bool _bossDefeatedHandled = false;

    void Awake()
    {
        // This may be null if no ParticleSystem is attached. OnEnable checks for null before
        // reading stopAction.
        _particleSystem = GetComponent<ParticleSystem>();
    }

    void OnEnable()
    {
        BossHealth.OnBossDefeated += HandleBossDefeated;
        _bossDefeatedHandled = false; // Reset for re-use if object is pooled
        if (maxLifetime > 0)
        {
            Destroy(gameObject, maxLifetime);
        }
        else if (_particleSystem == null || _particleSystem.main.stopAction != ParticleSystemStopAction.Destroy)
        {
            // No explicit lifetime and no particle system configured to self-destruct:
            // it may be a looping VFX that only stops when the boss dies.
            if (maxLifetime <= 0)
            {
                 Debug.LogWarning($"ChargeVFXAutoDestroy en {gameObject.name}: No tiene maxLifetime y el ParticleSystem adjunto no está configurado para autodestruirse (StopAction != Destroy). Podría persistir si la habilidad termina y el jefe no muere.", gameObject);
            }
        }
    }

    void OnDisable()
    {
        // Unsubscribing here keeps the static event from holding on to and calling a disabled or
        // destroyed instance.
        BossHealth.OnBossDefeated -= HandleBossDefeated;
    }

    private void HandleBossDefeated(GameObject bossObject)
    {
        // Any boss defeat destroys any active charge VFX.
        if (!_bossDefeatedHandled && gameObject != null)
        {
            // Set before Destroy because destruction waits until the end of the frame, so a second
            // defeat event in the same frame would otherwise call Destroy again.
            _bossDefeatedHandled = true;
            Destroy(gameObject);
        }
    }
}
