/*
 * Drives the main menu, the hangar and the run scene through the shared GameTest helpers. Each
 * test first seeds saved PlayerPrefs values, then reads them back by key to check what each click
 * bought, spent or cleared. The menu and hangar tests click objects found by name. The
 * purchase-rule test calls MetaProgressionManager.Instance directly, so both the UI path and the
 * manager's own checks are covered. The run tests start SampleScene with levels already saved and
 * check the PlayerStats values a tenth of a second later.
 */
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The main menu, the permanent upgrades bought from its cards and the hangar's, the reset, and the upgrades in a run.</summary>
    public class MetaProgressionTests : GameTest
    {
        /// <summary>
        /// Reads a saved integer with -1 as the fallback, so -1 in an assertion means the key is
        /// absent, either never written or deleted by a reset.
        /// </summary>
        private static int Pref(string key) => PlayerPrefs.GetInt(key, -1);

        /// <summary>
        /// Whether the named object's Button currently accepts clicks; used to check that a card at
        /// its maximum is disabled.
        /// </summary>
        private static bool Interactable(string name) => Commands.Find(name).GetComponent<Button>().interactable;

        [Fact]
        public void MainMenuShowsTheSavedCurrenciesOpensTheUpgradesOnceQuitsAndStartsTheRun()
        {
            // Seeds the three saved currencies before the scene starts, so the menu reads them on
            // load.
            Saved(("Currency_Gold", 500), ("Currency_Crystals", 20), ("Currency_Essence", 3));
            StartScene("MainMenu");
            Assert.Equal(new[] { "500", "20", "3" }, new[] { TextOf("GoldText"), TextOf("CrystalsText"), TextOf("EssenceText") });

            // Two clicks in a row; the log count below proves the second does not open a second
            // panel.
            Do("click UpgradesButton", "click UpgradesButton");
            // Nine card controllers exist while the panel is open, one per permanent upgrade.
            Assert.Equal(9, EngineHost.FindAll<PermanentUpgradeCardController>().Count());
            Assert.Equal(1, EngineHost.Log.Count(l => l.message == "Panel de upgrades abierto"));
            Assert.Equal("Casco Reforzado", TextOf("NameText"));
            Do("click CloseUpgradesButton");
            // Closing destroys the overlay rather than hiding it, so Find returns null.
            Assert.Null(Commands.Find("UpgradesOverlay"));

            // Opened again, the focus and the close button's links are on the new cards, not on the old ones.
            Do("click UpgradesButton");
            Assert.Same(Commands.Find("PurchaseButton"), EventSystem.current.currentSelectedGameObject);
            Assert.Same(Commands.Find("PurchaseButton").GetComponent<Button>(), Commands.Find("CloseUpgradesButton").GetComponent<Button>().navigation.selectOnDown);
            Do("click CloseUpgradesButton");

            // The gold label does not change at the AddCurrency call: it shows 500 until the scene
            // has run, and 550 within one second, so the menu refreshes its labels over time.
            MetaProgressionManager.Instance.AddCurrency(CurrencyType.Gold, 50);
            Assert.Equal("500", TextOf("GoldText"));
            Run(1f);
            Assert.Equal("550", TextOf("GoldText"));

            // Quit is only recorded by the host, so the scene keeps running and the Start button
            // can still be clicked after it.
            Do("click QuitButton");
            Assert.True(EngineHost.QuitRequested);
            Do("click StartButton");
            Assert.True(Logged("Cargando escena de juego: SampleScene"));
            Assert.Equal("SampleScene", EngineHost.CurrentScene);
        }

        [Fact]
        public void AMenuCardBuysItsNextLevelShowsItsMaximumAndRefusesWhenTheGoldHasRunShort()
        {
            // 230 gold is enough for the Dash unlock at 150, then with 80 left for one level of
            // movement speed, but not for the 100 of Casco Reforzado.
            Saved(("Currency_Gold", 230));
            StartScene("MainMenu");
            Do("click UpgradesButton");
            // The currency row starts as a horizontal layout; switching to Grid must swap in a
            // GridLayoutGroup with three columns, one per currency.
            Assert.NotNull(Commands.Find("CurrencyContainer").GetComponent<HorizontalLayoutGroup>());
            Commands.Find("CurrencyContainer").GetComponent<CurrencyContainerLayout>().SetLayoutType(CurrencyContainerLayout.LayoutType.Grid);
            Assert.Equal(3, Commands.Find("CurrencyContainer").GetComponent<GridLayoutGroup>().constraintCount);

            Do("click PurchaseButton#4");
            // 230 - 150 = 80 gold left, and the Dash level saved as 1, its only level.
            Assert.Equal((1, 80), (Pref("UpgradeLevel_Dash_Unlock"), Pref("Currency_Gold")));
            Assert.Equal("Lv 1/1", TextOf("LevelText#4"));
            Assert.Equal("MÁXIMO", TextOf("GoldCostText#4"));
            // At the maximum the cost label reads MÁXIMO and the button is disabled, so no further
            // click can buy past level one.
            Assert.False(Interactable("PurchaseButton#4"));

            // Set up while 230 gold was there, the first card still takes the click: 100 is refused.
            Do("click PurchaseButton#1");
            Assert.True(Logged("No se pudo comprar 'Casco Reforzado'"));
            // The level stays unsaved (-1) and the gold stays at 80: a refused purchase writes
            // nothing.
            Assert.Equal((-1, 80), (Pref("UpgradeLevel_Max_Health"), Pref("Currency_Gold")));

            Do("click PurchaseButton#2");
            // The 80 left buys movement speed level 1 at 80, leaving 0; the card then shows level
            // 1 of 3 and the next level's price of 160, and the gold label already reads 0 without
            // running, unlike after AddCurrency.
            Assert.Equal((1, 0), (Pref("UpgradeLevel_Movement_Speed"), Pref("Currency_Gold")));
            Assert.Equal("Lv 1/3", TextOf("LevelText#2"));
            Assert.Equal("160", TextOf("GoldCostText#2"));
            Assert.Equal("0", TextOf("GoldText"));
        }

        [Fact]
        public void ResetProgressFromTheMenuAndFromTheHangarClearsTheSavedProgress()
        {
            // Saved gold and a bought level, both of which the reset must delete rather than set
            // to zero.
            Saved(("Currency_Gold", 500), ("UpgradeLevel_Dash_Unlock", 1));
            StartScene("MainMenu");

            Do("click ResetProgressButton");
            Assert.Equal((-1, -1), (Pref("Currency_Gold"), Pref("UpgradeLevel_Dash_Unlock")));
            Run(1f);
            // The label reaches 0 only after the scene runs, by the same delayed refresh as in the
            // first test.
            Assert.Equal("0", TextOf("GoldText"));

            // Gold added after the reset gives the hangar's reset something to clear; it again
            // leaves the key deleted, and the hangar's total shows 0 at once.
            MetaProgressionManager.Instance.AddCurrency(CurrencyType.Gold, 300);
            Do("scene Hangar");
            Do("click ResetProgressButton");
            Assert.Equal(-1, Pref("Currency_Gold"));
            Assert.Equal("0", TextOf("TotalCurrencyText"));
            // Nothing can be bought: the focus is on Start Run, which leads down to the menu button, past no old card.
            Assert.Same(Commands.Find("StartRunButton"), EventSystem.current.currentSelectedGameObject);
            Assert.Same(Commands.Find("ReturnToMenuButton").GetComponent<Button>(), Commands.Find("StartRunButton").GetComponent<Button>().navigation.selectOnDown);
        }

        [Fact]
        public void TheHangarShowsTheGoldBuysThroughItsCardsAndLeavesForTheMenuOrTheRun()
        {
            Saved(("Currency_Gold", 200));
            StartScene("Hangar");
            Assert.Equal("200", TextOf("TotalCurrencyText"));
            Assert.Equal(9, EngineHost.FindAll<PermanentUpgradeCardController>().Count());

            // Initialized again, as a manager refreshing its card would, the card still makes one purchase attempt per click.
            EngineHost.FindAll<PermanentUpgradeCardController>().ElementAt(1).Initialize(Play.Assets.PermanentUpgrades[1], Find<HangarUIManager>());
            Do("click PurchaseButton#2");
            Assert.Equal(1, EngineHost.Log.Count(l => l.message.Contains("OnPurchaseAttempt")));
            // 200 - 80 = 120, the same movement speed price as in the menu.
            Assert.Equal(1, Pref("UpgradeLevel_Movement_Speed"));
            Assert.Equal("120", TextOf("TotalCurrencyText"));
            Assert.Equal("Lv 1/3", TextOf("LevelText#2"));

            Do("click ReturnToMenuButton");
            Assert.Equal("MainMenu", EngineHost.CurrentScene);
            // Back from the menu to the hangar, Start Run loads the run scene directly.
            Do("scene Hangar", "click StartRunButton");
            Assert.Equal("SampleScene", EngineHost.CurrentScene);
        }

        [Fact]
        public void TheBoughtUpgradesTakeEffectWhenTheRunStarts()
        {
            // Each key is an upgrade ID read by PlayerStats at the run start; one ID contains a
            // space and one is lower case, and they are used exactly as written.
            Saved(("UpgradeLevel_Max_Health", 2), ("UpgradeLevel_Movement_Speed", 1), ("UpgradeLevel_Machine_Gun_Damage", 1),
                ("UpgradeLevel_Dash_Unlock", 1), ("UpgradeLevel_Plasma_Gun_Unlock", 1), ("UpgradeLevel_Homing Missiles", 1),
                ("UpgradeLevel_Counter_Attack_Unlock", 1), ("UpgradeLevel_Special_Attack_Unlock", 1), ("UpgradeLevel_drone_companion_system", 2));
            StartScene("SampleScene");
            Run(0.1f);

            PlayerStats stats = Find<PlayerStats>();
            // Two health levels raise max health from the base 100 seen in the next test to 140,
            // and current health starts full at the raised maximum.
            Assert.Equal((140f, 140f), (stats.maxHealth, Find<PlayerHealth>().CurrentHealth));
            // One speed level: from the base 10 to 11.
            Assert.Equal(11f, stats.movementSpeed, 3);
            Assert.Equal((4.6f, 6.9f), (System.MathF.Round(stats.machineGunDamage.min, 3), System.MathF.Round(stats.machineGunDamage.max, 3)));
            Assert.True(stats.dashUnlocked && stats.plasmaGunUnlocked && stats.homingMissilesUnlocked && stats.counterAttackUnlocked && stats.specialAttackUnlocked);
            Assert.Equal((true, 2), (stats.droneSystemUnlocked, stats.droneLevel));
            // Dash now starts because the saved unlock was applied.
            Do("press Dash");
            Assert.True(Logged("Dash iniciado"));
        }

        [Fact]
        public void WithNothingBoughtTheRunStartsWithEveryAbilityLocked()
        {
            // Gold and an unknown upgrade key are saved; neither unlocks anything, and the unknown
            // key is ignored.
            Saved(("Currency_Gold", 5000), ("UpgradeLevel_Unknown_Upgrade", 3));
            StartScene("SampleScene");
            Run(0.1f);

            PlayerStats stats = Find<PlayerStats>();
            // The base values with no levels bought: 100 max health and speed 10.
            Assert.Equal((100f, 10f), (stats.maxHealth, stats.movementSpeed));
            Assert.False(stats.dashUnlocked || stats.plasmaGunUnlocked || stats.homingMissilesUnlocked || stats.counterAttackUnlocked || stats.specialAttackUnlocked || stats.droneSystemUnlocked);
            Do("press Dash");
            Assert.False(Logged("Dash iniciado"));
        }

        [Fact]
        public void EachLevelCostsItsOwnPriceAndNothingIsSpentPastTheMaximumOrWithACurrencyShort()
        {
            Saved(("Currency_Gold", 700), ("Currency_Crystals", 5));
            StartScene("MainMenu");
            MetaProgressionManager meta = MetaProgressionManager.Instance;
            // Index 0 is the hull upgrade saved under Max_Health; index 4 is the plasma unlock,
            // which with 300 gold and 5 crystals cannot be bought.
            PermanentUpgradeData hull = Play.Assets.PermanentUpgrades[0], plasma = Play.Assets.PermanentUpgrades[4];

            // Three levels bought from 700 gold leave 100, so together they cost 600.
            Assert.True(meta.TryPurchaseNextLevel(hull) && meta.TryPurchaseNextLevel(hull) && meta.TryPurchaseNextLevel(hull));
            Assert.Equal((3, 100), (meta.GetUpgradeLevel("Max_Health"), meta.LoadCurrency(CurrencyType.Gold)));
            // A fourth attempt is refused at the maximum and changes nothing.
            Assert.False(meta.TryPurchaseNextLevel(hull));
            Assert.True(meta.IsUpgradeMaxLevel(hull));

            // 100 + 200 = 300 gold; the plasma purchase is still refused by both the check and the
            // attempt, and neither currency is spent.
            meta.AddCurrency(CurrencyType.Gold, 200);
            Assert.False(meta.CanPurchaseNextLevel(plasma));
            Assert.False(meta.TryPurchaseNextLevel(plasma));
            Assert.Equal((0, 300, 5), (meta.GetUpgradeLevel("Plasma_Gun_Unlock"), meta.LoadCurrency(CurrencyType.Gold), meta.LoadCurrency(CurrencyType.Crystals)));
        }
    }
}
