/*
 * Drives an enemy that flies straight toward the player's spawn-time position, coasts and turns
 * toward the player during a short pause, then dives while steering toward the player until it
 * passes below them. Update runs a three-state machine paced by one countdown, phaseTimer, which
 * each phase start resets. Turning and the pause slide are handed to rotation and movement helper
 * components that Awake finds or adds. Leaving the screen hands death to EnemyHealth or destroys
 * the object. If the component is disabled while batted, enabling it again restarts from a
 * shortened pause.
 */
using UnityEngine;

public class DiveBombMovement : MonoBehaviour
{
    [Header("Rotation Control (uses SmoothRotationController)")]
    [SerializeField]
    [Tooltip("Optional: Assign if SmoothRotationController is on a different GameObject or to ensure it's found.")]
    private SmoothRotationController explicitSmoothRotator;
    
    [Header("Movement Control (uses SmoothMovementController for Inertia)")]
    [SerializeField]
    [Tooltip("Optional: Assign if SmoothMovementController is on a different GameObject or to ensure it's found.")]
    private SmoothMovementController explicitSmoothMover;
    [SerializeField]
    [Tooltip("Smooth time for inertia slide. Uses SmoothMovementController's default if 0 or less.")]
    private float inertiaSmoothTime = 0f;

    [Header("Movement Phases")]
    [SerializeField]
    private float approachSpeed = 2f;
    [SerializeField]
    private float approachDuration = 1.5f;
    [SerializeField]
    [Tooltip("Time before approachDuration ends to stop active thrust and allow smooth deceleration into pause.")]
    private float decelerationWindowBeforePause = 0.2f;
    [SerializeField]
    private float pauseDuration = 0.5f;
    [SerializeField]
    private float diveSpeed = 10f;
    [SerializeField]
    [Tooltip("How fast the enemy turns towards the player during the dive (degrees per second) - This affects pathfinding sharpness.")]
    private float diveHomingStrength = 90f;
    [SerializeField]
    [Tooltip("Vertical distance below the player before homing stops")]
    private float homingStopBufferY = 1f;
    [SerializeField]
    [Tooltip("How far below the bottom screen edge the enemy must go before being destroyed")]
    private float destroyOffscreenBufferY = 2f;

    [Header("Telegraph Effects (Pre-Dive)")]
    [Tooltip("Efecto visual que se instancia justo antes de que el enemigo se lance.")]
    [SerializeField] private GameObject diveTelegraphVFX = null; 
    [Tooltip("Sonido que se reproduce justo antes de que el enemigo se lance.")]
    [SerializeField] private AudioClip diveTelegraphSFX = null;

    [Header("Setup")]
    [SerializeField]
    private string playerTag = "Player";

    [SerializeField]
    [Tooltip("Smooth time for rotation during pause phase. Uses SmoothRotationController's default if 0 or less.")]
    private float pausePhaseSmoothTime = 0.1f;
    [SerializeField]
    [Tooltip("Smooth time for rotation during dive phase. Uses SmoothRotationController's default if 0 or less.")]
    private float divePhaseSmoothTime = 0.05f;
    [SerializeField]
    [Tooltip("Factor to multiply current velocity by to determine slide distance during pause. Affects how far it slides by inertia.")]
    private float inertiaSlideFactor = 0.5f;

    [Tooltip("Volumen del sonido de aviso.")]
    [Range(0f, 1f)]
    [SerializeField] private float diveTelegraphSFXVolume = 0.8f;

