/*
 * Moves a 2D enemy downward by setting its Rigidbody2D velocity every physics step, can add a pull
 * toward the object tagged as the player, and hands the enemy to EnemyHealth.DieSilentlyOffScreen
 * once it is fully outside the camera view plus a buffer. Start caches the components, collider
 * extents and screen edges, so FixedUpdate and CheckIfOffScreen depend on it having run first. Two
 * flags gate movement: isCheckingOffscreen latches false after the first offscreen death, and
 * _isMovementActive is switched from outside through SetMovementActive.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D), typeof(EnemyHealth))]
public class EnemyMovement : MonoBehaviour
{
    [Header("Basic Movement")]
    [SerializeField] private float downwardSpeed = 2f;
    [Header("Homing (Optional)")]
    [SerializeField] private bool enableHoming = false;
    [SerializeField] private float homingStrength = 1f;
    [SerializeField] private float maxHomingSpeed = 3f;
    [SerializeField] private string playerTag = "Player";
    
    [Header("Offscreen Behavior")]
    [SerializeField] private float offscreenBuffer = 2f;
    private bool isCheckingOffscreen = true; // To ensure it only triggers once

    // Private state for IFrameEnemy
    private bool _isMovementActive = true;

    private Transform playerTransform;
    private Rigidbody2D rb;
    private EnemyHealth enemyHealth;
    private Camera mainCamera;

    // Precomputed screen bounds and enemy dimensions
    private float screenBottomY;
    private float screenLeftX;
    private float screenRightX; 
    private float enemyHalfWidth;
    private float enemyHalfHeight;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        enemyHealth = GetComponent<EnemyHealth>();
        mainCamera = Camera.main;
        if (mainCamera == null) { Debug.LogError("EnemyMovement: Main Camera not found!"); enabled = false; return; }
        if (enemyHealth == null) { Debug.LogError("EnemyMovement requires an EnemyHealth component!"); enabled = false; return; }

        // Precompute values once using the main camera
        Collider2D col = GetComponent<Collider2D>();
        // Half sizes are read from the collider bounds once here, so the offscreen test uses the
        // size the enemy had at Start.
        enemyHalfWidth = col.bounds.extents.x;
        enemyHalfHeight = col.bounds.extents.y;
        
        // Bottom, left and right edges are taken from the camera once, while the top edge is
        // recomputed inside CheckIfOffScreen on every check.
        screenBottomY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, mainCamera.nearClipPlane)).y;
        screenLeftX = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, mainCamera.nearClipPlane)).x;
        screenRightX = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, mainCamera.nearClipPlane)).x;

        if (enableHoming)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag(playerTag);
            if (playerObject != null) { playerTransform = playerObject.transform; }
            else { Debug.LogWarning($"EnemyMovement ({gameObject.name}): Homing enabled but player with tag '{playerTag}' not found."); enableHoming = false; }
        }

        // Zero gravity leaves the velocity set in FixedUpdate as the only thing moving the body.
        if (rb != null) { rb.isKinematic = false; rb.gravityScale = 0f; rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous; }
        else { Debug.LogError("EnemyMovement: Rigidbody2D missing despite RequireComponent!"); }
    }

    void FixedUpdate()
    {
        if (!isCheckingOffscreen || !_isMovementActive) // isCheckingOffscreen is a flag that is set to false after the first offscreen check
        {
            // Zeroing the velocity on every step while inactive keeps collisions from leaving the
            // enemy drifting.
            if (!_isMovementActive) rb.linearVelocity = Vector2.zero; // Keep still if inactive
            return;
        }

        // Basic downward movement
        Vector2 desiredVelocity = Vector2.down * downwardSpeed;

        // Optional homing
        if (enableHoming && playerTransform != null)
        {
            Vector2 directionToPlayer = ((Vector2)playerTransform.position - rb.position).normalized;
            Vector2 homingForce = directionToPlayer * homingStrength;
            // The direction is normalized, so the clamp only matters when homingStrength is above
            // maxHomingSpeed: with strength 5 and max 3, the pull is 3 long, and with the player
            // straight below and downwardSpeed 2 the velocity becomes (0, -5).
            homingForce = Vector2.ClampMagnitude(homingForce, maxHomingSpeed);
            desiredVelocity += homingForce;
        }

        rb.linearVelocity = desiredVelocity;

        // Offscreen check
        CheckIfOffScreen();
    }

    void CheckIfOffScreen()
    {
        // Use the precomputed screen edges and enemy dimensions plus an extra buffer
        float currentEnemyCenterY = rb.position.y;
        float currentEnemyTopY = currentEnemyCenterY + enemyHalfHeight;
        float currentEnemyBottomY = currentEnemyCenterY - enemyHalfHeight;

        // The enemy counts as gone only when its whole collider is past an edge by the buffer:
        // with screenBottomY -5, buffer 2 and half height 0.5, it triggers once the center drops
        // below -7.5.
        if (currentEnemyTopY < screenBottomY - offscreenBuffer || currentEnemyBottomY > mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, mainCamera.nearClipPlane)).y + offscreenBuffer ||
            rb.position.x + enemyHalfWidth < screenLeftX - offscreenBuffer || rb.position.x - enemyHalfWidth > screenRightX + offscreenBuffer)
        {
            TriggerOffScreenDeath();
        }
    }

    void TriggerOffScreenDeath()
    {
        // Stops a second death call if the check runs again before the script is disabled.
        if (!isCheckingOffscreen) return; // Already triggered

        isCheckingOffscreen = false; // Stop checking once triggered
        _isMovementActive = false; // Ensure movement is disabled during off-screen death

        enemyHealth.DieSilentlyOffScreen();
        
        // Disable this script to stop movement immediately.
        this.enabled = false; 
    }

    /// <summary>
    /// Reactivating does not restart movement after an offscreen death, since isCheckingOffscreen
    /// stays false and the script is disabled.
    /// </summary>
    public void SetMovementActive(bool isActive)
    {
        _isMovementActive = isActive;
        if (!isActive && rb != null)
        {
            rb.linearVelocity = Vector2.zero; // Stop physics movement
        }
    }
}
