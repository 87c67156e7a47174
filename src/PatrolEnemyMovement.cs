using UnityEngine;

// Assumes SmoothMovementController, SmoothRotationController are in the same GameObject or accessible
[RequireComponent(typeof(Collider2D), typeof(EnemyHealth), typeof(SmoothMovementController))]
[RequireComponent(typeof(SmoothRotationController))]
public class PatrolEnemyMovement : MonoBehaviour
{
    private Camera mainCamera;
    private Transform playerTransform; // Reference to the player
    private SmoothMovementController smoothMovementController;
    private SmoothRotationController smoothRotationController;

    [Header("Initial Entry")]
    [SerializeField, Range(0.5f, 0.95f)] private float targetPatrolViewportY = 0.8f; // How high up the screen to patrol

    [Header("Patrolling Settings")]
    [SerializeField] private float verticalPatrolRange = 1.0f; // World units up/down from targetPatrolCenterWorldY
    [SerializeField] private float screenEdgePadding = 0.5f;   // World units padding from left/right screen edges
    [SerializeField] private string playerTag = "Player";      // Tag of the player GameObject
    [SerializeField] private float targetReachedThreshold = 0.1f;
    private float minXBound, maxXBound; // Calculated world X bounds for patrolling
    private float targetPatrolCenterWorldY; // The center Y for the patrol zone
    private float minPatrolY, maxPatrolY;   // Calculated world Y bounds for patrolling

    // Enemy's own dimensions (needed for boundary checks)
    private float enemyHalfWidth;
    private float enemyHalfHeight;

    private enum MovementState { EnteringScene, Patrolling }
    private MovementState currentState = MovementState.EnteringScene;

    private Vector3 currentPatrolTarget; // Current destination during patrol
    private bool hasPatrolTarget = false;

    // Aiming Logic
    [Header("Aiming Settings")]
    [SerializeField] private float aimingThresholdAngle = 10f; // Angle in degrees to be considered "aiming at player"
    public bool IsAimingAtPlayer { get; private set; } = false;

    [Header("Offscreen Behavior")]
    [SerializeField] private float offscreenBuffer = 3f; // How far past screen edges before triggering immediate death

    [Header("Movement Smoothing (Overrides)")]
    [Tooltip("Tiempo de suavizado para entrar en escena. Si es <= 0, usa el del SmoothController.")]
    [SerializeField] private float entrySmoothTime = -1f; 
    [Tooltip("Tiempo de suavizado para patrullar. Si es <= 0, usa el del SmoothController.")]
    [SerializeField] private float patrolSmoothTime = -1f;

    [Header("Rotation Smoothing (Overrides)")]
    [Tooltip("Tiempo de suavizado para la rotación. Si es <= 0, usa el del SmoothRotationController.")]
    [SerializeField] private float patrolRotationSmoothTime = -1f;
    [Tooltip("How close (in world units) to its entry point the enemy must be to start rotating towards the player.")]
    [SerializeField] private float startEarlyRotationProximity = 3f; // For early rotation start
    
    private bool isCheckingOffscreen = true; // Master switch for offscreen checks
    private EnemyHealth enemyHealth; // Cache EnemyHealth component

    // Screen boundaries in world units
    private float screenBottomY, screenTopY, screenLeftX, screenRightX;

    // Stores the enemy's initial target for entering the scene
    private Vector3 entryTargetPoint;

