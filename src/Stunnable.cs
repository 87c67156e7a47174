using UnityEngine;
using UnityEngine.Events; // For UnityEvents
using System.Collections;

public class Stunnable : MonoBehaviour, IStunnableActions
{
    [Header("Stun Settings")]
    [Tooltip("Duración por defecto del stun si no se especifica otra.")]
    [SerializeField] private float defaultStunDuration = 1.0f;

    [Tooltip("¿Puede este objeto ser stuneado actualmente?")]
    [SerializeField] private bool canBeStunned = true;

    [Header("Events")]
    public UnityEvent OnStunStarted;
    public UnityEvent OnStunFinished;

    private Coroutine _stunCoroutine;
    private bool _isStunned = false;
    private float _currentStunDuration;

    // References to movement scripts
    private EnemyMovement _enemyMovement;
    private BossMovement _bossMovement;
    private SmoothMovementController _smoothMovement;
    private SmoothRotationController _smoothRotation;

    // State of the SmoothControllers before the stun
    private bool _wasSmoothMovementEnabled = false;
    private bool _wasSmoothRotationEnabled = false;

    public bool IsCurrentlyStunned { get { return _isStunned; } }

    void Awake()
    {
        // Get references in Awake
        _enemyMovement = GetComponent<EnemyMovement>();
        _bossMovement = GetComponent<BossMovement>();
        
        // If it's a boss, get SmoothControllers
        if (_bossMovement != null)
        {
            _smoothMovement = GetComponent<SmoothMovementController>();
            _smoothRotation = GetComponent<SmoothRotationController>();
        }
    }
    
    /// <summary>
    /// Aplica un efecto de stun a este objeto.
    /// </summary>
    /// <param name="duration">Duración del stun en segundos. Si es <= 0, se usará defaultStunDuration.</param>
    public void TriggerStun(float duration)
    {
        // A stun does not stack or refresh: a second one during an active stun is dropped, not
        // extended.
        if (!canBeStunned || _isStunned) 
        {
            if(_isStunned) 
            {
                Debug.Log($"{gameObject.name} ya está stuneado. No se puede re-stunear inmediatamente.");
            }
            return; 
        }

        // A zero or negative duration falls back to the default.
        float actualStunDuration = (duration > 0f) ? duration : defaultStunDuration;

        if (_stunCoroutine != null)
        {
            StopCoroutine(_stunCoroutine);
        }
        _stunCoroutine = StartCoroutine(StunSequence(actualStunDuration));
    }

    private IEnumerator StunSequence(float duration)
    {
        // The flag is set before the start callbacks so that listeners already see
        // IsCurrentlyStunned as true.
        _isStunned = true;
        _currentStunDuration = duration;
        OnStunStart();
        
        yield return new WaitForSeconds(duration);
        
        OnStunEnd();
        _isStunned = false;
        _stunCoroutine = null; 
    }

    // Implementación de IStunnableActions y métodos de evento
    public void OnStunStart()
    {
        // The logged value is always the default duration, not the actual one.
        Debug.Log($"{gameObject.name} - Stun Started for {(_stunCoroutine != null ? defaultStunDuration : 0f)}s (Duración real depende de la corutina).");
        OnStunStarted?.Invoke();
        
        // Disable regular movement
        if (_enemyMovement != null)
        {
            _enemyMovement.SetMovementActive(false);
        }
        
        // If it's a boss, use their special shake effect
        if (_bossMovement != null)
        {
            // The boss shake runs for the actual stun duration; OnStunEnd stops it in any case.
            _bossMovement.StartStunShake(_currentStunDuration);
            
            // Disable SmoothMovementController and SmoothRotationController if they exist
            if (_smoothMovement != null)
            {
                // The previous enabled state is saved, but OnStunEnd turns the controllers back on
                // no matter what it was.
                _wasSmoothMovementEnabled = _smoothMovement.enabled;
                _smoothMovement.enabled = false;
                Debug.Log($"{gameObject.name} (Stunnable): SmoothMovementController disabled.");
            }
            
            if (_smoothRotation != null)
            {
                _wasSmoothRotationEnabled = _smoothRotation.enabled;
                _smoothRotation.enabled = false;
                Debug.Log($"{gameObject.name} (Stunnable): SmoothRotationController disabled.");
            }
        }
    }

    public void OnStunEnd()
    {
        Debug.Log($"{gameObject.name} - Stun Ended.");
        OnStunFinished?.Invoke();
        
        // Re-enable regular movement
        if (_enemyMovement != null)
        {
            _enemyMovement.SetMovementActive(true);
        }
        
        // Lógica para Boss Shake y Controladores Suavizados
        if (_bossMovement != null)
        {
            _bossMovement.StopShake();
            
            if (_smoothMovement != null) // Solo actuar si el componente existe en el Boss
            {
                // Forzar reactivación
                _smoothMovement.enabled = true;
                Debug.Log($"{gameObject.name} (Stunnable): SmoothMovementController forced ON after stun.");
            }
            
            if (_smoothRotation != null) // Solo actuar si el componente existe
            {
                _smoothRotation.enabled = true;
                Debug.Log($"{gameObject.name} (Stunnable): SmoothRotationController forced ON after stun.");
            }
        }
    }

    public void SetCanBeStunned(bool canStun)
    {
        // Turning stunning off does not end a stun that is already running.
        this.canBeStunned = canStun;
    }
}
