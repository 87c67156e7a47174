using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ScriptableObject que define un nodo del árbol de habilidades
/// Cada nodo puede desbloquear habilidades, mejorar stats o tener efectos especiales
/// </summary>
[CreateAssetMenu(fileName = "NewSkillNode", menuName = "Mango/Skill Tree/Skill Node")]
public class SkillNodeData : ScriptableObject
{
    [Header("Identificación")]
    [Tooltip("ID único para este nodo (ej: 'mobility_speed_01')")]
    public string nodeID;
    
    [Tooltip("Nombre que se muestra en la UI")]
    public string nodeName;
    
    [TextArea(2, 4)]
    [Tooltip("Descripción del efecto del nodo")]
    public string description;
    
    [Tooltip("Icono que se muestra en el skill tree")]
    public Sprite nodeIcon;

    [Header("Posición en el Skill Tree")]
    [Tooltip("A qué branch pertenece este nodo")]
    public SkillBranch branch;
    
    [Tooltip("En qué tier/fila está ubicado")]
    public NodeTier tier;
    
    /// <summary>
    /// Sort key inside a tier when the manager orders each branch's nodes.
    /// </summary>
    [Tooltip("Posición horizontal dentro del tier (0, 1, 2...)")]
    public int horizontalPosition;

    [Header("Costos y Prerequisitos")]
    [Tooltip("Cuántos skill points cuesta comprar este nodo")]
    public int skillPointCost = 1;
    
    [Tooltip("Nodos que deben estar comprados antes de poder comprar este")]
    public List<SkillNodeData> prerequisites = new List<SkillNodeData>();
    
    [Tooltip("Nivel mínimo del jugador requerido para comprar este nodo")]
    public int minimumPlayerLevel = 1;

    [Header("Efecto del Nodo")]
    [Tooltip("Si es true, este nodo activa una habilidad. Si es false, modifica una estadística.")]
    public bool isAbilityUnlock = false;
    
    [Header("Para Mejoras de Estadísticas")]
    [Tooltip("La estadística que se modifica (solo si NO es ability unlock)")]
    public StatType statToModify;
    
    [Tooltip("El valor de la mejora")]
    public float modificationValue;
    
    [Tooltip("Si es true, el valor es un multiplicador (ej: 1.2 = +20%). Si es false, es aditivo.")]
    public bool isMultiplier = false;

    [Header("Para Desbloqueo de Habilidades")]
    [Tooltip("El tipo de habilidad que se desbloquea (solo si ES ability unlock)")]
    public AbilityType abilityToUnlock;

    [Header("Para Mejoras Cualitativas")]
    [Tooltip("Mejora especial que se activa (ej: bouncing bullets)")]
    public QualitativeUpgrade qualitativeEffect;

    [Header("Visual")]
    [Tooltip("Color del nodo en el skill tree")]
    public Color nodeColor = Color.white;
    
    [Tooltip("Si es true, este nodo tiene un tamaño más grande en la UI")]
    public bool isKeystone = false;

    /// <summary>
    /// Verifica si este nodo puede ser comprado con las condiciones actuales
    /// </summary>
    /// <param name="playerLevel">Nivel actual del jugador</param>
    /// <param name="purchasedNodes">Lista de IDs de nodos ya comprados</param>
    /// <param name="availableSkillPoints">Skill points disponibles</param>
    /// <returns>True si el nodo puede ser comprado</returns>
    public bool CanBePurchased(int playerLevel, List<string> purchasedNodes, int availableSkillPoints)
    {
        // Verificar nivel mínimo
        if (playerLevel < minimumPlayerLevel)
            return false;

        // Verificar skill points suficientes
        if (availableSkillPoints < skillPointCost)
            return false;

        // Verificar que no esté ya comprado
        if (purchasedNodes.Contains(nodeID))
            return false;

        // Verificar que todos los prerequisitos estén comprados
        foreach (SkillNodeData prerequisite in prerequisites)
        {
            // Null prerequisites are ignored instead of blocking the purchase.
            if (prerequisite != null && !purchasedNodes.Contains(prerequisite.nodeID))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Obtiene una descripción formateada del nodo incluyendo costo y prerequisitos
    /// </summary>
    /// <returns>Descripción completa formateada</returns>
    public string GetDetailedDescription()
    {
        string result = description;
        
        // Agregar info de costo
        if (skillPointCost > 1)
            result += $"\n\n<color=yellow>Costo: {skillPointCost} Skill Points</color>";
        else
            result += $"\n\n<color=yellow>Costo: {skillPointCost} Skill Point</color>";
            
        // Agregar info de nivel mínimo si es mayor a 1
        if (minimumPlayerLevel > 1)
            result += $"\n<color=orange>Requiere nivel {minimumPlayerLevel}</color>";
            
        // Agregar info de prerequisitos
        if (prerequisites.Count > 0)
        {
            // The heading is added whenever the list is non-empty, even if every entry is null and
            // no name follows it.
            result += "\n<color=red>Requiere:</color>";
            foreach (SkillNodeData prereq in prerequisites)
            {
                if (prereq != null)
                    result += $"\n• {prereq.nodeName}";
            }
        }
        
        return result;
    }

    /// <summary>
    /// Verifica si la configuración del nodo es válida
    /// </summary>
    /// <returns>True si la configuración es válida</returns>
    public bool IsValidConfiguration()
    {
        // Verificar que tenga ID y nombre
        if (string.IsNullOrEmpty(nodeID) || string.IsNullOrEmpty(nodeName))
            return false;
            
        // Si es ability unlock, verificar que tenga una habilidad configurada
        if (isAbilityUnlock && abilityToUnlock == AbilityType.None)
            return false;
            
        // Si no es ability unlock, verificar que tenga configuración de stats
        if (!isAbilityUnlock && statToModify == StatType.None && modificationValue <= 0 )
            return false;
            
        return true;
    }

    /// <summary>
    /// Método para auto-generar IDs únicos basados en branch y nombre
    /// </summary>
    private void OnValidate()
    {
        // An ID is generated only while the ID is empty. Renaming the node later keeps the old ID,
        // so saved purchases still match. Example: Mobility plus "Dash Speed" gives
        // "mobility_dash_speed".
        if (string.IsNullOrEmpty(nodeID) && !string.IsNullOrEmpty(nodeName))
        {
            nodeID = branch.ToString().ToLower() + "_" + nodeName.ToLower().Replace(" ", "_");
        }
    }
}
