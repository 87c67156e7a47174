/*
 * Defines one in-run upgrade as a ScriptableObject asset: either a stat change described by
 * statToAffect, value and isMultiplier, or a qualitative effect chosen by qualitativeUpgradeType,
 * with isQualitativeUpgrade telling which group applies. Optional fields name prerequisites: one
 * PermanentUpgradeData and a list of other UpgradeData assets.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewUpgradeData", menuName = "Mango/RPG/Upgrade Data")]
public class UpgradeData : ScriptableObject
{
    [Header("Identificación")]
    public string upgradeName;
    [TextArea(3, 5)]
    public string description;
    public Sprite icon;

    [Header("Lógica de la Mejora")]
    [Tooltip("Si se marca, esta es una mejora cualitativa (activa una habilidad) en lugar de una mejora de estadísticas.")]
    public bool isQualitativeUpgrade;

    [Tooltip("La estadística a modificar (IGNORADO si 'isQualitativeUpgrade' es verdadero).")]
    public StatType statToAffect;

    [Tooltip("El valor de la mejora (IGNORADO si 'isQualitativeUpgrade' es verdadero).")]
    public float value;

    [Tooltip("La mejora cualitativa a aplicar (SÓLO si 'isQualitativeUpgrade' es verdadero).")]
    public QualitativeUpgrade qualitativeUpgradeType;

    [Tooltip("Si se marca, esta mejora solo podrá ser adquirida una vez por partida.")]
    public bool isOneTimePurchase;

    [Header("Requisitos de Desbloqueo (Opcional)")]
    [Tooltip("Si se asigna, esta mejora SÓLO aparecerá si la mejora permanente correspondiente ha sido comprada en el Hangar.")]
    public PermanentUpgradeData permanentPrerequisite;

    [Tooltip("Una lista de mejoras IN-RUN que deben haber sido adquiridas ANTES de que esta mejora pueda aparecer.")]
    public List<UpgradeData> inRunPrerequisites;

    /// <summary>
    /// Defaults to true, so a newly created asset treats value as a multiplier until this is
    /// unchecked.
    /// </summary>
    [Tooltip("Indica si el 'value' es un multiplicador (IGNORADO si 'isQualitativeUpgrade' es verdadero).")]
    public bool isMultiplier = true;
}