    private enum DiveState { Approaching, Pausing, Diving }
    /// <summary>
    /// Starts as Approaching through Awake; only StartPausePhase, StartDivePhase and
    /// ResetForNewDive change it.
    /// </summary>
    private DiveState currentState;
    private Transform playerTransform;
    /// <summary>
    /// Homing heading during the dive. It only sets the rotation target; the movement itself
    /// follows transform.up.
    /// </summary>
    private Vector3 currentDiveDirection;
    /// <summary>
    /// Fixed once in Awake and never updated, so the approach aims at where the player was at
    /// spawn.
    /// </summary>
    private Vector3 approachDirection;
    /// <summary>
    /// One countdown shared by all phases. It keeps falling during Diving, where nothing reads it.
    /// </summary>
    private float phaseTimer;
    private bool isActivelyHoming = false;
    private Camera mainCamera;
    /// <summary>
    /// World-space screen edges, computed once in Awake, so later camera movement is not reflected
    /// in CheckOffscreen.
    /// </summary>
    private float screenBottomY;
    private float screenTopY;
    private float screenLeftX;
    private float screenRightX;
    /// <summary>
    /// Collider extents taken in Awake, so they match the spawn rotation.
    /// </summary>
    private float enemyHalfWidth = 0f;
    private float enemyHalfHeight = 0f;
    /// <summary>
    /// Cleared by TriggerOffScreenDeath so death runs once; ResetForNewDive sets it again.
    /// </summary>
    private bool isCheckingOffscreen = true;
    /// <summary>
    /// Set in OnDisable and consumed in OnEnable to restart a dive after a batting.
    /// </summary>
    private bool wasDisabledByBatting = false;
    private SmoothRotationController smoothRotator;
    private SmoothMovementController smoothMover;

    void Awake()
    {
        // Camera and collider checks disable the component and return before the state and
        // rotation setup below.
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError($"DiveBombMovement on {gameObject.name}: Main Camera not found! Cannot calculate offscreen bounds.");
            enabled = false;
            return;
        }
        
        if (explicitSmoothRotator != null)
        {
            smoothRotator = explicitSmoothRotator;
        }
        else
        {
            smoothRotator = GetComponent<SmoothRotationController>();
        }

        if (smoothRotator == null)
        {
            smoothRotator = gameObject.AddComponent<SmoothRotationController>();
            Debug.LogWarning($"DiveBombMovement on {gameObject.name}: SmoothRotationController not found/assigned, adding new. Configure its default smoothTime or use phase-specific overrides.", this);
        }

        if (explicitSmoothMover != null)
        {
            smoothMover = explicitSmoothMover;
        }
        else
        {
            smoothMover = GetComponent<SmoothMovementController>();
        }

        if (smoothMover == null)
        {
            smoothMover = gameObject.AddComponent<SmoothMovementController>();
            Debug.LogWarning($"DiveBombMovement on {gameObject.name}: SmoothMovementController not found/assigned, adding new. Configure its defaultSmoothTime or use phase-specific overrides.", this);
        }

