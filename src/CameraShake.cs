using UnityEngine;
using System.Collections;

/// <summary>
/// Lazy singleton: uses an existing instance, otherwise attaches itself to the main camera,
/// otherwise returns null after logging.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CameraShake>();
                if (_instance == null)
                {
                    GameObject cameraObject = Camera.main?.gameObject;
                    if (cameraObject != null)
                    {
                        _instance = cameraObject.AddComponent<CameraShake>();
                    }
                    else
                    {
                        Debug.LogError("No se encontró una cámara principal para adjuntar el CameraShake_AutoCreated.");
                    }
                }
            }
            return _instance;
        }
    }
    private static CameraShake _instance;

    private Transform cameraTransform;
    /// <summary>
    /// Every shake offsets from this local position, so all coroutines must return the camera here
    /// and not to its world position.
    /// </summary>
    private Vector3 originalPosition;

    // Para shake puntual (ej. recibir daño)
    private Coroutine _puntualShakeCoroutine;
    private float _currentPuntualMagnitude; // Magnitud para el shake puntual

    // Para shake continuo/sostenido
    private bool _isContinuousShaking = false;
    private float _continuousShakeMagnitude;
    private Coroutine _continuousShakeUpdateCoroutine; 

    private Coroutine _directionalPushCoroutine; // Para el empuje direccional

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            // A duplicate destroys its whole GameObject, so this component should not share an
            // object with other needed components.
            Destroy(gameObject);
            return;
        }

        cameraTransform = transform;
        if (cameraTransform == null)
        {
            Debug.LogError("CameraShake: Could not find camera transform!");
            enabled = false;
        }
    }

    // Guardar la posición original cuando el script se habilita, o al inicio.
    void OnEnable()
    {
        if (cameraTransform != null)
        {
            // Captured on enable, so moving the camera's local position while this is enabled
            // leaves shakes snapping back to the old spot.
            originalPosition = cameraTransform.localPosition;
        }
    }

    // Método para activar un shake puntual
    public void TriggerShake(float duration, float magnitude)
    {
        Debug.Log($"[CameraShake] TriggerShake llamado. Duración: {duration}, Magnitud: {magnitude}.");

        if (!gameObject.activeInHierarchy || cameraTransform == null)
        {
            return;
        }

        if (_isContinuousShaking) 
        {
            // A one-off shake cancels the sustained one outright; the caller must start the
            // sustained shake again afterwards.
            StopContinuousShakeInternal(); 
        }
        if (_puntualShakeCoroutine != null) 
        {
            StopCoroutine(_puntualShakeCoroutine);
        }
        // Resetting first stops a cut-short shake from leaving its offset baked into the next one.
        cameraTransform.localPosition = originalPosition; 
        _currentPuntualMagnitude = magnitude;
        _puntualShakeCoroutine = StartCoroutine(PuntualShakeCoroutine(duration));
    }

    private IEnumerator PuntualShakeCoroutine(float duration)
    {
        float elapsed = 0.0f;
        while (elapsed < duration)
        {
            // Strength decays linearly to zero, e.g. magnitude 0.2 at half the duration gives 0.1.
            float currentShakeMagnitude = Mathf.Lerp(_currentPuntualMagnitude, 0f, elapsed / duration);
            float x = Random.Range(-1f, 1f) * currentShakeMagnitude;
            float y = Random.Range(-1f, 1f) * currentShakeMagnitude;
            cameraTransform.localPosition = originalPosition + new Vector3(x, y, 0f);
            elapsed += Time.deltaTime;
            yield return null;
        }
        cameraTransform.localPosition = originalPosition;
        _puntualShakeCoroutine = null; 
    }

    // --- Métodos para Shake Continuo ---

    /// <summary>
    /// Inicia o reemplaza un efecto de temblor continuo con la magnitud especificada.
    /// El temblor continuará hasta que se llame a StopContinuousShake().
    /// </summary>
    /// <param name="magnitude">La magnitud del temblor.</param>
    public void StartContinuousShake(float magnitude)
    {
        // No iniciar si el juego está en pausa
        if (Time.timeScale == 0f)
        {
            return; // No iniciar si el juego está pausado
        }

        if (!gameObject.activeInHierarchy || cameraTransform == null) return;

        if (_puntualShakeCoroutine != null) 
        {
            // A running one-off shake takes priority; this request is dropped, not queued.
            return; 
        }

        // Same magnitude while already shaking is a no-op, so calling this every frame does not
        // restart the loop.
        if (_isContinuousShaking && Mathf.Approximately(_continuousShakeMagnitude, magnitude)) return; 

        StopContinuousShakeInternal(); 

        _continuousShakeMagnitude = magnitude;
        _isContinuousShaking = true;
        
        if (_continuousShakeUpdateCoroutine == null)
        {
            _continuousShakeUpdateCoroutine = StartCoroutine(ContinuousShakeUpdateLoop());
        }
    }

    /// <summary>
    /// Detiene cualquier efecto de temblor continuo.
    /// </summary>
    public void StopContinuousShake()
    {
        StopContinuousShakeInternal();
        // Position is only reset when no one-off shake owns the camera, so it is not yanked
        // mid-shake.
        if (cameraTransform != null && _puntualShakeCoroutine == null) cameraTransform.localPosition = originalPosition;
    }

    /// <summary>
    /// Leaves the camera where it is; callers decide whether to reset position.
    /// </summary>
    private void StopContinuousShakeInternal()
    {
        _isContinuousShaking = false;
        if (_continuousShakeUpdateCoroutine != null)
        {
            StopCoroutine(_continuousShakeUpdateCoroutine);
            _continuousShakeUpdateCoroutine = null;
        }
        // No mover la cámara aquí directamente.
    }

    /// <summary>
    /// Corutina para aplicar el temblor de forma continua.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ContinuousShakeUpdateLoop()
    {
        while (_isContinuousShaking)
        {
            // While a one-off shake runs the loop idles without exiting, so the sustained shake
            // resumes when it ends.
            if (_puntualShakeCoroutine == null && cameraTransform != null)
            {
                float x = Random.Range(-1f, 1f) * _continuousShakeMagnitude;
                float y = Random.Range(-1f, 1f) * _continuousShakeMagnitude;
                cameraTransform.localPosition = originalPosition + new Vector3(x, y, 0f);
            }
            // La corutina sigue adelante incluso si no actualiza el transform, 
            // permitiendo que el shake se reanude si _puntualShakeCoroutine termina y _isContinuousShaking sigue true.
            yield return null; 
        }

        _continuousShakeUpdateCoroutine = null;
    }
    
    // Asegurarse de detener las corutinas si el GameObject se desactiva o se destruye.
    void OnDisable()
    {
        if (_puntualShakeCoroutine != null)
        {
            StopCoroutine(_puntualShakeCoroutine);
            _puntualShakeCoroutine = null;
        }
        if (_directionalPushCoroutine != null)
        {
            StopCoroutine(_directionalPushCoroutine);
            _directionalPushCoroutine = null;
        }
        StopContinuousShakeInternal(); // Usar la versión interna para forzar detención y no resetear la posición todavía
        _isContinuousShaking = false; 
        // Final reset after all coroutines are stopped so the camera is not left offset while
        // disabled.
        if (cameraTransform != null) cameraTransform.localPosition = originalPosition; // Resetear al final
    }

    /// <summary>
    /// Método público para detener forzosamente TODAS las corutinas de temblor.
    /// </summary>
    public void StopAllShakes()
    {
        if (_puntualShakeCoroutine != null)
        {
            StopCoroutine(_puntualShakeCoroutine);
            _puntualShakeCoroutine = null;
        }
        if (_directionalPushCoroutine != null)
        {
            StopCoroutine(_directionalPushCoroutine);
            _directionalPushCoroutine = null;
        }
        StopContinuousShakeInternal(); // Esto pondrá _isContinuousShaking = false y detendrá la corutina de actualización continua
        _isContinuousShaking = false;   // Doble asegurar por si acaso
        
        if (cameraTransform != null)
        {
            cameraTransform.localPosition = originalPosition; // Asegurarse que la cámara vuelva a su sitio
        }
    }
    
    // --- Método para Empuje Direccional ---
    public void TriggerDirectionalPush(Vector2 direction, float intensity, float duration)
    {
        // No iniciar si el juego está en pausa
        if (Time.timeScale == 0f)
        {
            return;
        }

        // Zero or negative duration would divide by zero in the lerp, so it is rejected.
        if (!gameObject.activeInHierarchy || cameraTransform == null || duration <= 0) return;

        if (_directionalPushCoroutine != null)
        {
            StopCoroutine(_directionalPushCoroutine);
        }
        _directionalPushCoroutine = StartCoroutine(DirectionalPushCoroutine(direction, intensity, duration));
    }

    private IEnumerator DirectionalPushCoroutine(Vector2 direction, float intensity, float duration)
    {
        // Direction debería ser normalizado
        Vector3 pushVector = new Vector3(-direction.normalized.x, -direction.normalized.y, 0) * intensity;
        Vector3 targetPosition = originalPosition + pushVector;

        // Half the duration pushes out, half returns, e.g. 0.4 s gives 0.2 s each way.
        float halfDuration = duration * 0.5f;
        float elapsedTime = 0f;

        // Fase 1: Empujar la cámara
        while (elapsedTime < halfDuration)
        {
            // Solo aplicar si el shake puntual no lo está controlando activamente
            if (_puntualShakeCoroutine == null) 
            {
                cameraTransform.localPosition = Vector3.Lerp(originalPosition, targetPosition, elapsedTime / halfDuration);
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Fase 2: Devolver la cámara
        elapsedTime = 0f;
        // The return starts from wherever the camera actually is, which may be a one-off shake
        // offset rather than the push target.
        Vector3 startReturnPosition = cameraTransform.localPosition; // Usar la posición actual como inicio del retorno

        while (elapsedTime < halfDuration)
        {
            if (_puntualShakeCoroutine == null)
            {
                 cameraTransform.localPosition = Vector3.Lerp(startReturnPosition, originalPosition, elapsedTime / halfDuration);
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Asegurarse que vuelve a originalPosition al final si no fue interrumpido
        if (_puntualShakeCoroutine == null) cameraTransform.localPosition = originalPosition;
        _directionalPushCoroutine = null;
    }
} 
