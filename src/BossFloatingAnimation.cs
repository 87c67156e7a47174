using System.Collections;
using UnityEngine;

/// <summary>
/// Moves only the Y coordinate; X and Z are read from the transform each frame, so other movement
/// scripts can still control them.
/// </summary>
public class BossFloatingAnimation : MonoBehaviour
{
    [Header("Floating Settings")]
    [Tooltip("Velocidad del movimiento de flotación (ciclos por segundo).")]
    [SerializeField] private float floatSpeed = 1.5f;
    
    [Tooltip("Amplitud del movimiento vertical (cuánto sube y baja).")]
    [SerializeField] private float floatAmplitude = 0.3f;
    
    [Tooltip("Offset inicial para evitar que múltiples bosses floten en sincronía.")]
    [SerializeField] private float startOffset = 0f;

    [Header("Behavior Options")]
    [Tooltip("Si el floating se pausa automáticamente durante las habilidades del jefe.")]
    [SerializeField] private bool pauseDuringAbilities = true;
    
    [Tooltip("Si el floating se pausa cuando el jefe está aturdido.")]
    [SerializeField] private bool pauseDuringStun = true;
    
    [Tooltip("Si está habilitado, el floating funciona. Si está deshabilitado, se detiene.")]
    [SerializeField] private bool isFloatingEnabled = true;

    [Header("Performance")]
    [Tooltip("Si está activado, usa FixedUpdate en lugar de Update para mayor consistencia.")]
    [SerializeField] private bool useFixedUpdate = false;

    private Vector3 initialPosition;
    private float timeOffset;
    private bool isCurrentlyPaused = false;
    private bool isManuallyPaused = false;
    
    private BossController bossController;
    private BossMovement bossMovement;
    private Stunnable stunnable;

    private void Awake()
    {
        // The base is captured once here and retaken on every pause and resume, so the bob always
        // goes on from where the boss last stood still.
        initialPosition = transform.position;
        timeOffset = startOffset;
        
        bossController = GetComponent<BossController>();
        bossMovement = GetComponent<BossMovement>();
        stunnable = GetComponent<Stunnable>();
    }

    private void Update()
    {
        if (!useFixedUpdate)
        {
            UpdateFloating();
        }
    }

    private void FixedUpdate()
    {
        if (useFixedUpdate)
        {
            UpdateFloating();
        }
    }

    private void UpdateFloating()
    {
        if (!isFloatingEnabled) return;

        // Check if we should pause the floating animation
        bool shouldPause = ShouldPauseFloating();

        if (shouldPause && !isCurrentlyPaused)
        {
            // Just became paused - store current position as new base
            isCurrentlyPaused = true;
            // Pausing freezes the boss at its current height and takes that as the new centre, so
            // there is no snap back when it resumes.
            initialPosition = new Vector3(transform.position.x, transform.position.y, initialPosition.z);
        }
        else if (!shouldPause && isCurrentlyPaused)
        {
            // Just became unpaused - the sine goes on from Time.time with the start offset kept, so
            // the base moves by the bob's offset now and the boss resumes from where it stands,
            // with no vertical jump
            isCurrentlyPaused = false;
            initialPosition = new Vector3(transform.position.x, transform.position.y - FloatOffset(), initialPosition.z);
        }

        if (isCurrentlyPaused) return;

        // Calculate floating movement
        ApplyFloatingMovement();
    }

