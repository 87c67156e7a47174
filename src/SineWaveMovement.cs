using UnityEngine;

// Ensure the necessary components are attached
[RequireComponent(typeof(Collider2D), typeof(EnemyHealth))]
public class SineWaveMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private float verticalSpeed = 2f;
    [SerializeField] private float amplitude = 1.5f; // How wide the waves are
    [SerializeField] private float frequency = 1f;   // How tight the waves are

    [Header("Offscreen Behavior")]
    // The enemy's body must be this distance past the screen edge before it's considered "off-screen"
    [SerializeField] private float offscreenBuffer = 2f;

    private Vector3 startPosition;
    private EnemyHealth enemyHealth;
    private bool isCheckingOffscreen = true;
    
    // Offscreen check variables
    private Camera mainCamera;
    private float screenBottomY, screenLeftX, screenRightX;
    private float enemyHalfWidth, enemyHalfHeight; // We only need these

    void Start()
    {
        startPosition = transform.position;
        enemyHealth = GetComponent<EnemyHealth>();
        mainCamera = Camera.main;

        if (mainCamera == null || enemyHealth == null)
        {
            Debug.LogError("SineWaveMovement on " + gameObject.name + ": Missing Main Camera or EnemyHealth component!");
            this.enabled = false;
            return;
        }

        // Cache enemy dimensions
        Collider2D col = GetComponent<Collider2D>();
        enemyHalfWidth = col.bounds.extents.x;
        enemyHalfHeight = col.bounds.extents.y;
        
        // Cache screen boundaries for efficiency
        screenBottomY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, mainCamera.nearClipPlane)).y;
        screenLeftX = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, mainCamera.nearClipPlane)).x;
        screenRightX = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, mainCamera.nearClipPlane)).x;
    }

    void Update()
    {
        if (!isCheckingOffscreen) return;
        
        // 1. Calculate movement for this frame
        float displacement = verticalSpeed * Time.deltaTime;
        // The phase depends on distance fallen, not time, so the wave shape stays the same at any
        // verticalSpeed; with frequency 1 one full sway takes about 6.28 units of descent.
        float waveOffset = Mathf.Sin((startPosition.y - transform.position.y) * frequency) * amplitude;
        
        // X is recomputed from the start column each frame, so sideways drift never accumulates.
        float newX = startPosition.x + waveOffset;
        float newY = transform.position.y - displacement;

        // 2. Apply the movement to the transform.
        transform.position = new Vector3(newX, newY, transform.position.z);
        
        // 3. Check if the enemy has moved past the screen edges
        CheckIfOffScreen();
    }
    
    // This method determines when to destroy the object
    void CheckIfOffScreen()
    {
        // Calculate where the enemy's physical body's edges are
        float topOfBody = transform.position.y + enemyHalfHeight;
        float leftOfBody = transform.position.x - enemyHalfWidth;
        float rightOfBody = transform.position.x + enemyHalfWidth;

        // Primary condition: Off-screen if the ENTIRE BODY is below the screen bottom + buffer.
        // Or if it's past the sides. For this sine wave, top exit is not considered for offscreen.
        if (topOfBody < screenBottomY - offscreenBuffer || // Entirely below screen bottom (considering buffer)
            leftOfBody > screenRightX + offscreenBuffer || // Entirely past right screen edge
            rightOfBody < screenLeftX - offscreenBuffer)  // Entirely past left screen edge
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
        this.enabled = false; // Disable script
    }
}
