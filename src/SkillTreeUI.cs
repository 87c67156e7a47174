/*
 * Runs a skill-tree panel that pauses the game while it is open. Opening sets Time.timeScale to 0,
 * switches the PlayerInput action map to "UI", rebuilds one tab per SkillBranch value and shows
 * the Core branch. Showing a branch destroys the previous node widgets and creates one SkillNodeUI
 * for each node that SkillTreeManager.GetNodesByBranch returns. Each widget receives this
 * component, and SelectNode fills the details panel. Purchases go through
 * SkillTreeManager.TryPurchaseNode, and the player's level, points and XP texts follow
 * PlayerProgression's static events while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// Interfaz gráfica del árbol de progresión con navegación por branches y nodos visuales
/// Muestra el árbol de skills en formato tabular con branches como tabs
/// Compatible con Unity 6 y Input System
/// </summary>
public class SkillTreeUI : MonoBehaviour
{
    [Header("Panel Principal")]
    [SerializeField] private GameObject skillTreePanel;
    [SerializeField] private Button closeButton;
    
    [Header("Información del Jugador")]
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private TextMeshProUGUI skillPointsText;
    [SerializeField] private TextMeshProUGUI xpText;
    
    [Header("Navegación de Branches")]
    [SerializeField] private Transform branchTabsContainer;
    [SerializeField] private GameObject branchTabPrefab;
    [SerializeField] private Color activeBranchColor = Color.white;
    [SerializeField] private Color inactiveBranchColor = Color.gray;
    
    [Header("Área de Nodos")]
    [SerializeField] private Transform nodeContainer;
    [SerializeField] private GameObject skillNodeUIPrefab;
    [SerializeField] private ScrollRect nodeScrollRect;
    
    [Header("Panel de Detalles")]
    [SerializeField] private GameObject detailsPanel;
    [SerializeField] private TextMeshProUGUI nodeNameText;
    [SerializeField] private TextMeshProUGUI nodeDescriptionText;
    [SerializeField] private Image nodeIconImage;
    [SerializeField] private Button purchaseButton;
    [SerializeField] private TextMeshProUGUI purchaseButtonText;
    
    [Header("Audio")]
    [SerializeField] private AudioClip openSFX;
    [SerializeField] private AudioClip closeSFX;
    [SerializeField] private AudioClip purchaseSFX;
    [SerializeField] private AudioClip errorSFX;
    
    // Referencias
    private PlayerProgression playerProgression;
    private SkillTreeManager skillTreeManager;
    private PlayerInput playerInput;
    
    // Estado del UI
    private bool isSkillTreeOpen = false;
    private SkillBranch currentBranch = SkillBranch.Core;
    private Dictionary<SkillBranch, Button> branchTabs = new Dictionary<SkillBranch, Button>();
    private List<SkillNodeUI> activeNodeUIs = new List<SkillNodeUI>();
    private SkillNodeData selectedNode;
    
    // Input System
    private InputAction openSkillTreeAction;
    private InputAction closeAction;
    
    /// <summary>
    /// References are resolved only once, here. OnEnable runs after Awake on the same component, so
    /// the actions looked up here can be subscribed there. If no PlayerInput is found, both actions
    /// stay null and the panel can only be opened by calling OpenSkillTree directly.
    /// </summary>
    private void Awake()
    {
        // Buscar referencias
        playerProgression = FindObjectOfType<PlayerProgression>();
        // If the singleton is not set yet at this point, the field stays null: no nodes are listed
        // and purchases return early.
        skillTreeManager = SkillTreeManager.Instance;
        playerInput = FindObjectOfType<PlayerInput>();
        
        // Configurar botones
        if (closeButton != null)
            closeButton.onClick.AddListener(CloseSkillTree);
        
        if (purchaseButton != null)
            purchaseButton.onClick.AddListener(TryPurchaseSelectedNode);
        
        // Configurar Input System
        if (playerInput != null)
        {
            openSkillTreeAction = playerInput.actions["OpenSkillTree"];
            closeAction = playerInput.actions["Cancel"];
        }
        
        // Inicialmente ocultar el panel
        if (skillTreePanel != null)
            skillTreePanel.SetActive(false);
    }
    
    private void OnEnable()
    {
        // Suscribirse a eventos
        if (playerProgression != null)
        {
            // These are static events, so the instance check only decides whether to subscribe.
            // Because UpdatePlayerInfo takes no parameters, both events must be parameterless
            // delegates.
            PlayerProgression.OnSkillPointsChanged += UpdatePlayerInfo;
            PlayerProgression.OnXPChanged += UpdatePlayerInfo;
        }
        
        if (skillTreeManager != null)
            SkillTreeManager.OnNodePurchased += OnNodePurchased;
        
        // Suscribirse a acciones de input
        if (openSkillTreeAction != null)
            openSkillTreeAction.performed += OnOpenSkillTreeInput;
        
        if (closeAction != null)
            closeAction.performed += OnCloseInput;
    }
    
    private void OnDisable()
    {
        // Desuscribirse de eventos
        if (playerProgression != null)
        {
            // This mirrors OnEnable with the same method groups. Without it, the static events
            // would keep calling into this component after it is disabled or destroyed.
            PlayerProgression.OnSkillPointsChanged -= UpdatePlayerInfo;
            PlayerProgression.OnXPChanged -= UpdatePlayerInfo;
        }
        
        if (skillTreeManager != null)
            SkillTreeManager.OnNodePurchased -= OnNodePurchased;
        
        // Desuscribirse de acciones de input
        if (openSkillTreeAction != null)
            openSkillTreeAction.performed -= OnOpenSkillTreeInput;
        
        if (closeAction != null)
            closeAction.performed -= OnCloseInput;
    }
    
    // Input System callbacks
    private void OnOpenSkillTreeInput(InputAction.CallbackContext context)
    {
        // The guard stops a repeated press from running the whole open sequence again.
        if (!isSkillTreeOpen) OpenSkillTree();
    }
    
    private void OnCloseInput(InputAction.CallbackContext context)
    {
        if (isSkillTreeOpen) CloseSkillTree();
    }
    
    /// <summary>
    /// The tabs and nodes are rebuilt on every open, so the view reflects current data and always
    /// starts on the Core branch with nothing selected.
    /// </summary>
    public void OpenSkillTree()
    {
        if (isSkillTreeOpen) return;
        
        isSkillTreeOpen = true;
        // This stops scaled time. CloseSkillTree sets the scale back to exactly 1, not to whatever
        // value it had before opening.
        Time.timeScale = 0f;
        
        if (playerInput != null)
            playerInput.SwitchCurrentActionMap("UI");
        
        if (skillTreePanel != null)
            skillTreePanel.SetActive(true);
        
        if (openSFX != null && AudioManager.Instance != null)
            AudioManager.Instance.PlaySFX(openSFX, 1f);
        
        InitializeSkillTreeUI();
        UpdatePlayerInfo();
        
        Debug.Log("Skill Tree abierto");
    }
    
    public void CloseSkillTree()
    {
        if (!isSkillTreeOpen) return;
        
        isSkillTreeOpen = false;
        // Restores normal speed and, below, the "Player" action map. This is the reverse of
        // OpenSkillTree.
        Time.timeScale = 1f;
        
        if (playerInput != null)
            playerInput.SwitchCurrentActionMap("Player");
        
        if (skillTreePanel != null)
            skillTreePanel.SetActive(false);
        
        if (closeSFX != null && AudioManager.Instance != null)
            AudioManager.Instance.PlaySFX(closeSFX, 1f);
        
        Debug.Log("Skill Tree cerrado");
    }
    
    private void InitializeSkillTreeUI()
    {
        // The tabs must exist before SwitchToBranch, because SwitchToBranch colors the tabs
        // through the branchTabs dictionary.
        CreateBranchTabs();
        SwitchToBranch(SkillBranch.Core);
    }
    
    private void CreateBranchTabs()
    {
        // Limpiar tabs existentes
        foreach (Transform child in branchTabsContainer)
        {
            // Destroy takes effect at the end of the frame, so the old tabs are still children for
            // the rest of this frame. Clearing the dictionary keeps colors from being applied to
            // them.
            Destroy(child.gameObject);
        }
        branchTabs.Clear();
        
        // Crear tabs para cada branch
        foreach (SkillBranch branch in System.Enum.GetValues(typeof(SkillBranch)))
        {
            // One tab is created for every value Enum.GetValues returns, in that order.
            GameObject tabObj = Instantiate(branchTabPrefab, branchTabsContainer);
            Button tabButton = tabObj.GetComponent<Button>();
            TextMeshProUGUI tabText = tabObj.GetComponentInChildren<TextMeshProUGUI>();
            
            if (tabText != null)
                tabText.text = GetBranchDisplayName(branch);
            
            if (tabButton != null)
            {
                // Each listener binds its own branch value, so every tab switches to the branch it
                // was created for.
                SkillBranch capturedBranch = branch;
                tabButton.onClick.AddListener(() => SwitchToBranch(capturedBranch));
                // A prefab instance without a Button is not registered, so it gets neither a click
                // handler nor active or inactive coloring.
                branchTabs[branch] = tabButton;
            }
        }
    }
    
    /// <summary>
    /// SwitchToBranch is public and is also what the tab listeners call. The selection is cleared
    /// last so the details panel never shows a node from another branch.
    /// </summary>
    public void SwitchToBranch(SkillBranch branch)
    {
        currentBranch = branch;
        UpdateBranchTabColors();
        DisplayNodesForBranch(branch);
        ClearSelectedNode();
    }
    
    private void UpdateBranchTabColors()
    {
        foreach (var kvp in branchTabs)
        {
            Image tabImage = kvp.Value.GetComponent<Image>();
            if (tabImage != null)
            {
                // Exactly one registered tab, the one matching currentBranch, gets
                // activeBranchColor.
                tabImage.color = (kvp.Key == currentBranch) ? activeBranchColor : inactiveBranchColor;
            }
        }
    }
    
    private void DisplayNodesForBranch(SkillBranch branch)
    {
        // Limpiar nodos existentes
        foreach (var nodeUI in activeNodeUIs)
        {
            // The Unity null check skips widgets that were already destroyed elsewhere.
            if (nodeUI != null)
                Destroy(nodeUI.gameObject);
        }
        activeNodeUIs.Clear();
        
        // The list is cleared before this return, so without a manager the area is left empty
        // rather than showing stale nodes.
        if (skillTreeManager == null) return;
        
        // Obtener nodos del branch actual
        List<SkillNodeData> branchNodes = skillTreeManager.GetNodesByBranch(branch);
        
        // Crear UI para cada nodo
        foreach (var nodeData in branchNodes)
        {
            GameObject nodeObj = Instantiate(skillNodeUIPrefab, nodeContainer);
            SkillNodeUI nodeUI = nodeObj.GetComponent<SkillNodeUI>();
            
            if (nodeUI != null)
            {
                // Passing this lets the widget report clicks back through SelectNode.
                nodeUI.Initialize(nodeData, this, skillTreeManager);
                activeNodeUIs.Add(nodeUI);
            }
        }
        
        // Organizar nodos en cuadrícula
        ArrangeNodesInGrid();
    }
    
    private void ArrangeNodesInGrid()
    {
        // Forzar la reconstrucción inmediata del layout del contenedor de nodos
        LayoutRebuilder.ForceRebuildLayoutImmediate(nodeContainer.GetComponent<RectTransform>());
    }
    
    /// <summary>
    /// Example: level 3, 2 points and 40 of 100 XP produce "Nivel: 3", "Skill Points: 2" and "XP:
    /// 40/100".
    /// </summary>
    private void UpdatePlayerInfo()
    {
        if (playerProgression == null) return;
        
        if (levelText != null)
            levelText.text = $"Nivel: {playerProgression.CurrentLevel}";
        
        if (skillPointsText != null)
            skillPointsText.text = $"Skill Points: {playerProgression.AvailableSkillPoints}";
        
        if (xpText != null)
            xpText.text = $"XP: {playerProgression.CurrentXP}/{playerProgression.XpToNextLevel}";
    }
    
    /// <summary>
    /// Public entry point for the node widgets. It stores the node and shows its details.
    /// </summary>
    public void SelectNode(SkillNodeData node)
    {
        selectedNode = node;
        UpdateDetailsPanel();
    }
    
    public void ClearSelectedNode()
    {
        selectedNode = null;
        if (detailsPanel != null)
            detailsPanel.SetActive(false);
    }
    
    private void UpdateDetailsPanel()
    {
        // Nothing is shown until a node has been selected.
        if (selectedNode == null || detailsPanel == null) return;
        
        detailsPanel.SetActive(true);
        
        if (nodeNameText != null)
            nodeNameText.text = selectedNode.nodeName;
        
        if (nodeDescriptionText != null)
            nodeDescriptionText.text = selectedNode.GetDetailedDescription();
        
        if (nodeIconImage != null)
        {
            nodeIconImage.sprite = selectedNode.nodeIcon;
            // The Image is hidden when there is no sprite, because an Image with a null sprite
            // draws a plain rectangle.
            nodeIconImage.enabled = selectedNode.nodeIcon != null;
        }
        
        UpdatePurchaseButton();
    }
    
    private void UpdatePurchaseButton()
    {
        if (purchaseButton == null || selectedNode == null) return;
        
        bool canPurchase = skillTreeManager.CanPurchaseNode(selectedNode);
        bool isPurchased = skillTreeManager.IsNodePurchased(selectedNode.nodeID);
        
        // The button is clickable only when the manager allows the purchase and the node is not
        // already owned.
        purchaseButton.interactable = canPurchase && !isPurchased;
        
        if (purchaseButtonText != null)
        {
            // Purchased takes precedence over availability. For example, an available node costing
            // 2 reads "COMPRAR (2 SP)".
            if (isPurchased)
                purchaseButtonText.text = "COMPRADO";
            else if (canPurchase)
                purchaseButtonText.text = $"COMPRAR ({selectedNode.skillPointCost} SP)";
            else
                purchaseButtonText.text = "NO DISPONIBLE";
        }
    }
    
    private void TryPurchaseSelectedNode()
    {
        if (selectedNode == null || skillTreeManager == null) return;
        
        // The manager decides whether the purchase succeeds. A failure only plays the error sound
        // and leaves the UI unchanged.
        bool success = skillTreeManager.TryPurchaseNode(selectedNode.nodeID);
        
        if (success)
        {
            if (purchaseSFX != null && AudioManager.Instance != null)
                AudioManager.Instance.PlaySFX(purchaseSFX, 1f);
            
            // After a purchase, the button label, the point count and every node widget's state
            // are refreshed here, whether or not OnNodePurchased also fires.
            UpdateDetailsPanel();
            UpdatePlayerInfo();
            RefreshAllNodeUIs();
        }
        else
        {
            if (errorSFX != null && AudioManager.Instance != null)
                AudioManager.Instance.PlaySFX(errorSFX, 1f);
        }
    }
    
    private void RefreshAllNodeUIs()
    {
        foreach (var nodeUI in activeNodeUIs)
        {
            if (nodeUI != null)
                nodeUI.RefreshState();
        }
    }
    
    /// <summary>
    /// Handles purchases raised through the manager's static event. The details panel is redrawn
    /// only when the purchased node is the same object reference as the selected one.
    /// </summary>
    private void OnNodePurchased(SkillNodeData node)
    {
        RefreshAllNodeUIs();
        if (selectedNode == node)
            UpdateDetailsPanel();
    }
    
    private string GetBranchDisplayName(SkillBranch branch)
    {
        switch (branch)
        {
            case SkillBranch.Core: return "CORE";
            case SkillBranch.Mobility: return "MOVILIDAD";
            case SkillBranch.Survival: return "SUPERVIVENCIA";
            case SkillBranch.Assault: return "ASALTO";
            case SkillBranch.Plasma: return "PLASMA";
            case SkillBranch.Special: return "ESPECIAL";
            // Any branch value not listed above shows its enum name.
            default: return branch.ToString();
        }
    }
}
