// The start's SampleScene: the run's menus: the pause menu with the in-run store, the skill tree (its manager on
// the player, its nodes' data), the level-up card choice and the ability-unlock panel.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// This reads parts.Player and fetches its PlayerProgression, so Player must already have
        /// run; otherwise GetComponent gives null and Set has no target.
        /// </summary>
        static partial void Menus(Parts parts)
        {
            // The skill tree manager lives on the player ship. It gets the five node assets built
            // by SkillNodes.
            Set(parts.Player.AddComponent<SkillTreeManager>(), "allSkillNodes", SkillNodes());
            // The abilities are ordered Dash, then plasma gun; the Dash node of the skill tree
            // also unlocks AbilityType.Dash.
            Set(parts.Player.GetComponent<PlayerProgression>(), "abilityUnlockData", new List<AbilityData>
            {
                Ability(AbilityType.Dash, "Dash", "Un impulso rápido que te vuelve intangible."),
                Ability(AbilityType.PlasmaGun, "Cañón de Plasma", "Mantén el disparo para cargar un proyectil de plasma."),
            });
            // These three screens each build their own canvas and use nothing from parts.
            PauseMenu();
            SkillTree();
            LevelUp();
        }

        /// <summary>The pause menu: the left panel with the pause buttons, the right one with the store in a scroll view.</summary>
        static void PauseMenu()
        {
            Transform canvas = Canvas("PauseCanvas").transform;
            var pause = canvas.gameObject.AddComponent<PauseManager>();
            GameObject left = Ui("LeftPanel", canvas);
            Image background = left.AddComponent<Image>();
            // The background starts fully transparent (alpha 0). The same Image is handed to the
            // pause manager as leftPanelBackground.
            background.color = new Color(0f, 0f, 0f, 0f);
            GameObject buttons = Ui("PauseButtons", left.transform);
            // The resume button is kept so its GameObject can be passed as firstSelectedButton at
            // the end.
            Button resume = Button("ResumeButton", buttons.transform, pause, nameof(PauseManager.ResumeGame), "Reanudar");
            Button("MainMenuButton", buttons.transform, pause, nameof(PauseManager.GoToMainMenu), "Menú principal");
            // The pause buttons start inactive, as does the store below. The pause manager
            // receives both containers to show them.
            buttons.SetActive(false);

            GameObject right = Ui("RightPanel", canvas);
            GameObject store = Ui("StoreContainer", right.transform);
            Text("StoreTitle", store.transform, "Tienda");
            GameObject scrollView = Ui("StoreScrollView", store.transform);
            var scroll = scrollView.AddComponent<ScrollRect>();
            var viewport = (RectTransform)Ui("Viewport", scrollView.transform).transform;
            // Only the viewport gets an explicit size, 400 by 300. The items shown inside it are
            // 100 by 100, so the grid scrolls once it exceeds that area.
            viewport.sizeDelta = new Vector2(400f, 300f);
            // Content is a child of the viewport, and its GridLayoutGroup lays out whatever the
            // store spawns into it. The same RectTransform is passed as gridContainer below.
            var content = (RectTransform)Ui("Content", viewport).transform;
            content.gameObject.AddComponent<GridLayoutGroup>();
            // The ScrollRect scrolls nothing without its content and viewport. Both refer to the
            // objects just created under it.
            scroll.content = content;
            scroll.viewport = viewport;
            scrollView.AddComponent<ScrollRectGamepadAutoScroll>();
            GameObject description = Ui("DescriptionPanel", store.transform);
            Text("DescriptionText", description.transform);
            // The item prefab is built once here, and every store entry is spawned from it.
            Set(store.AddComponent<InGameStoreUI>(), "storeItemPrefab", StoreItemPrefab(), "gridContainer", content, "descriptionPanel", description);
            store.SetActive(false);

            Set(pause,
                "leftPanel", left,
                "rightPanel", right,
                "leftPanelBackground", background,
                "storeContainer", store,
                "pauseButtonsContainer", buttons,
                "firstSelectedButton", resume.gameObject);
        }

        /// <summary>A store item: its root is the purchase button (the store selects the items' root buttons).</summary>
        static GameObject StoreItemPrefab() => EngineHost.Prefab("StoreItem", item =>
        {
            // The item's root is a 100 by 100 RectTransform carrying the Image and the purchase
            // Button itself.
            item.AddComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
            item.AddComponent<Image>();
            var button = item.AddComponent<Button>();
            // Both overlays start hidden. StoreItemUI receives them and decides when to show each.
            GameObject purchased = Ui("PurchasedOverlay", item.transform);
            purchased.SetActive(false);
            GameObject unaffordable = Ui("UnaffordableOverlay", item.transform);
            unaffordable.SetActive(false);
            Set(item.AddComponent<StoreItemUI>(),
                "nameText", Text("ItemNameText", item.transform),
                "priceText", Text("PriceText", item.transform),
                "iconImage", Image("ItemIcon", item.transform),
                "purchaseButton", button,
                "purchasedOverlay", purchased,
                "unaffordableOverlay", unaffordable);
        });

        /// <summary>The skill tree screen: player info, a tab per branch, the nodes and the selected node's details.</summary>
        static void SkillTree()
        {
            Transform canvas = Canvas("SkillTreeCanvas").transform;
            var ui = canvas.gameObject.AddComponent<SkillTreeUI>();
            GameObject panel = Ui("SkillTreePanel", canvas);
            Transform p = panel.transform;
            GameObject details = Ui("DetailsPanel", p);
            // The button has no listener target and an empty label. Its label component is fetched
            // later for purchaseButtonText, so the Button helper must create a TextMeshProUGUI
            // child, or that field ends up null.
            Button buy = Button("PurchaseNodeButton", details.transform, null, null, "");
            GameObject scrollView = Ui("NodeScrollView", p);
            var scroll = scrollView.AddComponent<ScrollRect>();
            // The node container is the ScrollRect's content. It is also handed over as
            // nodeContainer, where SkillTreeUI spawns the node prefabs.
            var nodes = (RectTransform)Ui("NodeContainer", scrollView.transform).transform;
            nodes.gameObject.AddComponent<GridLayoutGroup>();
            scroll.content = nodes;
            Set(ui,
                "skillTreePanel", panel,
                "closeButton", Button("CloseSkillTreeButton", p, null, null, "Cerrar"),
                "levelText", Text("SkillTreeLevelText", p),
                "skillPointsText", Text("SkillPointsText", p),
                "xpText", Text("XPText", p),
                "branchTabsContainer", Ui("BranchTabs", p).transform,
                "branchTabPrefab", EngineHost.Prefab("BranchTab", tab =>
                {
                    tab.AddComponent<RectTransform>();
                    tab.AddComponent<Image>();
                    tab.AddComponent<Button>();
                    Text("BranchTabLabel", tab.transform);
                }),
                "nodeContainer", nodes,
                "skillNodeUIPrefab", SkillNodePrefab(),
                "nodeScrollRect", scroll,
                "detailsPanel", details,
                "nodeNameText", Text("NodeNameText", details.transform),
                "nodeDescriptionText", Text("NodeDescriptionText", details.transform),
                "nodeIconImage", Image("NodeIconImage", details.transform),
                "purchaseButton", buy,
                "purchaseButtonText", buy.GetComponentInChildren<TextMeshProUGUI>(),
                "openSFX", Assets.BlankClip,
                "closeSFX", Assets.BlankClip,
                "purchaseSFX", Assets.BlankClip,
                "errorSFX", Assets.BlankClip);
        }

        /// <summary>A node of the tree: a button with its background, icon, name, cost and state indicators.</summary>
        static GameObject SkillNodePrefab() => EngineHost.Prefab("SkillNode", node =>
        {
            node.AddComponent<RectTransform>();
            // The root Image is kept because it is passed as nodeBackground, separate from the
            // NodeIcon child image.
            Image background = node.AddComponent<Image>();
            Button button = node.AddComponent<Button>();
            // The three state objects start hidden, so a freshly spawned node shows none of them
            // until SkillNodeUI turns one on.
            GameObject purchased = Ui("PurchasedIndicator", node.transform);
            purchased.SetActive(false);
            GameObject locked = Ui("LockedIndicator", node.transform);
            locked.SetActive(false);
            GameObject hover = Ui("HoverEffect", node.transform);
            hover.SetActive(false);
            Set(node.AddComponent<SkillNodeUI>(),
                "nodeButton", button,
                "nodeIcon", Image("NodeIcon", node.transform),
                "nodeBackground", background,
                "nodeName", Text("NodeName", node.transform),
                "skillPointCost", Text("SkillPointCost", node.transform),
                "purchasedIndicator", purchased,
                "lockedIndicator", locked,
                "hoverEffect", hover,
                "hoverSFX", Assets.BlankClip,
                "clickSFX", Assets.BlankClip);
        });

        /// <summary>The level-up card choice (hidden until a choice is dealt) and the ability-unlock panel.</summary>
        static void LevelUp()
        {
            Transform canvas = Canvas("LevelUpCanvas").transform;
            // The level-up manager and the ability-unlock manager share this one canvas.
            var manager = canvas.gameObject.AddComponent<LevelUpUIManager>();
            GameObject panel = Ui("LevelUpPanel", canvas);
            // Exactly two cards are made. The manager itself receives only the panel, not the
            // cards.
            for (int i = 0; i < 2; i++)
            {
                GameObject card = Ui("UpgradeCard", panel.transform);
                Set(card.AddComponent<UpgradeCardController>(),
                    "nameText", Text("CardNameText", card.transform),
                    "descriptionText", Text("CardDescriptionText", card.transform),
                    "iconImage", Image("CardIcon", card.transform),
                    "selectButton", Button("SelectCardButton", card.transform, null, null, "Elegir"));
            }
            // The panel is deactivated only after its cards are filled in, so it stays hidden
            // until a choice is dealt.
            panel.SetActive(false);
            Set(manager, "levelUpPanel", panel);

            var unlock = canvas.gameObject.AddComponent<AbilityUnlockUIManager>();
            // This panel is not deactivated here, unlike the level-up panel.
            GameObject unlockPanel = Ui("AbilityUnlockPanel", canvas);
            Set(unlock,
                "abilityUnlockPanel", unlockPanel,
                "abilityNameText", Text("AbilityNameText", unlockPanel.transform),
                "abilityDescriptionText", Text("AbilityDescriptionText", unlockPanel.transform),
                "abilityIconImage", Image("AbilityIcon", unlockPanel.transform),
                "continueButton", Button("ContinueButton", unlockPanel.transform, null, null, "Continuar"));
        }

        /// <summary>A few nodes in three branches: stat nodes, a node behind a prerequisite, an ability unlock and a keystone that needs level 3.</summary>
        static List<SkillNodeData> SkillNodes()
        {
            // The first argument is the node's ID, and the integer is its horizontal position
            // within its branch. Each lambda sets the node's effect on top of the common fields
            // that Node fills.
            SkillNodeData hull = Node("core_hull", "Casco Ligero", SkillBranch.Core, 0, "+20 de vida máxima", n =>
                { n.statToModify = StatType.MaxHealth; n.modificationValue = 20f; });
            SkillNodeData gun = Node("core_gun", "Cañones Afinados", SkillBranch.Core, 1, "+1 de daño de ametralladora", n =>
                { n.statToModify = StatType.MachineGunDamage; n.modificationValue = 1f; });
            SkillNodeData thrusters = Node("mobility_thrusters", "Propulsores Auxiliares", SkillBranch.Mobility, 0, "x1.2 de velocidad", n =>
                { n.statToModify = StatType.MovementSpeed; n.modificationValue = 1.2f; n.isMultiplier = true; });
            // Thrusters is built first because this node adds it as a prerequisite. This also
            // assumes SkillNodeData's prerequisites list already exists when the asset is created,
            // since Add on null would throw.
            SkillNodeData dash = Node("mobility_dash", "Impulso", SkillBranch.Mobility, 1, "Desbloquea el dash", n =>
                { n.isAbilityUnlock = true; n.abilityToUnlock = AbilityType.Dash; n.prerequisites.Add(thrusters); });
            // This is the only node that changes skillPointCost and minimumPlayerLevel; the others
            // keep the asset's defaults.
            SkillNodeData armour = Node("survival_armour", "Blindaje Total", SkillBranch.Survival, 0, "+50 de vida máxima", n =>
                { n.statToModify = StatType.MaxHealth; n.modificationValue = 50f; n.skillPointCost = 2; n.minimumPlayerLevel = 3; n.isKeystone = true; });
            return new List<SkillNodeData> { hull, gun, thrusters, dash, armour };
        }

        /// <summary>
        /// The asset is named by its ID. The common fields are filled first, and the effect runs
        /// last, so it can override any of them, as armour does with its cost.
        /// </summary>
        static SkillNodeData Node(string id, string name, SkillBranch branch, int position, string description, System.Action<SkillNodeData> effect) =>
            EngineHost.Asset<SkillNodeData>(id, n =>
            {
                n.nodeID = id;
                n.nodeName = name;
                n.description = description;
                n.nodeIcon = Assets.BlankSprite;
                n.branch = branch;
                n.horizontalPosition = position;
                effect(n);
            });

        /// <summary>
        /// This asset is named by its display name, not by its type, and every icon is the blank
        /// sprite.
        /// </summary>
        static AbilityData Ability(AbilityType type, string name, string description) =>
            EngineHost.Asset<AbilityData>(name, a =>
            {
                a.abilityType = type;
                a.abilityName = name;
                a.description = description;
                a.icon = Assets.BlankSprite;
            });
    }
}
