using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Manager del sistema de skill tree que maneja la compra de nodos y aplicación de mejoras
/// </summary>
public class SkillTreeManager : MonoBehaviour
{
    [Header("Configuración del Skill Tree")]
    [Tooltip("Todos los nodos disponibles en el skill tree")]
    [SerializeField] private List<SkillNodeData> allSkillNodes = new List<SkillNodeData>();
    
    [Header("Referencias")]
    private PlayerProgression playerProgression;
    private PlayerStats playerStats;
    
    // Lista de nodos comprados
    private List<string> purchasedNodeIDs = new List<string>();
    
    // Cache para búsquedas rápidas por branch
    private Dictionary<SkillBranch, List<SkillNodeData>> nodesByBranch = new Dictionary<SkillBranch, List<SkillNodeData>>();

    #region Singleton

    public static SkillTreeManager Instance { get; private set; }

    #endregion

    #region Events

    public static event Action<SkillNodeData> OnNodePurchased;
    public static event Action OnSkillTreeReset;

    #endregion

    #region Unity Methods

    void Awake()
    {
        // The first instance wins; later copies destroy their whole GameObject and skip setup.
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        // Obtener referencias a otros componentes
        playerProgression = GetComponent<PlayerProgression>();
        playerStats = GetComponent<PlayerStats>();
        
        if (playerProgression == null)
            Debug.LogError("SkillTreeManager requiere PlayerProgression en el mismo GameObject");
            
        if (playerStats == null)
            Debug.LogError("SkillTreeManager requiere PlayerStats en el mismo GameObject");

        // Inicializar cache de nodos por branch
        InitializeSkillTree();
    }

    #endregion

    #region Skill Tree Management

    /// <summary>
    /// Inicializa el skill tree organizando nodos por branch
    /// </summary>
    private void InitializeSkillTree()
    {
        // Inicializar diccionario
        nodesByBranch.Clear();
        // Every enum value gets a list, so an empty branch returns an empty list instead of a
        // missing key.
        foreach (SkillBranch branch in System.Enum.GetValues(typeof(SkillBranch)))
        {
            nodesByBranch[branch] = new List<SkillNodeData>();
        }

        // Organizar nodos por branch
        foreach (SkillNodeData node in allSkillNodes)
        {
            // Invalid nodes stay out of the branch lists but remain in allSkillNodes, so
            // GetNodeByID can still find and sell them.
            if (node != null && node.IsValidConfiguration())
            {
                nodesByBranch[node.branch].Add(node);
            }
            else if (node != null)
            {
                Debug.LogError($"Nodo del skill tree mal configurado: {node.name}");
            }
        }

        // Ordenar nodos por tier y posición en cada branch
        foreach (var branch in nodesByBranch.Keys.ToList())
        {
            // Orders by the tier enum's underlying value, then by horizontal position.
            nodesByBranch[branch] = nodesByBranch[branch]
                .OrderBy(n => n.tier)
                .ThenBy(n => n.horizontalPosition)
                .ToList();
        }

        // The count covers all entries, including nulls and invalid nodes that were left out of
        // the branches.
        Debug.Log($"Skill Tree inicializado con {allSkillNodes.Count} nodos en {nodesByBranch.Count} branches");
    }

    /// <summary>
    /// Compra un nodo del skill tree
    /// </summary>
    /// <param name="nodeID">ID del nodo a comprar</param>
    /// <returns>True si la compra fue exitosa</returns>
    public bool TryPurchaseNode(string nodeID)
    {
        SkillNodeData node = GetNodeByID(nodeID);
        if (node == null)
        {
            Debug.LogError($"No se encontró nodo con ID: {nodeID}");
            return false;
        }

        // Also rejects nodes that are already bought, so an ID is never added twice.
        if (!CanPurchaseNode(node))
        {
            Debug.LogWarning($"No se puede comprar el nodo: {node.nodeName}");
            return false;
        }

        // Consumir skill points
        if (!playerProgression.TrySpendSkillPoints(node.skillPointCost))
        {
            Debug.LogWarning($"No hay suficientes skill points para comprar: {node.nodeName}");
            return false;
        }

        // Agregar a la lista de nodos comprados
        purchasedNodeIDs.Add(nodeID);
        
        // Aplicar el efecto del nodo
        ApplyNodeEffect(node);
        
        Debug.Log($"<color=green>Nodo comprado: {node.nodeName}</color>");
        
        // Disparar evento
        OnNodePurchased?.Invoke(node);
        return true;
    }

    /// <summary>
    /// Verifica si un nodo puede ser comprado
    /// </summary>
    /// <param name="node">Nodo a verificar</param>
    /// <returns>True si puede ser comprado</returns>
    public bool CanPurchaseNode(SkillNodeData node)
    {
        if (node == null) return false;
        
        // Throws if PlayerProgression was not found in Awake; only GetSkillTreeInfo guards against
        // that.
        return node.CanBePurchased(
            playerLevel: playerProgression.CurrentLevel,
            purchasedNodes: purchasedNodeIDs,
            availableSkillPoints: playerProgression.AvailableSkillPoints
        );
    }

    /// <summary>
    /// Verifica si un nodo ya fue comprado
    /// </summary>
    /// <param name="nodeID">ID del nodo</param>
    /// <returns>True si ya fue comprado</returns>
    public bool IsNodePurchased(string nodeID)
    {
        return purchasedNodeIDs.Contains(nodeID);
    }