    private bool ShouldPauseFloating()
    {
        if (isManuallyPaused) return true;

        // Check if boss is executing abilities
        if (pauseDuringAbilities && bossController != null)
        {
            // This reads BossController's private state field by name. Renaming the field makes
            // GetField return null and the pause during abilities stops silently.
            var field = bossController.GetType().GetField("_currentState", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
            if (field != null)
            {
                string currentState = field.GetValue(bossController).ToString();
                if (currentState == "CastingAbility" || currentState == "PerformingTell")
                {
                    return true;
                }
            }
        }

        // Check if boss is stunned
        if (pauseDuringStun && stunnable != null && stunnable.IsCurrentlyStunned)
        {
            return true;
        }

        // Check if boss is moving to a specific position (dashing, etc.)
        if (bossMovement != null)
        {
            var moveState = bossMovement.CurrentState;
            // Dashing or performing an ability moves the boss itself, and bobbing at the same time
            // would overwrite that Y motion.
            if (moveState == BossMovement.BossMoveState.Dashing || 
                moveState == BossMovement.BossMoveState.ExecutingAbility)
            {
                return true;
            }
        }

        return false;
    }

    private void ApplyFloatingMovement()
    {
        float verticalOffset = FloatOffset();

        // Apply floating movement
        Vector3 newPosition = new Vector3(
            transform.position.x,
            initialPosition.y + verticalOffset,
            transform.position.z
        );

        transform.position = newPosition;
    }

    /// <summary>
    /// The bob's height above its centre at this moment.
    /// </summary>
    private float FloatOffset()
    {
        // Calculate sine wave for smooth up and down movement
        float time = useFixedUpdate ? Time.fixedTime : Time.time;
        // floatSpeed is in cycles per second. For example, 1.5 gives a full up and down bob every
        // 0.67 seconds, spanning plus or minus the amplitude.
        float sineValue = Mathf.Sin((time + timeOffset) * floatSpeed * 2f * Mathf.PI);
        return sineValue * floatAmplitude;
    }

    /// <summary>
    /// Enables or disables the floating animation.
    /// </summary>
    /// <param name="enabled">Whether the floating should be enabled.</param>
    public void SetFloatingEnabled(bool enabled)
    {
        isFloatingEnabled = enabled;
        
        // The ease back to the base height runs only while floating is disabled, and stops early
        // if floating is turned back on.
        if (!enabled && !isCurrentlyPaused)
        {
            // Gradually return to base position when disabling
            StartCoroutine(ReturnToBasePosition());
        }
    }

    /// <summary>
    /// Manually pauses or resumes the floating animation.
    /// </summary>
    /// <param name="paused">Whether to pause the floating.</param>
    public void SetFloatingPaused(bool paused)
    {
        // Kept until called again, so UpdateFloating does not end a manual pause on its own.
        isManuallyPaused = paused;
        if (paused && !isCurrentlyPaused)
        {
            isCurrentlyPaused = true;
            initialPosition = new Vector3(transform.position.x, transform.position.y, initialPosition.z);
        }
        else if (!paused && isCurrentlyPaused)
        {
            isCurrentlyPaused = false;
            initialPosition = new Vector3(transform.position.x, transform.position.y - FloatOffset(), initialPosition.z);
        }
    }

    /// <summary>
    /// Updates the base position to the current position (useful after manual transforms).
    /// </summary>
    public void UpdateBasePosition()
    {
        initialPosition = new Vector3(transform.position.x, transform.position.y, initialPosition.z);
    }

    /// <summary>
    /// Adjusts the floating speed dynamically.
    /// </summary>
    /// <param name="newSpeed">New floating speed.</param>
    public void SetFloatSpeed(float newSpeed)
    {
        floatSpeed = newSpeed;
    }

    /// <summary>
    /// Adjusts the floating amplitude dynamically.
    /// </summary>
    /// <param name="newAmplitude">New floating amplitude.</param>
    public void SetFloatAmplitude(float newAmplitude)
    {
        floatAmplitude = newAmplitude;
    }

    private IEnumerator ReturnToBasePosition()
    {
        Vector3 startPos = transform.position;
        Vector3 targetPos = new Vector3(startPos.x, initialPosition.y, startPos.z);
        
        float duration = 0.5f;
        float elapsed = 0f;

        while (elapsed < duration && !isFloatingEnabled)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            
            Vector3 currentPos = Vector3.Lerp(startPos, targetPos, t);
            // Only Y is interpolated, while X and Z follow the current transform, so movement
            // during the 0.5 seconds is kept.
            transform.position = new Vector3(transform.position.x, currentPos.y, transform.position.z);
            
            yield return null;
        }
    }

    /// <summary>
    /// Draws gizmos to visualize the floating range in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // initialPosition is only set in Awake, so the gizmo is drawn only while the game is
        // playing.
        if (!Application.isPlaying) return;

        Gizmos.color = Color.cyan;
        
        // Draw floating range
        Vector3 topPos = initialPosition + Vector3.up * floatAmplitude;
        Vector3 bottomPos = initialPosition - Vector3.up * floatAmplitude;
        
        Gizmos.DrawWireSphere(topPos, 0.1f);
        Gizmos.DrawWireSphere(bottomPos, 0.1f);
        Gizmos.DrawLine(topPos, bottomPos);
    }
}
