using UnityEngine;

/// <summary>
/// ScriptableObject que define los datos de una habilidad individual.
/// Ahora es una base de datos EDITORIAL para la UI, no de progresión.
/// </summary>
[CreateAssetMenu(fileName = "NewAbilityData", menuName = "Mango/RPG/Ability Data")]
public class AbilityData : ScriptableObject
{
    /// <summary>
    /// The asset is matched to an ability by abilityType, so two assets with the same type are
    /// ambiguous.
    /// </summary>
    [Tooltip("El tipo de habilidad que representa este asset. Debe coincidir con la habilidad a desbloquear.")]
    public AbilityType abilityType;

    [Header("Información para la UI")]
    public string abilityName;
    [TextArea(4, 6)]
    public string description;
    public Sprite icon;
}
