using UnityEngine;

/// <summary>
/// Mapeo entre EnemyTag y EnemyRewardData
/// </summary>
[System.Serializable]
public class EnemyRewardMapping
{
    [Header("Configuración")]
    public string enemyTag;
    public EnemyRewardData rewardData;
}
