/*
 * Moves an enemy straight down while it sways sideways on a sine wave that starts in the opposite
 * direction, shifted by π. The enemy is killed through its EnemyHealth once it passes the bottom,
 * left or right screen edge plus a buffer. The screen edges and the collider size are measured
 * once in Start.
 */
using UnityEngine;

/// <summary>
/// Start needs the Collider2D for its half-size, and the off-screen kill needs EnemyHealth.
/// </summary>
[RequireComponent(typeof(Collider2D), typeof(EnemyHealth))]
public class MirroredSineWaveMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private float verticalSpeed = 2f;
    [SerializeField] private float amplitude = 1.5f;
    [SerializeField] private float frequency = 1f;

    [Header("Offscreen Behavior")]
    [SerializeField] private float offscreenBuffer = 2f;

    private Vector3 startPosition;
    private EnemyHealth enemyHealth;
    /// <summary>
    /// Guards both movement and the kill, so the enemy stops moving and is hit only once after it
    /// leaves the screen.
    /// </summary>
    private bool isCheckingOffscreen = true;
    
    private Camera mainCamera;
    private float screenBottomY, screenLeftX, screenRightX;
    private float enemyHalfWidth, enemyHalfHeight;

    void Start()
    {
        startPosition = transform.position;
        enemyHealth = GetComponent<EnemyHealth>();
        mainCamera = Camera.main;
        
        // Disabling the component stops Update, so the enemy stays still.
        if (mainCamera == null || enemyHealth == null)
        {
            Debug.LogError($"MirroredSineWaveMovement on {gameObject.name}: Missing Main Camera or EnemyHealth component!");
            enabled = false;
            return;
        }
        
        Collider2D col = GetComponent<Collider2D>();
        // Read once, so later changes in size or scale are not reflected in the edge checks.
        enemyHalfWidth = col.bounds.extents.x;
        enemyHalfHeight = col.bounds.extents.y;
        
        // Computed once, so a camera that moves later leaves these edges stale.
        screenBottomY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, mainCamera.nearClipPlane)).y;
        screenLeftX = mainCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, mainCamera.nearClipPlane)).x;
        screenRightX = mainCamera.ViewportToWorldPoint(new Vector3(1, 0.5f, mainCamera.nearClipPlane)).x;
    }

    void Update()
    {
        if (!isCheckingOffscreen) return;
        
        float verticalMovement = verticalSpeed * Time.deltaTime;
        // Distance fallen so far, positive as the enemy descends; it is read before this frame's
        // step.
        float yDifference = startPosition.y - transform.position.y;
        // Adding π flips the sign: with amplitude 1.5 and frequency 1, after falling π/2 units
        // sin(3π/2) = -1, so x = start.x - 1.5.
        float horizontalOffset = Mathf.Sin(yDifference * frequency + Mathf.PI) * amplitude;
        float newX = startPosition.x + horizontalOffset;
        float newY = transform.position.y - verticalMovement;
        
        transform.position = new Vector3(newX, newY, transform.position.z);
        
        CheckIfOffScreen();
    }
    
    private void CheckIfOffScreen()
    {
        float enemyTopY = transform.position.y + enemyHalfHeight;
        float enemyLeftX = transform.position.x - enemyHalfWidth;
        float enemyRightX = transform.position.x + enemyHalfWidth;
        
        // The top edge is not checked, so an enemy above the screen keeps falling until it comes
        // into view.
        if (enemyTopY < screenBottomY - offscreenBuffer || 
            enemyRightX < screenLeftX - offscreenBuffer || 
            enemyLeftX > screenRightX + offscreenBuffer)
        {
            TriggerOffScreenDeath();
        }
    }
    
    private void TriggerOffScreenDeath()
    {
        if (!isCheckingOffscreen) return;
        
        isCheckingOffscreen = false;
        // float.MaxValue acts as a kill amount large enough to overcome any health total.
        enemyHealth.TakeDamage(float.MaxValue);
    }
}
