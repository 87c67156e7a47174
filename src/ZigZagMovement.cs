using UnityEngine;

/// <summary>
/// Drifts downward while flipping horizontal direction on a fixed interval, and kills itself
/// through EnemyHealth once fully outside the camera view plus a buffer.
/// </summary>
[RequireComponent(typeof(Collider2D), typeof(EnemyHealth))] // Asegura que tenga un Collider2D y un EnemyHealth
public class ZigZagMovement : MonoBehaviour 
{
    [Header("Movement Settings")]
    [SerializeField] private float verticalSpeed = 3f; // Velocidad de descenso vertical
    [SerializeField] private float horizontalSpeed = 4f; // Velocidad horizontal del zigzag
    [SerializeField] private float changeDirectionInterval = 1f; // Intervalo para cambiar de dirección horizontal

    [Header("Offscreen Behavior")]
    [SerializeField] private float offscreenBuffer = 2f; // Distancia adicional fuera de pantalla antes de morir

    private float timer;
    private int horizontalDirection = 1; // 1 para derecha, -1 para izquierda
    private EnemyHealth enemyHealth;
    private Camera mainCamera; 
    private bool isCheckingOffscreen = true;
    private float screenBottomY;
    private float screenLeftX;
    private float screenRightX;
    private float enemyHalfWidth;
    private float enemyHalfHeight;

    void Start()
    {
        // Random start direction so enemies spawned together don't zigzag in lockstep.
        horizontalDirection = Random.value > 0.5f ? 1 : -1;
        timer = changeDirectionInterval;
        enemyHealth = GetComponent<EnemyHealth>();
        mainCamera = Camera.main;

        if (mainCamera == null || enemyHealth == null)
        {
            Debug.LogError("ZigZagMovement on " + gameObject.name + ": Missing Main Camera or EnemyHealth component!");
            enabled = false;
            return;
        }
        
        // Extents are read once here, so later scale changes are not reflected in the off-screen
        // test.
        Collider2D col = GetComponent<Collider2D>();
        enemyHalfWidth = col.bounds.extents.x;
        enemyHalfHeight = col.bounds.extents.y;
        
        // Screen edges are cached at start; a camera that moves or resizes afterwards leaves these
        // bounds stale.
        screenBottomY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, mainCamera.nearClipPlane)).y;
        screenLeftX = mainCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, mainCamera.nearClipPlane)).x;
        screenRightX = mainCamera.ViewportToWorldPoint(new Vector3(1, 0.5f, mainCamera.nearClipPlane)).x;
    }

    void Update()
    {
        // Stops all movement once off-screen death has fired, so the dying enemy doesn't keep
        // translating.
        if (!isCheckingOffscreen) return; 

        // Translate uses local space, so a rotated enemy zigzags along its own axes rather than
        // world axes.
        Vector3 movement = new Vector3(horizontalSpeed * horizontalDirection, -verticalSpeed, 0) * Time.deltaTime;
        transform.Translate(movement);
        
        timer -= Time.deltaTime;
        // With interval 1 and horizontalSpeed 4, each leg covers about 4 units sideways before
        // reversing.
        if (timer <= 0)
        {
            horizontalDirection *= -1;
            timer = changeDirectionInterval;
        }

        CheckIfOffScreen(); 
    }

    /// <summary>
    /// Only the bottom, left and right edges count; an enemy above the top of the screen is never
    /// culled.
    /// </summary>
    void CheckIfOffScreen()
    {
        float enemyTopY = transform.position.y + enemyHalfHeight;
        float enemyLeftX = transform.position.x - enemyHalfWidth;
        float enemyRightX = transform.position.x + enemyHalfWidth;

        // Si el borde SUPERIOR del enemigo está por debajo del borde INFERIOR de la pantalla menos el buffer
        if (enemyTopY < (screenBottomY - offscreenBuffer) || 
            enemyRightX < (screenLeftX - offscreenBuffer) ||
            enemyLeftX > (screenRightX + offscreenBuffer)) 
        {
            TriggerOffScreenDeath();
        }
    }

    void TriggerOffScreenDeath()
    {
        // Guard keeps the lethal hit from being applied twice.
        if (!isCheckingOffscreen) return; 
        isCheckingOffscreen = false; 

        // Llama a TakeDamage con daño letal para que el sistema de EnemyHealth maneje la destrucción y el drop de loot
        // Usamos los valores por defecto para los otros parámetros de TakeDamage.
        enemyHealth.TakeDamage(float.MaxValue, Vector3.zero, Vector3.zero, 0f, false, null); 
    }
}
