/*
 * Spawns bosses from an ordered prefab list, paced by wave cycles reported by the enemy spawner.
 * Each completed cycle raises a counter, but only while no boss is alive. When the counter reaches
 * its threshold, the prefab at the current index is instantiated and tracked. A defeat event for
 * that tracked instance moves the index forward and resets the counter. After the last boss, the
 * sequence either starts over from the first prefab or stops for good.
 */
using UnityEngine;
using System;

public class BossArrivalController : MonoBehaviour
{
    [Tooltip("Lista de prefabs de los jefes que aparecerán, en orden.")]
    [SerializeField] private System.Collections.Generic.List<GameObject> bossPrefabs;
    [Header("Boss Arrival Settings")]
    [Tooltip("Número de ciclos de olas normales completadas ANTES de que aparezca el primer jefe.")]
    [SerializeField] private int waveCyclesBeforeFirstBoss = 3;
    [Tooltip("Número de ciclos de olas normales completadas ENTRE la derrota de un jefe y la aparición del siguiente.")]
    [SerializeField] private int waveCyclesBetweenBosses = 5;
    [Tooltip("Posición de spawn para el jefe.")]
    [SerializeField] private Vector3 bossSpawnPosition = new Vector3(0f, 7f, 0f);
    [Tooltip("Si es true, después de que todos los jefes de la lista hayan sido derrotados, el ciclo de jefes se repetirá.")]
    [SerializeField] private bool loopBossSequence = false;

    /// <summary>
    /// Counts wave cycles finished while no boss was alive. It resets when a boss spawns and again
    /// when it is defeated.
    /// </summary>
    private int _waveCyclesSinceLastBoss = 0;
    private int _currentBossPrefabIndex = 0;
    /// <summary>
    /// Non-null while a spawned boss is alive. It both pauses cycle counting and identifies which
    /// defeat event to act on.
    /// </summary>
    private GameObject _activeBossInstance = null;
    private bool _isBossSequenceActive = true;

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable ties event handling to the
        // component's enabled state. Disabling it in Start therefore also removes these handlers.
        EnemySpawner.OnWaveCycleCompleted += HandleWaveCycleCompleted;
        BossHealth.OnBossDefeated += HandleBossDefeated;
    }

    private void OnDisable()
    {
        EnemySpawner.OnWaveCycleCompleted -= HandleWaveCycleCompleted;
        BossHealth.OnBossDefeated -= HandleBossDefeated;
    }

    private void Start()
    {
        if (bossPrefabs == null || bossPrefabs.Count == 0)
        {
            Debug.LogWarning("BossArrivalController: No boss prefabs assigned. No bosses will spawn.");
            _isBossSequenceActive = false;
            this.enabled = false; // Disable this controller if no bosses to spawn
        }
         _waveCyclesSinceLastBoss = 0; // Ensure fresh start
         _currentBossPrefabIndex = 0;
    }

    private void HandleWaveCycleCompleted(int totalWaveCyclesCompleted)
    {
        if (!_isBossSequenceActive || _activeBossInstance != null)
        {
            // If sequence is over or a boss is already active, do nothing with wave cycles for now
            return;
        }

        _waveCyclesSinceLastBoss++;
        Debug.Log($"[BossArrivalController] Wave cycle {totalWaveCyclesCompleted} completed. Cycles since last boss: {_waveCyclesSinceLastBoss}");

        bool shouldSpawnBoss = false;
        // Index 0 uses the first-boss threshold. After a looped run, the index equals the list
        // count and not 0 until SpawnNextBoss wraps it. For example, with two prefabs and looping,
        // the wait before the first prefab returns uses waveCyclesBetweenBosses.
        if (_currentBossPrefabIndex == 0) // First boss of the sequence (or first after a loop if looping)
        {
            if (_waveCyclesSinceLastBoss >= waveCyclesBeforeFirstBoss)
            {
                shouldSpawnBoss = true;
            }
        }
        else // Subsequent bosses
        {
            if (_waveCyclesSinceLastBoss >= waveCyclesBetweenBosses)
            {
                shouldSpawnBoss = true;
            }
        }

        // For example, with waveCyclesBeforeFirstBoss 3, cycles 1 and 2 only count, and cycle 3
        // spawns the first boss.
        if (shouldSpawnBoss)
        {
            SpawnNextBoss();
        }
    }

    private void SpawnNextBoss()
    {
        // This catches an index that has run past the list, for example after skipping null
        // prefabs, and either wraps it to 0 or ends the sequence.
        if (_currentBossPrefabIndex >= bossPrefabs.Count)
        {
            if (loopBossSequence)
            {
                Debug.Log("[BossArrivalController] All bosses in sequence defeated. Looping boss sequence.");
                _currentBossPrefabIndex = 0;
            }
            else
            {
                Debug.Log("[BossArrivalController] All bosses in sequence defeated. No more bosses to spawn.");
                _isBossSequenceActive = false; 
                return;
            }
        }

        GameObject bossPrefabToSpawn = bossPrefabs[_currentBossPrefabIndex];
        if (bossPrefabToSpawn != null)
        {
            Debug.Log($"[BossArrivalController] Spawning Boss: {bossPrefabToSpawn.name} at {bossSpawnPosition}");
            _activeBossInstance = Instantiate(bossPrefabToSpawn, bossSpawnPosition, Quaternion.identity);
            _waveCyclesSinceLastBoss = 0; // Reset for next boss
        }
        else
        {
            Debug.LogError($"[BossArrivalController] Boss prefab at index {_currentBossPrefabIndex} is null!");
            // Skipping a null entry leaves the counter as it is, so the next wave cycle passes the
            // threshold again and tries the following prefab.
            _currentBossPrefabIndex++; // Try next one or fail if this was the only one
        }
    }

    private void HandleBossDefeated(GameObject defeatedBossObject)
    {
        // Defeat events from any other boss object are ignored, so only the instance this
        // controller spawned moves the sequence forward.
        if (defeatedBossObject == _activeBossInstance) // Double check it's the one we're tracking
        {
            Debug.Log($"[BossArrivalController] Active boss {_activeBossInstance.name} was defeated.");
            _activeBossInstance = null;
            _currentBossPrefabIndex++; // Move to the next boss in the list for the next spawn
            _waveCyclesSinceLastBoss = 0; // Reset counter for waiting before the *next* boss

            // With looping on, the sequence stays active and the index past the end is wrapped
            // later in SpawnNextBoss.
            if (!loopBossSequence && _currentBossPrefabIndex >= bossPrefabs.Count)
            {
                 Debug.Log("[BossArrivalController] Final boss defeated. Boss sequence complete.");
                _isBossSequenceActive = false;
            }
        }
    }
}
