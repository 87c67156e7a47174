/*
 * Periodically drops a random obstacle prefab just above the top of the screen at a random
 * horizontal position, each with a randomized descent speed. Start checks the camera and the
 * prefab list and computes the spawn line in world units from the viewport. Only then does it
 * start the SpawnLoop coroutine, which waits an initial delay and then alternates a random wait
 * with one SpawnObstacle call. The speed is passed through Obstacle.SetSpeed and becomes the cap
 * that Obstacle's FixedUpdate puts on its fall. OnDrawGizmosSelected redraws the same spawn line
 * in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObstacleSpawner : MonoBehaviour
{
    [Header("Spawn Timing")]
    [Tooltip("Tiempo mínimo en segundos entre la aparición de obstáculos.")]
    [SerializeField] private float minSpawnInterval = 1.0f;
    [Tooltip("Tiempo máximo en segundos entre la aparición de obstáculos.")]
    [SerializeField] private float maxSpawnInterval = 3.0f;
    [Tooltip("Retraso inicial antes de que comience el primer spawn.")]
    [SerializeField] private float initialSpawnDelay = 2.0f;

    [Header("Obstacle Settings")]
    [Tooltip("Lista de prefabs de obstáculos que pueden aparecer.")]
    [SerializeField] private List<GameObject> obstaclePrefabs;
    [Header("Spawn Position")]
    [Tooltip("Desplazamiento Y por encima del borde superior de la pantalla donde aparecen los obstáculos.")]
    [SerializeField] private float spawnYOffsetFromScreenTop = 1.0f;
    [Tooltip("Desplazamiento X desde los bordes laterales de la pantalla para el rango de spawn.")]
    [SerializeField] private float spawnXScreenPadding = 0.5f;

    [Header("Obstacle Speed")]
    [Tooltip("Velocidad mínima de descenso para los obstáculos.")]
    [SerializeField] private float minObstacleSpeed = 1.5f;
    [Tooltip("Velocidad máxima de descenso para los obstáculos.")]
    [SerializeField] private float maxObstacleSpeed = 4.0f;

    [Tooltip("Transform padre opcional para los obstáculos instanciados (para mantener la jerarquía limpia).")]
    [SerializeField] private Transform obstaclesParent;

    /// <summary>
    /// Spawn line in world units, computed once in Start; later camera movement does not shift it.
    /// </summary>
    private Camera mainCamera;
    private float spawnXMin_World;
    private float spawnXMax_World;
    private float spawnY_World;
    private bool canSpawn = false;

    void Start()
    {
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("ObstacleSpawner: Main Camera not found! Spawner will not work.");
            enabled = false;
            return;
        }
        if (obstaclePrefabs == null || obstaclePrefabs.Count == 0)
        {
            Debug.LogError("ObstacleSpawner: No obstacle prefabs assigned! Spawner will not work.");
            enabled = false;
            return;
        }

        // Example: if the left and right viewport edges map to x = -9 and x = 9 and the padding is
        // 0.5, obstacles spawn between -8.5 and 8.5.
        spawnXMin_World = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane)).x + spawnXScreenPadding;
        spawnXMax_World = mainCamera.ViewportToWorldPoint(new Vector3(1, 0, mainCamera.nearClipPlane)).x - spawnXScreenPadding;
        spawnY_World = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1, mainCamera.nearClipPlane)).y + spawnYOffsetFromScreenTop;

        if (obstaclesParent == null)
        {
            GameObject parentObj = new GameObject("SpawnedObstacles");
            obstaclesParent = parentObj.transform;
        }

        StartCoroutine(SpawnLoop());
    }

    private System.Collections.IEnumerator SpawnLoop()
    {
        // The first spawn happens initialSpawnDelay plus one random interval after Start, e.g. 2 +
        // (1 to 3) = 3 to 5 seconds with the defaults.
        yield return new WaitForSeconds(initialSpawnDelay);
        canSpawn = true;
        while (canSpawn)
        {
            // A fresh interval is rolled before every spawn; the float Random.Range includes both
            // ends.
            float waitTime = Random.Range(minSpawnInterval, maxSpawnInterval);
            yield return new WaitForSeconds(waitTime);
            SpawnObstacle();
        }
    }

    private void SpawnObstacle()
    {
        if (obstaclePrefabs.Count == 0) return;

        GameObject prefabToSpawn = obstaclePrefabs[Random.Range(0, obstaclePrefabs.Count)];
        // A null list entry skips only this tick; the loop keeps running and tries again after the
        // next interval.
        if (prefabToSpawn == null) 
        {
            Debug.LogWarning("ObstacleSpawner: A null prefab was selected from the list.");
            return;
        }

        float randomX = Random.Range(spawnXMin_World, spawnXMax_World);
        // Obstacles take the spawner's own z rather than the camera's, so they stay in the
        // spawner's plane.
        Vector3 spawnPosition = new Vector3(randomX, spawnY_World, transform.position.z);

        GameObject obstacleGO = Instantiate(prefabToSpawn, spawnPosition, Quaternion.identity);

        if (obstaclesParent != null)
        {
            obstacleGO.transform.SetParent(obstaclesParent);
        }

        // Asignar una velocidad aleatoria si el obstáculo tiene el script Obstacle
        Obstacle obstacleScript = obstacleGO.GetComponent<Obstacle>();
        if (obstacleScript != null)
        {
            float randomSpeed = Random.Range(minObstacleSpeed, maxObstacleSpeed);
            obstacleScript.SetSpeed(randomSpeed);
        }
        else 
        {
             // An obstacle without the Obstacle script stays in the scene, just without a
             // randomized speed.
             Debug.LogWarning($"ObstacleSpawner: Spawned obstacle {obstacleGO.name} is missing the Obstacle script.");
        }
    }
    
    // Para visualizar las zonas de spawn en el editor
    void OnDrawGizmosSelected()
    {
        // In the editor Start has not run, so the camera is fetched here and the spawn line is
        // recomputed on every draw with the same formulas as in Start.
        if (mainCamera == null) mainCamera = Camera.main;
        if (mainCamera == null) return;

        float spawnY_Gizmo = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1, mainCamera.nearClipPlane)).y + spawnYOffsetFromScreenTop;
        float spawnXMin_Gizmo = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane)).x + spawnXScreenPadding;
        float spawnXMax_Gizmo = mainCamera.ViewportToWorldPoint(new Vector3(1, 0, mainCamera.nearClipPlane)).x - spawnXScreenPadding;

        Gizmos.color = Color.red;
        Vector3 from = new Vector3(spawnXMin_Gizmo, spawnY_Gizmo, transform.position.z);
        Vector3 to = new Vector3(spawnXMax_Gizmo, spawnY_Gizmo, transform.position.z);
        Gizmos.DrawLine(from, to);
        Gizmos.DrawSphere(from, 0.2f); // Marcador visual para el inicio del rango
        Gizmos.DrawSphere(to, 0.2f);   // Marcador visual para el fin del rango
    }
}
