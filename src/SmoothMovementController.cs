using UnityEngine;

/// <summary>
/// A target moves the object with SmoothDamp each frame until it is within 0.01 units, then snaps
/// exactly onto the target.
/// </summary>
public class SmoothMovementController : MonoBehaviour
{
    [Header("Movement Smoothing")]
    [Tooltip("Tiempo aproximado para alcanzar el objetivo. Un valor más pequeño hace el movimiento más rápido y responsivo, uno más grande lo hace más suave y con más inercia.")]
    [SerializeField] private float defaultSmoothTime = 0.3f;
    
    /// <summary>
    /// A zero or negative value is turned into Mathf.Infinity inside Update.
    /// </summary>
    [Tooltip("Velocidad máxima opcional. 0 o menos para no tener límite.")]
    [SerializeField] private float maxSpeed = 0f; // 0 significa sin límite

    private Vector3 currentVelocity = Vector3.zero;
    private Vector3 targetPositionInternal;
    private bool isMovingToTarget = false;
    private float currentSmoothTime; // VARIABLE PARA EL SMOOTH TIME ACTUAL

    void Awake()
    {
        targetPositionInternal = transform.position;
        currentSmoothTime = defaultSmoothTime; // Inicializar con el valor por defecto
    }

    void Update()
    {
        if (isMovingToTarget)
        {
            // The 0.01 threshold matches MoveTo and IsMoving; keep them equal or a target can be
            // set without any movement starting.
            if (Vector3.Distance(transform.position, targetPositionInternal) > 0.01f)
            {
                float effectiveMaxSpeed = maxSpeed > 0f ? maxSpeed : Mathf.Infinity;
                
                transform.position = Vector3.SmoothDamp(
                    transform.position, 
                    targetPositionInternal, 
                    ref currentVelocity, 
                    currentSmoothTime,
                    effectiveMaxSpeed, 
                    Time.deltaTime 
                );
            }
            else
            {
                transform.position = targetPositionInternal;
                isMovingToTarget = false;
                // Resetting the velocity keeps the next MoveTo from starting with leftover
                // momentum.
                currentVelocity = Vector3.zero; // Detener explícitamente al llegar
            }
        }
    }

    public void MoveTo(Vector3 targetPosition)
    {
        targetPositionInternal = targetPosition;
        // A new target during movement keeps the current velocity, so the object turns toward it
        // smoothly.
        if (!isMovingToTarget && Vector3.Distance(transform.position, targetPositionInternal) > 0.01f)
        {
            isMovingToTarget = true;
        }
        else if (Vector3.Distance(transform.position, targetPositionInternal) <= 0.01f)
        {
            isMovingToTarget = false;
            currentVelocity = Vector3.zero;
            transform.position = targetPositionInternal;
        }
        // Si ya se está moviendo, simplemente actualiza el destino.
    }
    
    public void StopMovement()
    {
        isMovingToTarget = false;
        targetPositionInternal = transform.position; // Establecer el destino a la posición actual
        currentVelocity = Vector3.zero; 
    }
    
    /// <summary>
    /// Forzar la posición inmediatamente sin smoothing
    /// </summary>
    /// <param name="newPosition">Nueva posición</param>
    public void SetPositionImmediately(Vector3 newPosition)
    {
        transform.position = newPosition;
        targetPositionInternal = newPosition;
        isMovingToTarget = false;
        currentVelocity = Vector3.zero;
    }

    /// <summary>
    /// Verifica si el objeto está en movimiento hacia su objetivo actual
    /// </summary>
    public bool IsMoving()
    {
        return isMovingToTarget && Vector3.Distance(transform.position, targetPositionInternal) > 0.01f;
    }
    
    /// <summary>
    /// Obtiene la velocidad actual del movimiento
    /// </summary>
    public Vector3 GetCurrentVelocity()
    {
        return currentVelocity;
    }

    // --- MÉTODOS PARA TIEMPO DE SUAVIZADO DINÁMICO ---

    /// <summary>
    /// Establece un tiempo de suavizado temporal para el movimiento actual.
    /// </summary>
    /// <param name="newSmoothTime">El nuevo tiempo de suavizado temporal.</param>
    public void SetTemporarySmoothTime(float newSmoothTime)
    {
        // Zero or negative values restore the default, unlike SmoothRotationController, where they
        // mean instant rotation.
        if (newSmoothTime > 0f)
        {
            currentSmoothTime = newSmoothTime;
        }
        else
        {
            currentSmoothTime = defaultSmoothTime; // Si es <=0, revertir a default
        }
    }

    /// <summary>
    /// Restaura el tiempo de suavizado al valor por defecto del Inspector.
    /// </summary>
    public void RestoreDefaultSmoothTime()
    {
        currentSmoothTime = defaultSmoothTime;
    }
    
    /// <summary>
    /// Obtiene el tiempo de suavizado actual
    /// </summary>
    /// <returns>Tiempo de suavizado actual</returns>
    public float GetCurrentSmoothTime()
    {
        return currentSmoothTime;
    }
    
    /// <summary>
    /// Obtiene el tiempo de suavizado por defecto
    /// </summary>
    /// <returns>Tiempo de suavizado por defecto</returns>
    public float GetDefaultSmoothTime()
    {
        return defaultSmoothTime;
    }
}
