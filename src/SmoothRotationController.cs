using UnityEngine;

/// <summary>
/// Uses Slerp with t = deltaTime / smoothTime, an exponential ease that slows near the target
/// rather than a fixed-time arrival.
/// </summary>
public class SmoothRotationController : MonoBehaviour
{
    [Header("Rotation Smoothing")]
    [Tooltip("Tiempo aproximado para alcanzar la rotación objetivo. Un valor más pequeño hace la rotación más rápida.")]
    [SerializeField] private float smoothTime = 0.2f; 

    private Quaternion targetRotationInternal;
    private bool isRotatingToTarget = false;
    private float currentSmoothTime; // VARIABLE PARA EL SMOOTH TIME ACTUAL
    private Quaternion currentVelocity = Quaternion.identity;

    void Awake()
    {
        targetRotationInternal = transform.rotation;
        currentSmoothTime = smoothTime; // Inicializar con el valor por defecto
    }

    void Update()
    {
        if (isRotatingToTarget)
        {
            // Below 0.01 degrees the rotation snaps to the target and stops.
            if (Quaternion.Angle(transform.rotation, targetRotationInternal) > 0.01f) 
            {
                // Si currentSmoothTime es casi cero, se rota de inmediato (t = 1).
                float t = currentSmoothTime > 0.001f ? Time.deltaTime / currentSmoothTime : 1f;

                transform.rotation = Quaternion.Slerp(
                    transform.rotation, 
                    targetRotationInternal, 
                    t
                );
            }
            else
            {
                transform.rotation = targetRotationInternal;
                isRotatingToTarget = false;
            }
        }
    }

    public void RotateTo(Quaternion targetRotation)
    {
        targetRotationInternal = targetRotation;
        if (Quaternion.Angle(transform.rotation, targetRotationInternal) > 0.01f)
        {
            isRotatingToTarget = true;
        }
        else
        {
            isRotatingToTarget = false;
            transform.rotation = targetRotationInternal; 
        }
    }

    public void StopRotation()
    {
        isRotatingToTarget = false;
        targetRotationInternal = transform.rotation; // Establecer el destino a la rotación actual
    }

    /// <summary>
    /// Forzar la rotación inmediatamente sin smoothing
    /// </summary>
    public void SetRotationImmediately(Quaternion newRotation)
    {
        transform.rotation = newRotation;
        targetRotationInternal = newRotation;
        isRotatingToTarget = false;
    }
    
    /// <summary>
    /// Verifica si está rotando hacia el objetivo
    /// </summary>
    public bool IsRotating()
    {
        return isRotatingToTarget && Quaternion.Angle(transform.rotation, targetRotationInternal) > 0.01f;
    }

    /// <summary>
    /// Establece un tiempo de suavizado temporal para la rotación actual.
    /// </summary>
    /// <param name="newSmoothTime">El nuevo tiempo de suavizado temporal.</param>
    public void SetTemporarySmoothTime(float newSmoothTime)
    {
        // Zero or negative means instant rotation here, not the default.
        if (newSmoothTime > 0f) 
        {
            currentSmoothTime = newSmoothTime;
        }
        else 
        {
            if (newSmoothTime <= 0f) // Si se pasa 0 o negativo, rotación instantánea
            {
                currentSmoothTime = 0f; // Para Slerp, un smoothTime de 0 significa rotación instantánea (t=1)
            }
        }
    }

    /// <summary>
    /// Restaura el tiempo de suavizado al valor por defecto del Inspector.
    /// </summary>
    public void RestoreDefaultSmoothTime()
    {
        currentSmoothTime = smoothTime;
    }
    
    /// <summary>
    /// Obtiene el tiempo de suavizado actual
    /// </summary>
    public float GetCurrentSmoothTime()
    {
        return currentSmoothTime;
    }
    
    /// <summary>
    /// Obtiene el tiempo de suavizado por defecto
    /// </summary>
    public float GetDefaultSmoothTime()
    {
        return smoothTime;
    }
}
