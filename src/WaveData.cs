/*
 * Asset holding one wave as an ordered list of spawn actions, created from the editor menu.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewWaveData", menuName = "Enemy Spawner/Wave Data", order = 1)]
public class WaveData : ScriptableObject
{
    [Header("Wave Configuration")]
    public List<SpawnAction> spawnActions = new List<SpawnAction>();
}
