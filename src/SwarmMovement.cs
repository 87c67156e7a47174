using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class SwarmMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private float speed = 3f;
    [Tooltip("La velocidad a la que el enemigo puede girar para encarar al jugador. Un valor más alto significa giros más cerrados y una persecución más directa.")]
    [SerializeField] private float turnSpeed = 200f;

    [Header("Anti-Stacking Settings")]
    [Tooltip("Radio dentro del cual este enemigo se separará de otros swarm enemigos")]
    [SerializeField] private float separationRadius = 1f;
    [Tooltip("Fuerza de la repulsión entre enemigos swarm")]
    [SerializeField] private float separationForce = 2f;
    [Tooltip("Radio alrededor del jugador donde este enemigo elegirá su punto objetivo")]
    [SerializeField] private float offsetRadius = 2f;
    [Tooltip("Variación aleatoria en la velocidad (±)")]
    [SerializeField] private float speedVariation = 0.5f;

    private Transform  playerTransform;
    private Rigidbody2D rb;
    private Vector2    targetOffset;
    private float      offsetChangeInterval = 2f;
    private float      actualSpeed;
    private float      offsetChangeTimer;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Movement is driven only by velocity and rotation set in FixedUpdate.
        rb.gravityScale = 0; // Desactivar gravedad
        
        // Apply some speed variation to avoid all enemies moving at exactly the same speed
        actualSpeed = speed + Random.Range(-speedVariation, speedVariation);
        
        // Initialize the target offset
        GenerateNewTargetOffset();
        
        // Slightly randomize the offset change interval for each enemy
        offsetChangeInterval = Random.Range(1.5f, 3f);
    }

    void Start()
    {
        // Buscar el jugador usando FindObjectOfType en lugar de depender del Singleton
        PlayerMovement playerMovement = FindObjectOfType<PlayerMovement>();
        if (playerMovement != null)
        {
            playerTransform = playerMovement.transform;
        }
        else
        {
            Debug.LogWarning("SwarmMovement no pudo encontrar al jugador. El enemigo no se moverá.");
            this.enabled = false; // Desactivar el script si no se encuentra al jugador
        }
    }

    // Usar FixedUpdate para la física de Rigidbody2D
    void FixedUpdate()
    {
        if (playerTransform == null)
        {
            rb.linearVelocity = Vector2.zero;
            return;
        }

        // Update the timer and potentially change the target offset
        offsetChangeTimer += Time.fixedDeltaTime;
        if (offsetChangeTimer >= offsetChangeInterval)
        {
            GenerateNewTargetOffset();
            offsetChangeTimer = 0f;
        }

        // Calculate direction to player + offset
        Vector2 targetPosition = (Vector2)playerTransform.position + targetOffset;
        // Each enemy aims at its own point around the player, spreading the swarm instead of
        // converging on one spot.
        Vector2 directionToTarget = (targetPosition - rb.position);
        
        // Calculate separation from other swarm enemies
        Vector2 separationVector = CalculateSeparation();
        
        // Combine the movement vectors
        Vector2 finalDirection = (directionToTarget.normalized + separationVector).normalized;
        
        // Calcular el ángulo objetivo
        float targetAngle = Mathf.Atan2(finalDirection.y, finalDirection.x) * Mathf.Rad2Deg - 90f;
        // Turning is capped at turnSpeed degrees per second, so the enemy arcs rather than
        // snapping toward the target.
        float newAngle = Mathf.MoveTowardsAngle(rb.rotation, targetAngle, turnSpeed * Time.fixedDeltaTime);

        // Aplicar la nueva rotación
        rb.MoveRotation(newAngle);

        // Mover enemigo hacia adelante (en la dirección de su 'arriba')
        rb.linearVelocity = (Vector2)transform.up * actualSpeed;
    }

    private void GenerateNewTargetOffset()
    {
        // Genera un offset aleatorio (evito arrays)
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        // The 0.5 minimum keeps the target off the player's exact position; offsetRadius below 0.5
        // makes Random.Range return values between the two.
        float distance = Random.Range(0.5f, offsetRadius);
        targetOffset = new Vector2(Mathf.Cos(angle) * distance, Mathf.Sin(angle) * distance);
    }
    
    private Vector2 CalculateSeparation()
    {
        Vector2 separationVector = Vector2.zero;
        int nearbyCount = 0;
        
        // Find all swarm enemies within separation radius
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, separationRadius);
        
        foreach (Collider2D collider in colliders)
        {
            // Skip ourselves
            if (collider.gameObject == gameObject) continue;
            
            // Check if it's another swarm enemy
            SwarmMovement otherSwarm = collider.GetComponent<SwarmMovement>();
            if (otherSwarm == null) continue;
            
            // Calculate separation
            Vector2 awayFromEnemy = (Vector2)transform.position - (Vector2)otherSwarm.transform.position;
            float distance = awayFromEnemy.magnitude;
            
            // Zero distance is skipped so exactly overlapping enemies do not divide by zero.
            if (distance > 0 && distance < separationRadius)
            {
                awayFromEnemy.Normalize();
                // Push grows as 1/distance: at force 2 a neighbour 0.5 away pushes with 4, one 1
                // away with 2.
                separationVector += awayFromEnemy * (separationForce / distance);
                nearbyCount++;
            }
        }
        
        // Average the separation force if multiple neighbors
        if (nearbyCount > 0)
        {
            // Averaging keeps a crowd from producing a push many times stronger than a single
            // neighbour.
            separationVector /= nearbyCount;
        }
        
        return separationVector;
    }

    // Dibuja radios en el Editor para visualizar el rango
    void OnDrawGizmosSelected()
    {
        // Draw separation radius
        Gizmos.color = Color.red;
        DrawWireCircle2D(transform.position, separationRadius);
        
        // Draw offset radius around player (if found)
        if (playerTransform != null)
        {
            Gizmos.color = Color.blue;
            DrawWireCircle2D(playerTransform.position, offsetRadius);
            
            // Draw line to current target
            Gizmos.color = Color.green;
            Vector2 targetPos = (Vector2)playerTransform.position + targetOffset;
            Gizmos.DrawLine(transform.position, targetPos);
            Gizmos.DrawWireSphere(targetPos, 0.2f);
        }
    }
    
    private void DrawWireCircle2D(Vector3 center, float radius)
    {
        int segments = 32;
        float angleStep = 360f / segments;
        Vector3 prevPoint = center + new Vector3(radius, 0, 0);
        
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            Vector3 newPoint = center + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0);
            Gizmos.DrawLine(prevPoint, newPoint);
            prevPoint = newPoint;
        }
    }
}
