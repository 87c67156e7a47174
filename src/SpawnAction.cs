/*
 * Serializable data for one spawn step: which enemy prefab to spawn, how many copies, how long to
 * wait first, and an optional fixed position with a spread value.
 */
using UnityEngine;

[System.Serializable]
public class SpawnAction
{
    public GameObject enemyPrefab;
    public int count = 1;
    [Tooltip("Cuánto tiempo esperar antes de realizar esta acción. Se suma al 'timeBetweenActions' de la oleada.")]
    public float delayBeforeAction = 1f;
    [Tooltip("Si es true, usará la Posición Específica en lugar del centro de la oleada.")]
    public bool overrideSpawnPosition = false;
    public Vector3 specificSpawnPosition = Vector3.zero;
    public float spread = 0f;
}
