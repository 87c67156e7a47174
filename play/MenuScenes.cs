// The start's MainMenu and Hangar scenes and the permanent-upgrade card prefab, built as the
// editor's scene files would hold them.
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static class MenuScenes
    {
        public static void MainMenu()
        {
            // The camera and event system come first, then the managers. The debugger below is
            // wired to the MainMenuManager made just after it.
            MainCamera();
            EventSystem();
            Obj("MetaProgressionManager", null, typeof(MetaProgressionManager));
            Obj("CurrencyDebugger", null, typeof(CurrencyDebugger));
            // The debugger is kept so it can be given the manager, and its diagnostic on start is
            // switched off.
            var debugger = Obj("UpgradeSystemDebugger").AddComponent<UpgradeSystemDebugger>();

            var manager = Obj("MainMenuManager").AddComponent<MainMenuManager>();
            // Set takes the target followed by pairs of field name and value. The names must match
            // the component's fields exactly.
            Set(debugger, "mainMenuManager", manager, "runDiagnosticOnStart", false);
            Transform canvas = Canvas("MainMenuCanvas").transform;
            // The start button is kept because it becomes the manager's firstSelectedButton below.
            Button start = Button("StartButton", canvas, manager, nameof(MainMenuManager.StartGame), "Jugar");
            Button("UpgradesButton", canvas, manager, nameof(MainMenuManager.OpenUpgradesOverlay), "Mejoras");
            Button("ResetProgressButton", canvas, manager, nameof(MainMenuManager.ResetProgressButton), "Resetear progreso");
            Button("QuitButton", canvas, manager, nameof(MainMenuManager.QuitGame), "Salir");
            var gold = Text("GoldText", canvas);
            var crystals = Text("CrystalsText", canvas);
            var essence = Text("EssenceText", canvas);

            // The overlay holds its background, its close button and the container the upgrade
            // cards go into.
            GameObject overlay = Ui("UpgradesOverlay", canvas);
            Image background = Image("OverlayBackground", overlay.transform);
            // The close button is given no target or method here. It reaches the manager through
            // the closeUpgradesButton field set below.
            Button close = Button("CloseUpgradesButton", overlay.transform, null, null, "Cerrar");
            Transform container = Ui("UpgradesContainer", overlay.transform).transform;

            // This passes the manager everything it drives: the overlay parts, the three currency
            // texts, the card prefab and the upgrade list from Assets, which Assets.Load must
            // already have filled.
            Set(manager,
                "firstSelectedButton", start.gameObject,
                "upgradesOverlayPanel", overlay,
                "overlayBackground", background,
                "closeUpgradesButton", close,
                "goldText", gold,
                "crystalsText", crystals,
                "essenceText", essence,
                "upgradesContainer", container,
                "permanentUpgradeCardPrefab", UpgradeCardPrefab(),
                "allPermanentUpgrades", Assets.PermanentUpgrades);
        }

        public static void Hangar()
        {
            // The Hangar repeats the camera, event system and MetaProgressionManager, but it has
            // no debuggers and shows one total-currency text instead of three.
            MainCamera();
            EventSystem();
            Obj("MetaProgressionManager", null, typeof(MetaProgressionManager));

            var manager = Obj("HangarUIManager").AddComponent<HangarUIManager>();
            Transform canvas = Canvas("HangarCanvas").transform;
            var total = Text("TotalCurrencyText", canvas);
            Transform container = Ui("UpgradesContainer", canvas).transform;
            // The three Hangar buttons are wired to manager methods and also handed to the manager
            // through its fields below.
            Button start = Button("StartRunButton", canvas, manager, nameof(HangarUIManager.StartRun), "Empezar run");
            Button back = Button("ReturnToMenuButton", canvas, manager, nameof(HangarUIManager.ReturnToMainMenu), "Menú");
            Button reset = Button("ResetProgressButton", canvas, manager, nameof(HangarUIManager.ResetPlayerProgress), "Resetear progreso");

            Set(manager,
                "totalCurrencyText", total,
                "upgradesContainer", container,
                "permanentUpgradeCardPrefab", UpgradeCardPrefab(),
                "startRunButton", start,
                "returnToMenuButton", back,
                "resetProgressButton", reset,
                "allPermanentUpgrades", Assets.PermanentUpgrades);
        }

        /// <summary>One card per permanent upgrade: name, description, level, cost row and purchase button.</summary>
        public static GameObject UpgradeCardPrefab() => EngineHost.Prefab("PermanentUpgradeCard", card =>
        {
            // The RectTransform is added first so that the card is laid out as a UI element.
            card.AddComponent<RectTransform>();
            var controller = card.AddComponent<PermanentUpgradeCardController>();
            Transform t = card.transform;
            TMPro.TextMeshProUGUI name = Text("NameText", t);
            TMPro.TextMeshProUGUI description = Text("DescriptionText", t);
            Image icon = Image("Icon", t);
            TMPro.TextMeshProUGUI level = Text("LevelText", t);
            Image progress = Image("LevelProgressBar", t);
            // Filled makes the bar show a fraction of its image, which is how level progress can
            // appear.
            progress.type = UnityEngine.UI.Image.Type.Filled;
            TMPro.TextMeshProUGUI nextLevel = Text("NextLevelText", t);
            GameObject costRow = Ui("CurrencyContainer", t);
            // The cost row gets its own layout component. Its gold, crystal and essence texts are
            // made under costRow inside the Set call below, while CostText sits directly on the
            // card.
            costRow.AddComponent<CurrencyContainerLayout>();
            TMPro.TextMeshProUGUI cost = Text("CostText", t);
            Button purchase = Button("PurchaseButton", t, null, null, "Comprar");
            GameObject purchased = Ui("PurchasedOverlay", t);
            // The purchased overlay starts hidden.
            purchased.SetActive(false);
            GameObject maxLevel = Ui("MaxLevelOverlay", t);
            // The max-level overlay also starts hidden.
            maxLevel.SetActive(false);
            Set(controller,
                "nameText", name,
                "descriptionText", description,
                "iconImage", icon,
                "purchaseButton", purchase,
                "purchasedOverlay", purchased,
                "currencyContainer", costRow,
                "goldCostText", Text("GoldCostText", costRow.transform),
                "crystalsCostText", Text("CrystalsCostText", costRow.transform),
                "essenceCostText", Text("EssenceCostText", costRow.transform),
                "costText", cost,
                "levelText", level,
                "levelProgressBar", progress,
                "nextLevelText", nextLevel,
                "maxLevelOverlay", maxLevel,
                "enableDetailedLogging", false);
        });
    }
}