        // Viewport (0.5, 0) is the bottom-centre of the screen; the other three calls take the
        // middle of each remaining edge.
        screenBottomY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, mainCamera.nearClipPlane)).y;
        screenTopY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, mainCamera.nearClipPlane)).y;
        screenLeftX = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, mainCamera.nearClipPlane)).x;
        screenRightX = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, mainCamera.nearClipPlane)).x;

        GameObject player = GameObject.FindGameObjectWithTag(playerTag);
        if (player != null) playerTransform = player.transform;
        else Debug.LogWarning($"DiveBombMovement on {gameObject.name}: Player tag '{playerTag}' not found! Dive behavior altered.");
        
        // Falls back to straight down with no player. A spawn exactly on the player normalizes to
        // zero, so the approach would not move.
        approachDirection = playerTransform != null ? (playerTransform.position - transform.position).normalized : Vector3.down;

        Collider2D enemyCollider = GetComponent<Collider2D>();
        if (enemyCollider != null)
        {
            enemyHalfWidth = enemyCollider.bounds.extents.x;
            enemyHalfHeight = enemyCollider.bounds.extents.y;
        }
        else
        {
            Debug.LogError($"DiveBombMovement on {gameObject.name} requires a Collider2D for offscreen bounds!");
            enabled = false;
            return;
        }

        // Approach lasts approachDuration minus the deceleration window; Update ends it early.
        phaseTimer = approachDuration;
        currentState = DiveState.Approaching;
        
        SetInitialRotation();
    }

    void SetInitialRotation()
    {
        // The -90° offset points the object's local up, not its right, along the direction, which
        // ApplyDiveMovement relies on. Example: heading (0, -1) gives Atan2 = -90°, so the angle
        // is -180° and up faces down.
        float targetAngleZ = Mathf.Atan2(approachDirection.y, approachDirection.x) * Mathf.Rad2Deg - 90f;
        Quaternion targetRotation = Quaternion.AngleAxis(targetAngleZ, Vector3.forward);
        if (smoothRotator != null)
        {
            smoothRotator.SetRotationImmediately(targetRotation);
        }
        else
        {
            transform.rotation = targetRotation;
        }
    }

    void Start()
    {
        // The tutorial manager is optional; without an instance, no tutorial is requested.
        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.TryShowDiveBombTutorial(this.transform);
        }
    }

    void Update()
    {
        phaseTimer -= Time.deltaTime;

        switch (currentState)
        {
            case DiveState.Approaching:
                // Example: approachDuration 1.5 and window 0.2 give 1.3 s of thrust. On the frame
                // the timer reaches 0.2, the pause starts and the timer resets, so the last 0.2 s
                // is replaced by the inertia slide.
                if (phaseTimer > decelerationWindowBeforePause) 
                {
                    MoveOnApproachPath();
                }
                if (phaseTimer <= decelerationWindowBeforePause && currentState == DiveState.Approaching)
                {
                    StartPausePhase();
                }
                break;

            case DiveState.Pausing:
                // Nothing here moves the object; any drift during the pause comes from the
                // movement helper's slide.
                if (phaseTimer <= 0)
                {
                    StartDivePhase();
                }
                break;

            case DiveState.Diving:
                // Once homing turns off it stays off for this dive, and the object keeps whatever
                // facing the rotator last reached.
                if (isActivelyHoming)
                {
                    UpdateDiveDirection();
                    // Example: player at y = 0 with buffer 1 stops homing once the enemy is below
                    // y = -1. With no player, homing never stops.
                    if (playerTransform != null && transform.position.y < playerTransform.position.y - homingStopBufferY)
                    {
                        isActivelyHoming = false;
                    }
                }
                ApplyDiveMovement();
                CheckOffscreen();
                break;
        }
    }

    void MoveOnApproachPath()
    {
        // Direct world-space translation; the movement helper is not used until the pause.
        transform.Translate(approachDirection * approachSpeed * Time.deltaTime, Space.World);
    }

    void StartPausePhase()
    {
        currentState = DiveState.Pausing;
        phaseTimer = pauseDuration;
        
        if (smoothMover != null)
        {
            // The helper is first given the position the direct Translate calls reached, then a
            // target further along the same heading.
            smoothMover.SetPositionImmediately(transform.position);

            // Values of 0 or below (under 0.001) fall back to the helper's default smooth time, as
            // the tooltip describes.
            if (inertiaSmoothTime > 0.001f)
            {
                smoothMover.SetTemporarySmoothTime(inertiaSmoothTime);
            }
            else
            {
                smoothMover.RestoreDefaultSmoothTime();
            }

            // The slide distance is speed times the factor, not velocity times time. Example:
            // speed 2 and factor 0.5 give a target 1 unit ahead.
            Vector3 inertiaTargetPosition = transform.position + approachDirection * approachSpeed * inertiaSlideFactor;
            smoothMover.MoveTo(inertiaTargetPosition);
        }

        // Not normalized; only the angle is used. Zeroing z keeps the angle in the XY plane. A
        // zero vector, meaning the enemy sits on the player, keeps the current rotation.
        Vector3 directionToPlayer = playerTransform != null ? (playerTransform.position - transform.position) : Vector3.down;
        directionToPlayer.z = 0;

        Quaternion pausePointRotation;
        if (directionToPlayer != Vector3.zero)
        {
            float finalTargetAngleZ = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg - 90f;
            pausePointRotation = Quaternion.AngleAxis(finalTargetAngleZ, Vector3.forward);
        }
        else
        {
            pausePointRotation = transform.rotation;
        }

        if (smoothRotator != null)
        {
            if (pausePhaseSmoothTime > 0.001f)
            {
                smoothRotator.SetTemporarySmoothTime(pausePhaseSmoothTime);
            }
            else
            {
                smoothRotator.RestoreDefaultSmoothTime();
            }
            smoothRotator.RotateTo(pausePointRotation);
        }
        else
        {
            transform.rotation = pausePointRotation;
        }
    }

    void StartDivePhase()
    {
        // --- TELEGRAPH: DIVE BOMB ---
        if (diveTelegraphVFX != null)
        {
            // Spawned unparented with identity rotation, so it stays where the dive began.
            Instantiate(diveTelegraphVFX, transform.position, Quaternion.identity);
        }
        if (diveTelegraphSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFXAtPoint(diveTelegraphSFX, transform.position, diveTelegraphSFXVolume);
        }
        
        currentState = DiveState.Diving;
        // Snaps the heading straight at the player. The actual path still follows the facing the
        // rotator has reached.
        currentDiveDirection = (playerTransform != null) ? (playerTransform.position - transform.position).normalized : Vector3.down;
        isActivelyHoming = true;

        if (smoothRotator != null)
        {
            if (divePhaseSmoothTime > 0.001f)
            {
                smoothRotator.SetTemporarySmoothTime(divePhaseSmoothTime);
            }
            else
            {
                smoothRotator.RestoreDefaultSmoothTime();
            }
        }
        if (smoothMover != null)
        {
            // Stops the pause slide so it does not fight the dive translation.
            smoothMover.StopMovement();
        }
    }

    void UpdateDiveDirection()
    {
        if (playerTransform != null)
        {
            Vector3 newPlayerDirection = (playerTransform.position - transform.position).normalized;
            // The turn is capped per frame. Example: 90°/s at 60 fps allows 1.5° a frame. A
            // magnitude delta of 0 keeps the vector unit length.
            currentDiveDirection = Vector3.RotateTowards(currentDiveDirection, newPlayerDirection, diveHomingStrength * Mathf.Deg2Rad * Time.deltaTime, 0f).normalized;

            if (currentDiveDirection != Vector3.zero && smoothRotator != null)
            {
                float targetAngleZ = Mathf.Atan2(currentDiveDirection.y, currentDiveDirection.x) * Mathf.Rad2Deg - 90f;
                Quaternion targetRotation = Quaternion.AngleAxis(targetAngleZ, Vector3.forward);
                smoothRotator.RotateTo(targetRotation);
            }
            else if (currentDiveDirection != Vector3.zero) 
            {
                float targetAngleZ = Mathf.Atan2(currentDiveDirection.y, currentDiveDirection.x) * Mathf.Rad2Deg - 90f;
                transform.rotation = Quaternion.AngleAxis(targetAngleZ, Vector3.forward);
            }
        }
        else if (currentDiveDirection != Vector3.zero && smoothRotator != null)
        {
            float targetAngleZ = Mathf.Atan2(currentDiveDirection.y, currentDiveDirection.x) * Mathf.Rad2Deg - 90f;
            Quaternion targetRotation = Quaternion.AngleAxis(targetAngleZ, Vector3.forward);
            smoothRotator.RestoreDefaultSmoothTime();
            smoothRotator.RotateTo(targetRotation);
        }
    }

    void ApplyDiveMovement()
    {
        // Moves along the rendered facing, so rotator smoothing lag turns heading changes into
        // curves.
        transform.Translate(transform.up * diveSpeed * Time.deltaTime, Space.World);
    }

    void CheckOffscreen()
    {
        if (mainCamera != null && isCheckingOffscreen)
        {
            // Uses the Awake extents with the object's centre. Example: screenBottomY -5, buffer 2
            // and half height 0.5 trigger once y < -7.5.
            float myTopY = transform.position.y + enemyHalfHeight;
            float myBottomY = transform.position.y - enemyHalfHeight;
            float myLeftX = transform.position.x - enemyHalfWidth;
            float myRightX = transform.position.x + enemyHalfWidth;
            bool offBottom = myTopY < (screenBottomY - destroyOffscreenBufferY);
            bool offTop = myBottomY > (screenTopY + destroyOffscreenBufferY);
            // Sides use no buffer: the object only has to be fully past the edge. This check runs
            // only while Diving, so the approach can start off-screen.
            bool offLeft = myRightX < screenLeftX;
            bool offRight = myLeftX > screenRightX;
            if (offBottom || offTop || offLeft || offRight)
            {
                TriggerOffScreenDeath();
            }
        }
    }

    void TriggerOffScreenDeath()
    {
        // Guard against a second death, since the flag is cleared before any teardown runs.
        if (!isCheckingOffscreen) return;
        isCheckingOffscreen = false;
        if (smoothRotator != null) smoothRotator.StopRotation();
        if (smoothMover != null) smoothMover.StopMovement();
        EnemyHealth enemyHealth = GetComponent<EnemyHealth>();
        // EnemyHealth handles the off-screen death; without it, the object is destroyed here.
        if (enemyHealth != null) enemyHealth.DieSilentlyOffScreen();
        else
        {
            Debug.LogWarning($"Enemy {gameObject.name} off-screen, no EnemyHealth. Destroying directly.");
            Destroy(gameObject);
        }
        // Stops Update, and triggers OnDisable in the same call.
        enabled = false;
    }

    void OnDisable()
    {
        EnemyHealth enemyHealth = GetComponent<EnemyHealth>();
        // Records the flag only for a live, batted enemy, so other disables do not restart a dive.
        if (enemyHealth != null && !enemyHealth.IsDying && enemyHealth.IsBatted)
        {
            wasDisabledByBatting = true;
        }
    }

    void OnEnable()
    {
        // Needs both the player and the camera; otherwise the flag stays set for the next enable.
        if (wasDisabledByBatting && playerTransform != null && mainCamera != null)
        {
            Debug.Log($"<color=yellow>DiveBombMovement reactivado después del bateo - Reiniciando dive hacia el jugador</color>");
            ResetForNewDive();
            wasDisabledByBatting = false;
        }
    }

    void ResetForNewDive()
    {
        currentState = DiveState.Pausing;
        // Example: pauseDuration 0.5 leaves 0.25 s before StartDivePhase, which plays the
        // telegraph again and re-enables homing. No inertia slide is started here.
        phaseTimer = pauseDuration * 0.5f;
        isActivelyHoming = false;
        // Re-arms the off-screen check that TriggerOffScreenDeath may have cleared.
        isCheckingOffscreen = true;

        if (smoothMover != null)
        {
            smoothMover.StopMovement();
        }

        if (playerTransform != null)
        {
            // Unlike the pause start, z is not zeroed and a zero vector is not guarded.
            Vector3 newDirection = (playerTransform.position - transform.position).normalized;
            if (smoothRotator != null)
            {
                float targetAngleZ = Mathf.Atan2(newDirection.y, newDirection.x) * Mathf.Rad2Deg - 90f;
                Quaternion targetRotation = Quaternion.AngleAxis(targetAngleZ, Vector3.forward);
                if (pausePhaseSmoothTime > 0.001f)
                {
                    smoothRotator.SetTemporarySmoothTime(pausePhaseSmoothTime);
                }
                else
                {
                    smoothRotator.RestoreDefaultSmoothTime();
                }
                smoothRotator.RotateTo(targetRotation);
            }
        }

        Debug.Log($"<color=green>DiveBomber {gameObject.name} reseteado para nuevo dive - Estado: {currentState}, Timer: {phaseTimer:F2}s</color>");
    }
}
