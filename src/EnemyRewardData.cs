/*
 * One enemy's base currency rewards, plus the percentage each amount may randomly vary up or down.
 */
using UnityEngine;

[System.Serializable]
public class EnemyRewardData
{
    [Header("Recompensas Base")]
    public CurrencyCollection baseRewards = new CurrencyCollection();
    
    [Header("Variación Aleatoria")]
    [Tooltip("Porcentaje de variación aleatoria (ej: 25 = ±25%)")]
    [Range(0f, 100f)]
    public float variationPercent = 25f;
}