    /// <summary>
    /// Camera, collider size and screen bounds are cached once; a camera that moves or resizes
    /// later will not update the patrol zone or offscreen limits.
    /// </summary>
    void Awake()
    {
        mainCamera = Camera.main;
        enemyHealth = GetComponent<EnemyHealth>();
        smoothMovementController = GetComponent<SmoothMovementController>();
        smoothRotationController = GetComponent<SmoothRotationController>();

        if (mainCamera == null || enemyHealth == null || smoothMovementController == null || smoothRotationController == null)
        {
            Debug.LogError(gameObject.name + ": Componente esencial no encontrado!");
            this.enabled = false;
            return;
        }

        // Find Player
        GameObject playerObject = GameObject.FindGameObjectWithTag(playerTag);
        if (playerObject != null)
        {
            playerTransform = playerObject.transform;
        }

        Collider2D col = GetComponent<Collider2D>();
        enemyHalfWidth = col.bounds.extents.x;
        enemyHalfHeight = col.bounds.extents.y;

        // z of 0 here versus nearClipPlane below gives the same x/y only for an orthographic
        // camera.
        minXBound = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0f, 0f)).x;
        maxXBound = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0f, 0f)).x;

        // Calculate patrol Y boundaries based on viewport percentage
        targetPatrolCenterWorldY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, targetPatrolViewportY, 0f)).y;
        // With targetPatrolViewportY 0.8 on a screen spanning y -5..5, the centre is 3 and a range
        // of 1 gives a zone of 2.5..3.5 before the half-height inset.
        minPatrolY = targetPatrolCenterWorldY - verticalPatrolRange / 2f;
        maxPatrolY = targetPatrolCenterWorldY + verticalPatrolRange / 2f;
        // Patrol boundaries will be adjusted by enemy size when picking a target
        
        screenBottomY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, mainCamera.nearClipPlane)).y;
        screenTopY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, mainCamera.nearClipPlane)).y;
        screenLeftX = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, mainCamera.nearClipPlane)).x;
        screenRightX = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, mainCamera.nearClipPlane)).x;

        ApplyRotationSmoothTimeForState();
    }

    void Start()
    {
        SetMovementState(MovementState.EnteringScene); // This will also call ApplySmoothTimeForState
    }

    void Update()
    {
        // Also the kill switch: once the offscreen death has fired, nothing else runs.
        if (!isCheckingOffscreen) return;

        HandleRotationBasedOnState(); // Handle rotation continuously or based on state

        switch (currentState)
        {
            case MovementState.EnteringScene:
                // Check if the enemy has reached its entry target or is no longer moving
                if (!smoothMovementController.IsMoving()) // Rely on IsMoving()
                {
                    SetMovementState(MovementState.Patrolling);
                }
                break;

            case MovementState.Patrolling:
                // If it stopped moving and we have a target, it means it either reached or needs a new one.
                if (!smoothMovementController.IsMoving() && hasPatrolTarget)
                {
                    PickNewPatrolTarget(); // Sets hasPatrolTarget = true, then calls MoveTo().
                }
                break;
        }
        
        // Runs after movement so a death this frame uses the position just set.
        CheckIfOffScreen(); // Check this last, after movement logic for this frame
    }

    void SetMovementState(MovementState newState)
    {
        currentState = newState;
        ApplySmoothTimeForState(currentState);

        switch (currentState)
        {
            case MovementState.EnteringScene:
                // Go to the closest point within the patrol zone
                entryTargetPoint = GetClosestPatrolPoint(transform.position);
                smoothMovementController.MoveTo(entryTargetPoint);
                if (smoothRotationController != null)
                {
                    // No turning during entry until the early-rotation distance is reached in
                    // HandleRotationBasedOnState.
                    smoothRotationController.StopRotation();
                }
                break;
            case MovementState.Patrolling:
                // PickNewPatrolTarget sets hasPatrolTarget.
                if (!hasPatrolTarget) { // Ensure we always pick a target when entering Patrolling
                    PickNewPatrolTarget();
                }
                break;
        }
    }

    /// <summary>
    /// Non-positive override values mean use the controller's default smoothing time.
    /// </summary>
    void ApplySmoothTimeForState(MovementState state)
    {
        float smoothTimeToApply = -1f;
        switch (state)
        {
            case MovementState.EnteringScene:
                smoothTimeToApply = entrySmoothTime;
                break;
            case MovementState.Patrolling:
                smoothTimeToApply = patrolSmoothTime;
                break;
        }

        if (smoothMovementController != null)
        {
            if (smoothTimeToApply > 0)
            {
                smoothMovementController.SetTemporarySmoothTime(smoothTimeToApply);
            }
            else
            {
                smoothMovementController.RestoreDefaultSmoothTime(); // Ensure default is used if override not set
            }
        }
    }
    
    void ApplyRotationSmoothTimeForState() // Called in Awake
    {
         if (smoothRotationController != null)
        {
            if (patrolRotationSmoothTime > 0)
            {
                smoothRotationController.SetTemporarySmoothTime(patrolRotationSmoothTime);
            }
            else
            {
                 smoothRotationController.RestoreDefaultSmoothTime(); // Ensure default is used if override not set
            }
        }
    }

    void PickNewPatrolTarget()
    {
        // Calculate patrol boundaries based on enemy size and screen edge padding
        float actualMinX = minXBound + screenEdgePadding + enemyHalfWidth;
        float actualMaxX = maxXBound - screenEdgePadding - enemyHalfWidth;
        float actualMinY = minPatrolY + enemyHalfHeight;
        float actualMaxY = maxPatrolY - enemyHalfHeight;

        // If after padding, the patrol area is too small, constrain to center
        if (actualMaxX < actualMinX) { actualMaxX = actualMinX = (actualMinX + actualMaxX) / 2f; }
        if (actualMaxY < actualMinY) { actualMaxY = actualMinY = (actualMinY + actualMaxY) / 2f; }


        float randomX = Random.Range(actualMinX, actualMaxX);
        float randomY = Random.Range(actualMinY, actualMaxY);
        currentPatrolTarget = new Vector3(randomX, randomY, transform.position.z);
        hasPatrolTarget = true;

        if (smoothMovementController != null)
{
    // Ensure smoothMovementController.SmoothTime is Patrol's BEFORE this.
    ApplySmoothTimeForState(MovementState.Patrolling); // Sets it.
    smoothMovementController.MoveTo(currentPatrolTarget);
}
    }

    // Get the closest point within patrol boundaries
    private Vector3 GetClosestPatrolPoint(Vector3 fromPosition)
    {
        // Calculate patrol boundaries based on enemy size and screen edge padding
        float actualMinX = minXBound + screenEdgePadding + enemyHalfWidth;
        float actualMaxX = maxXBound - screenEdgePadding - enemyHalfWidth;
        float actualMinY = minPatrolY + enemyHalfHeight;
        float actualMaxY = maxPatrolY - enemyHalfHeight;

        // Clamp the position to stay within patrol boundaries
        float clampedX = Mathf.Clamp(fromPosition.x, actualMinX, actualMaxX);
        float clampedY = Mathf.Clamp(fromPosition.y, actualMinY, actualMaxY);

        return new Vector3(clampedX, clampedY, fromPosition.z);
    }

    void HandleRotationBasedOnState()
    {
        bool isCurrentlyAllowedToRotate = false;

        if (currentState == MovementState.Patrolling)
        {
            // Always allowed to rotate/aim while fully in Patrolling state
            isCurrentlyAllowedToRotate = true;
        }
        else if (currentState == MovementState.EnteringScene)
        {
            // In EnteringScene state, allow early rotation if within range of entry target
            if (Vector3.Distance(transform.position, entryTargetPoint) <= startEarlyRotationProximity)
            {
                isCurrentlyAllowedToRotate = true;
            }
        }

        if (isCurrentlyAllowedToRotate && playerTransform != null && smoothRotationController != null)
        {
            Vector2 toPlayer = playerTransform.position - transform.position;
            // Below 0.1 units the direction is too small to normalise reliably, so rotation is
            // left as is.
            if (toPlayer.sqrMagnitude > 0.01f)
            {
                float angleToPlayer = Vector2.Angle(transform.up, toPlayer.normalized); // Angle between forward and direction to player
                IsAimingAtPlayer = angleToPlayer < aimingThresholdAngle;
                
                // Subtracting 90 degrees makes local up point at the player, matching transform.up
                // in the aiming test.
                float angle = Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg - 90f;
                Quaternion desiredRotation = Quaternion.Euler(0, 0, angle);
                smoothRotationController.RotateTo(desiredRotation);
            }
            else // Player is at the same position or very close
            {
                 IsAimingAtPlayer = true; // If very close, assume it is "aiming" for gameplay purposes (e.g. melee or point-blank)
            }
        }
        else
        {
            // Any state not allowed to rotate also blocks MultiProjectileShooter from firing.
            IsAimingAtPlayer = false; // Not allowed to shoot or aim currently
            // Stop rotation if not allowed and not already handled by SetMovementState (e.g. if player disappears)
            if (smoothRotationController != null && !isCurrentlyAllowedToRotate)
            {
                smoothRotationController.StopRotation();
            }
        }
    }

    void CheckIfOffScreen()
    {
        float topEdgeOfEnemy = transform.position.y + enemyHalfHeight;
        float bottomEdgeOfEnemy = transform.position.y - enemyHalfHeight;
        float leftEdgeOfEnemy = transform.position.x - enemyHalfWidth;
        float rightEdgeOfEnemy = transform.position.x + enemyHalfWidth;

        // Condition: if the whole enemy (its edge) is beyond the screen edge + buffer
        if (bottomEdgeOfEnemy > screenTopY + offscreenBuffer ||   // Entirely above screen top
            topEdgeOfEnemy < screenBottomY - offscreenBuffer ||   // Entirely below screen bottom
            rightEdgeOfEnemy < screenLeftX - offscreenBuffer ||  // Entirely to the left of screen left
            leftEdgeOfEnemy > screenRightX + offscreenBuffer)   // Entirely to the right of screen right
        {
            TriggerOffScreenDeath();
        }
    }

    /// <summary>
    /// Guarded so DieSilentlyOffScreen runs at most once.
    /// </summary>
    void TriggerOffScreenDeath()
    {
        if (!isCheckingOffscreen) return; // Already triggered

        isCheckingOffscreen = false; // Stop further offscreen checks
        enemyHealth.DieSilentlyOffScreen();
        this.enabled = false; // Disable this script once off-screen to prevent further processing
    }

    void OnDrawGizmosSelected()
    {
        // Ensure mainCamera is assigned; it should be by Awake when selected in editor play mode, or in edit mode if component is present.
        Camera camToUse = mainCamera ?? Camera.main ?? Camera.current; // Fallback for editor
        if (camToUse == null) return;

        Collider2D col = GetComponent<Collider2D>();
        if (col == null) return;
        // In edit mode Awake has not run, so size is read straight from the collider.
        float currentHalfWidth = Application.isPlaying ? enemyHalfWidth : col.bounds.extents.x;
        float currentHalfHeight = Application.isPlaying ? enemyHalfHeight : col.bounds.extents.y;
        float zPos = Application.isPlaying ? transform.position.z : 0f;

        // Calculate boundaries using the same logic as in PickNewPatrolTarget
        float baseMinXBound = camToUse.ViewportToWorldPoint(new Vector3(0f, 0f, zPos)).x;
        float baseMaxXBound = camToUse.ViewportToWorldPoint(new Vector3(1f, 0f, zPos)).x;
        float baseTargetPatrolCenterWorldY = camToUse.ViewportToWorldPoint(new Vector3(0.5f, targetPatrolViewportY, zPos)).y;
        float baseMinPatrolY = baseTargetPatrolCenterWorldY - verticalPatrolRange / 2f;
        float baseMaxPatrolY = baseTargetPatrolCenterWorldY + verticalPatrolRange / 2f;

        float actualMinX = baseMinXBound + screenEdgePadding + currentHalfWidth;
        float actualMaxX = baseMaxXBound - screenEdgePadding - currentHalfWidth;
        float actualMinY = baseMinPatrolY + currentHalfHeight;
        float actualMaxY = baseMaxPatrolY - currentHalfHeight;

        // If after padding, the patrol area is too small, constrain to center
        if (actualMaxX < actualMinX) { actualMaxX = actualMinX = (actualMinX + actualMaxX) / 2f; }
        if (actualMaxY < actualMinY) { actualMaxY = actualMinY = (actualMinY + actualMaxY) / 2f; }

        Vector3 topLeft = new Vector3(actualMinX, actualMaxY, zPos);
        Vector3 topRight = new Vector3(actualMaxX, actualMaxY, zPos);
        Vector3 bottomLeft = new Vector3(actualMinX, actualMinY, zPos);
        Vector3 bottomRight = new Vector3(actualMaxX, actualMinY, zPos);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(topLeft, topRight);
        Gizmos.DrawLine(topRight, bottomRight);
        Gizmos.DrawLine(bottomRight, bottomLeft);
        Gizmos.DrawLine(bottomLeft, topLeft);

        if (Application.isPlaying && hasPatrolTarget && currentState == MovementState.Patrolling)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(currentPatrolTarget, 0.2f);
            Gizmos.DrawLine(transform.position, currentPatrolTarget);
        }
    }
}
