using UnityEngine;

public class MineSpawnerMovement : MonoBehaviour
{
    [Header("Movement")]
    [Tooltip("La velocidad máxima a la que se moverá el enemigo.")]
    [SerializeField] private float speed = 2f;
    [Tooltip("El tiempo que tarda el enemigo en alcanzar la velocidad máxima. Un valor más bajo es más rápido.")]
    [SerializeField] private float smoothTime = 0.5f;
    [Tooltip("Distancia desde los bordes de la pantalla que el enemigo respetará.")]
    [SerializeField] private float screenEdgePadding = 1f;
    [Tooltip("La velocidad a la que el enemigo gira para encarar su destino.")]
    [SerializeField] private float rotationSpeed = 5f;

    [Header("Spawning")]
    [SerializeField] private GameObject minePrefab;
    [Tooltip("Tiempo en segundos entre cada mina que deja caer.")]
    [SerializeField] private float spawnInterval = 3f;
    [Tooltip("Punto exacto desde donde se instanciará la mina (relativo al spawner).")]
    [SerializeField] private Transform spawnPoint;

    private float spawnTimer;
    private Camera mainCamera;
    private Vector3 targetPosition;
    private Vector3 currentVelocity = Vector3.zero;
    private float minX, maxX, minY, maxY;
    private bool hasEnteredScreen = false;

    /// <summary>
    /// Disabling here stops Update but Start still runs on the disabled component, using mainCamera
    /// without a null check.
    /// </summary>
    void Awake()
    {
        mainCamera = Camera.main;
        if (minePrefab == null)
        {
            Debug.LogError("MineSpawnerMovement: ¡No se ha asignado el prefab de la mina!", this);
            enabled = false;
        }
    }

    void Start()
    {
        // Calcular los límites del área de patrulla basándose en la pantalla
        Vector3 bottomLeft = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 topRight = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        minX = bottomLeft.x + screenEdgePadding;
        maxX = topRight.x - screenEdgePadding;
        minY = bottomLeft.y + screenEdgePadding;
        maxY = topRight.y - screenEdgePadding;

        // Iniciar un timer de spawneo aleatorio inicial
        spawnTimer = Random.Range(0.5f, spawnInterval);
        
        // Hacer que se mueva a un punto nuevo desde el principio para no quedarse quieto
        PickNewPatrolTarget();
    }

    void Update()
    {
        HandleMovement();
        HandleSpawning();
    }

    private void HandleMovement()
    {
        // Mover suavemente hacia la posición objetivo
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref currentVelocity, smoothTime, speed);

        // Si llegamos a nuestro destino, elegir uno nuevo
        if (Vector3.Distance(transform.position, targetPosition) < 0.2f)
        {
            PickNewPatrolTarget();
        }

        // --- Lógica de giro para que apunte a su destino ---
        if (targetPosition != transform.position)
        {
            Vector3 directionToFace = targetPosition - transform.position;
            // Subtracting 90 degrees makes the sprite's up axis, not its right axis, face the
            // destination.
            Quaternion targetRotation = Quaternion.AngleAxis(Mathf.Atan2(directionToFace.y, directionToFace.x) * Mathf.Rad2Deg - 90, Vector3.forward);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }
    }

    private void PickNewPatrolTarget()
    {
        // Elige un punto aleatorio dentro de los límites de la pantalla y padding definidos
        float x = Random.Range(minX, maxX);
        float y = Random.Range(minY, maxY);
        targetPosition = new Vector3(x, y, transform.position.z);
    }

    private void HandleSpawning()
    {
        // No empieza a contar para spawnear el timer hasta estar en la pantalla
        if (!hasEnteredScreen) return;

        spawnTimer -= Time.deltaTime;
        if (spawnTimer <= 0)
        {
            spawnTimer = spawnInterval;
            SpawnMine();
        }
    }

    private void SpawnMine()
    {
        if (minePrefab != null)
        {
            // Usar spawnPoint si está configurado, si no, usar posición del spawner
            Vector3 spawnPos = (spawnPoint != null) ? spawnPoint.position : transform.position;
            Instantiate(minePrefab, spawnPos, Quaternion.identity);
        }
    }

    private void OnBecameVisible()
    {
        // Set only once and never cleared, so spawning continues even after the spawner leaves the
        // view.
        hasEnteredScreen = true;
    }
}