    /// <summary>
    /// Obtiene un nodo por su ID
    /// </summary>
    /// <param name="nodeID">ID del nodo</param>
    /// <returns>Nodo encontrado o null</returns>
    public SkillNodeData GetNodeByID(string nodeID)
    {
        // Linear scan; with duplicate IDs the first matching node in list order wins.
        return allSkillNodes.FirstOrDefault(n => n != null && n.nodeID == nodeID);
    }

    /// <summary>
    /// Obtiene todos los nodos de un branch específico
    /// </summary>
    /// <param name="branch">Branch a consultar</param>
    /// <returns>Lista de nodos del branch</returns>
    public List<SkillNodeData> GetNodesByBranch(SkillBranch branch)
    {
        if (nodesByBranch.ContainsKey(branch))
            return new List<SkillNodeData>(nodesByBranch[branch]);
        
        return new List<SkillNodeData>();
    }

    /// <summary>
    /// Obtiene todos los nodos del skill tree
    /// </summary>
    /// <returns>Lista de todos los nodos</returns>
    public List<SkillNodeData> GetAllNodes()
    {
        return new List<SkillNodeData>(allSkillNodes.Where(n => n != null));
    }

    #endregion

    #region Node Effects

    /// <summary>
    /// Aplica el efecto de un nodo comprado
    /// </summary>
    /// <param name="node">Nodo cuyo efecto se va a aplicar</param>
    private void ApplyNodeEffect(SkillNodeData node)
    {
        if (playerStats == null)
        {
            Debug.LogError("No se puede aplicar efecto del nodo: PlayerStats es null");
            return;
        }

        // Si es un unlock de habilidad
        if (node.isAbilityUnlock)
        {
            playerStats.UnlockAbility(node.abilityToUnlock);
            Debug.Log($"Habilidad desbloqueada: {node.abilityToUnlock}");
            return;
        }

        // Si es una mejora cualitativa
        if (node.qualitativeEffect != QualitativeUpgrade.None)
        {
            ApplyQualitativeUpgrade(node.qualitativeEffect);
            return;
        }

        // Si es una mejora de stat
        ApplyStatModification(node.statToModify, node.modificationValue, node.isMultiplier);
    }

    /// <summary>
    /// Aplica una modificación a una estadística
    /// </summary>
    /// <param name="statType">Tipo de estadística a modificar</param>
    /// <param name="value">Valor de la modificación</param>
    /// <param name="isMultiplier">Si es true, multiplica; si es false, suma</param>
    private void ApplyStatModification(StatType statType, float value, bool isMultiplier)
    {
        if (isMultiplier)
        {
            playerStats.ModifyStatMultiplier(statType, value);
        }
        else
        {
            playerStats.ModifyStatAdditive(statType, value);
        }
        
        Debug.Log($"Estadística modificada: {statType} {(isMultiplier ? "x" : "+")}{value}");
    }

    /// <summary>
    /// Aplica una mejora cualitativa
    /// </summary>
    /// <param name="upgrade">Tipo de mejora cualitativa</param>
    private void ApplyQualitativeUpgrade(QualitativeUpgrade upgrade)
    {
        // Values with no case here are accepted silently and change nothing.
        switch (upgrade)
        {
            case QualitativeUpgrade.EnableBouncingBullets:
                playerStats.machineGunBulletsBounce = true;
                Debug.Log("Balas rebotantes activadas");
                break;
        }
    }

    #endregion

    #region Reset & Debug

    /// <summary>
    /// Resetea el skill tree para nueva run
    /// </summary>
    public void ResetSkillTree()
    {
        purchasedNodeIDs.Clear();
        Debug.Log("Skill Tree reseteado para nueva run");
        OnSkillTreeReset?.Invoke();
    }

    /// <summary>
    /// Obtiene información completa del estado del skill tree
    /// </summary>
    /// <returns>Información del estado actual</returns>
    public SkillTreeInfo GetSkillTreeInfo()
    {
        return new SkillTreeInfo
        {
            totalNodes = allSkillNodes.Count,
            purchasedNodes = purchasedNodeIDs.Count,
            availableSkillPoints = playerProgression?.AvailableSkillPoints ?? 0,
            playerLevel = playerProgression?.CurrentLevel ?? 1
        };
    }

    #endregion

    #region Debug Methods

    [ContextMenu("Reset Skill Tree")]
    private void Debug_ResetSkillTree()
    {
        ResetSkillTree();
    }

    [ContextMenu("Log Skill Tree State")]
    private void Debug_LogSkillTreeState()
    {
        var info = GetSkillTreeInfo();
        Debug.Log($"Skill Tree State - Nodes: {info.purchasedNodes}/{info.totalNodes}, Skill Points: {info.availableSkillPoints}, Level: {info.playerLevel}");
        
        foreach (string nodeID in purchasedNodeIDs)
        {
            SkillNodeData node = GetNodeByID(nodeID);
            if (node != null)
            {
                Debug.Log($"  Purchased: {node.nodeName} ({node.branch})");
            }
        }
    }

    [ContextMenu("Validate All Nodes")]
    private void Debug_ValidateAllNodes()
    {
        int validNodes = 0;
        int invalidNodes = 0;
        
        foreach (SkillNodeData node in allSkillNodes)
        {
            if (node == null)
            {
                Debug.LogError("Nodo null encontrado en la lista");
                invalidNodes++;
                continue;
            }
            
            if (node.IsValidConfiguration())
            {
                validNodes++;
            }
            else
            {
                Debug.LogError($"Nodo inválido: {node.name}");
                invalidNodes++;
            }
        }
        
        Debug.Log($"Validación completada: {validNodes} válidos, {invalidNodes} inválidos");
    }

    #endregion
}
