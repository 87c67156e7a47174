using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton que lanza las oleadas de enemigos. Cada ciclo recorre las oleadas diseñadas a mano
/// (WaveData) y luego una oleada planificada por el DifficultyDirector; al terminar cada ciclo avisa
/// con OnWaveCycleCompleted (BossArrivalController cuenta los ciclos). Lleva la lista de enemigos
/// vivos que usan el lock-on, los drones y el disparo.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
    public static EnemySpawner Instance { get; private set; }

    /// <summary>
    /// Se lanza al terminar cada ciclo de oleadas, con el total de ciclos completados.
    /// </summary>
    public static Action<int> OnWaveCycleCompleted;

    [Header("Oleadas diseñadas")]
    [Tooltip("Oleadas que se juegan en orden al principio de cada ciclo.")]
    [SerializeField] private List<WaveData> waves = new List<WaveData>();
    [Tooltip("Tiempo que se añade antes de cada acción de una oleada (se suma al delayBeforeAction de la acción).")]
    [SerializeField] private float timeBetweenActions = 0.5f;

    [Header("Oleadas del Director")]
    [Tooltip("Si es true y hay un DifficultyDirector, cada ciclo termina con una oleada planificada por él.")]
    [SerializeField] private bool useDifficultyDirector = true;
    [Tooltip("Tiempo entre enemigos de una oleada planificada.")]
    [SerializeField] private float timeBetweenPlannedSpawns = 0.4f;
    [Tooltip("Margen horizontal (en viewport) dentro del que aparecen los enemigos planificados.")]
    [Range(0f, 0.45f)]
    [SerializeField] private float plannedSpawnViewportMargin = 0.1f;

    [Header("Ritmo")]
    [Tooltip("Segundos antes de la primera oleada.")]
    [SerializeField] private float initialDelay = 2f;
    [Tooltip("Segundos de descanso cuando una oleada ha sido despejada.")]
    [SerializeField] private float timeBetweenWaves = 3f;

    private readonly List<GameObject> activeEnemies = new List<GameObject>();
    private int wavesSpawned;
    private int waveCyclesCompleted;

    /// <summary>
    /// Enemigos vivos lanzados por este spawner.
    /// </summary>
    public List<GameObject> ActiveEnemies
    {
        get
        {
            // Destroyed enemies compare equal to null, so anything removed without the event leaves here.
            activeEnemies.RemoveAll(e => e == null);
            return activeEnemies;
        }
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnEnable()
    {
        EnemyHealth.OnEnemyDestroyed += HandleEnemyDestroyed;
    }

    void OnDisable()
    {
        EnemyHealth.OnEnemyDestroyed -= HandleEnemyDestroyed;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Start()
    {
        StartCoroutine(WaveLoop());
    }

    private IEnumerator WaveLoop()
    {
        yield return new WaitForSeconds(initialDelay);
        while (true)
        {
            foreach (WaveData wave in waves)
            {
                if (wave == null) continue;
                yield return StartCoroutine(SpawnWave(wave));
                yield return StartCoroutine(WaitForClearedWave());
            }

            if (useDifficultyDirector && DifficultyDirector.Instance != null)
            {
                yield return StartCoroutine(SpawnPlannedWave(DifficultyDirector.Instance.GenerateWave()));
                yield return StartCoroutine(WaitForClearedWave());
            }

            waveCyclesCompleted++;
            Debug.Log($"<color=orange>EnemySpawner: ciclo de oleadas {waveCyclesCompleted} completado.</color>");
            OnWaveCycleCompleted?.Invoke(waveCyclesCompleted);

            if (wavesSpawned == 0)
            {
                // Nothing to spawn: wait anyway, so an empty setup doesn't loop in one frame.
                yield return new WaitForSeconds(timeBetweenWaves);
            }
        }
    }

    private IEnumerator SpawnWave(WaveData wave)
    {
        wavesSpawned++;
        Debug.Log($"<color=orange>EnemySpawner: oleada {wavesSpawned} ({wave.name}) con {wave.spawnActions.Count} acciones.</color>");
        foreach (SpawnAction action in wave.spawnActions)
        {
            yield return new WaitForSeconds(action.delayBeforeAction + timeBetweenActions);
            if (action.enemyPrefab == null) continue;
            Vector3 center = action.overrideSpawnPosition ? action.specificSpawnPosition : transform.position;
            for (int i = 0; i < action.count; i++)
            {
                Vector3 offset = new Vector3(UnityEngine.Random.Range(-action.spread, action.spread), 0f, 0f);
                SpawnEnemy(action.enemyPrefab, null, center + offset);
            }
        }
    }

    private IEnumerator SpawnPlannedWave(List<EnemyData> plannedEnemies)
    {
        wavesSpawned++;
        Debug.Log($"<color=orange>EnemySpawner: oleada {wavesSpawned} planificada con {plannedEnemies.Count} enemigos.</color>");
        Camera cam = Camera.main;
        foreach (EnemyData data in plannedEnemies)
        {
            if (data == null || data.enemyPrefab == null) continue;
            Vector3 position = transform.position;
            if (cam != null)
            {
                float viewportX = UnityEngine.Random.Range(plannedSpawnViewportMargin, 1f - plannedSpawnViewportMargin);
                position.x = cam.ViewportToWorldPoint(new Vector3(viewportX, 0f, 0f)).x;
            }
            SpawnEnemy(data.enemyPrefab, data, position);
            yield return new WaitForSeconds(timeBetweenPlannedSpawns);
        }
    }

    private IEnumerator WaitForClearedWave()
    {
        while (ActiveEnemies.Count > 0)
        {
            yield return null;
        }
        yield return new WaitForSeconds(timeBetweenWaves);
    }

    private void SpawnEnemy(GameObject prefab, EnemyData data, Vector3 position)
    {
        GameObject enemy = Instantiate(prefab, position, Quaternion.identity);
        EnemyHealth health = enemy.GetComponent<EnemyHealth>();
        if (health != null)
        {
            if (data != null)
            {
                health.Data = data;
            }
            int difficulty = DifficultyDirector.Instance != null ? DifficultyDirector.Instance.CurrentDifficultyLevel : 0;
            health.Initialize(difficulty);
        }
        activeEnemies.Add(enemy);
    }

    private void HandleEnemyDestroyed(GameObject enemy)
    {
        activeEnemies.Remove(enemy);
    }

    /// <summary>
    /// El enemigo vivo más cercano a la posición, sin contar uno que esté justo en ella (el enemigo
    /// bateado no es su propio objetivo), o null si no queda ninguno.
    /// </summary>
    public GameObject GetClosestEnemy(Vector3 position)
    {
        GameObject closest = null;
        float closestDistance = float.MaxValue;
        foreach (GameObject enemy in ActiveEnemies)
        {
            float distance = Vector3.Distance(position, enemy.transform.position);
            if (distance > 0f && distance < closestDistance)
            {
                closestDistance = distance;
                closest = enemy;
            }
        }
        return closest;
    }
}
