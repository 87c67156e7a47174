/*
 * Serializable data for one level of an upgrade: a multi-currency cost, an effect type and value,
 * the stat and multiplier-or-add choice used for stat boosts, the ability used for unlocks, and a
 * description. All fields are serialized whatever effect type is chosen. The only behavior is
 * formatting the cost as text.
 */
using UnityEngine;

/// <summary>
/// Define los datos de un nivel concreto de una mejora: su coste y su efecto.
/// </summary>
[System.Serializable]
public class UpgradeLevel
{
    [Header("Información del Nivel")]
    [Tooltip("Nivel de la mejora (1, 2, 3, etc.)")]
    public int level = 1;
    
    [Header("Costo del Nivel")]
    [Tooltip("Costo en múltiples monedas para este nivel")]
    public CurrencyCollection cost = new CurrencyCollection();
    
    [Header("Efecto del Nivel")]
    [Tooltip("Tipo de efecto para este nivel específico (solo para upgrades híbridos)")]
    public PermanentUpgradeType levelUpgradeType;
    [Tooltip("Valor del efecto para este nivel específico")]
    public float effectValue;
    
    [Header("Configuración para 'StatBoost'")]
    [Tooltip("La estadística que este nivel afecta (si es StatBoost)")]
    public StatType statToAffect;
    [Tooltip("Indica si el valor es multiplicador (true) o suma (false) (si es StatBoost)")]
    public bool isMultiplier = true;
    
    [Header("Configuración para 'AbilityUnlock'")]
    [Tooltip("La habilidad que este nivel desbloquea (si es AbilityUnlock)")]
    public AbilityType abilityToUnlock;
    
    [Header("Descripción del Nivel")]
    [Tooltip("Descripción específica de lo que hace este nivel")]
    [TextArea(2, 3)]
    public string levelDescription;
    
    /// <summary>
    /// Returns CurrencyCollection's own ToString output unchanged.
    /// </summary>
    public string GetCostString()
    {
        return cost.ToString();
    }
}
