/*
 * Drives the in-run menus of SampleScene through Do commands and reads their texts. The menus
 * covered are the skill tree with its branches, nodes and skill points, level-ups from XP and an
 * upgrade card, and the pause menu's store, whose prices come out of the saved gold in
 * PlayerPrefs. Each test checks that opening a menu stops time and takes input away from Move, and
 * that closing it gives both back.
 */
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>In SampleScene: the skill tree, levelling up, the pause menu and its store.</summary>
    public class RunMenuTests : GameTest
    {
        /// <summary>
        /// Writes the given saved pairs before the scene loads, so the run starts with them already
        /// in effect. It then runs 0.1 s so the scene's objects exist before the PlayerStats
        /// lookup.
        /// </summary>
        private PlayerStats StartRun(params (string, int)[] saved)
        {
            Saved(saved);
            StartScene("SampleScene");
            Run(0.1f);
            return Find<PlayerStats>();
        }

        [Fact]
        public void TheSkillTreeStopsTimeShowsTheBranchesBuysANodeWithASkillPointAndClosesOnCancel()
        {
            PlayerStats stats = StartRun();
            // 100 XP is enough for one level and one skill point, which the tree's header then
            // shows.
            Find<PlayerProgression>().AddXP(100);

            Do("press OpenSkillTree");
            Assert.Equal(0f, Time.timeScale);
            // While the tree is open, no live Move action takes the press, which is reported back
            // as a line beginning with "?".
            Assert.Equal("? press Move 1 0: no live action 'Move' took it", Do("press Move 1 0").Single());
            Assert.Equal("Skill Points: 1", TextOf("SkillPointsText"));
            Assert.Equal(new[] { "CORE", "MOVILIDAD", "SUPERVIVENCIA", "ASALTO", "PLASMA", "ESPECIAL" },
                Enumerable.Range(1, 6).Select(i => TextOf("BranchTabLabel#" + i)));
            Assert.Equal(("Casco Ligero", "Cañones Afinados"), (TextOf("NodeName#1"), TextOf("NodeName#2")));

            Do("click SkillNode(Clone)#1", "click PurchaseNodeButton");
            // Buying the first CORE node spends the only point and raises maxHealth to 120. The
            // second node is then refused, leaving machine-gun damage at 4.
            Assert.Equal(120f, stats.maxHealth);
            Assert.Equal("Skill Points: 0", TextOf("SkillPointsText"));
            Assert.Equal("COMPRADO", TextOf("PurchaseNodeButtonLabel"));

            // With no points left, the next node is refused.
            Do("click SkillNode(Clone)#2", "click PurchaseNodeButton");
            Assert.Equal("NO DISPONIBLE", TextOf("PurchaseNodeButtonLabel"));
            Assert.Equal(4f, stats.machineGunDamage.min);

            Do("click BranchTab(Clone)#3");
            Assert.Equal(("Blindaje Total", "2"), (TextOf("NodeName"), TextOf("SkillPointCost")));

            Do("press Cancel");
            Assert.Equal(1f, Time.timeScale);
            Assert.Null(Commands.Find("SkillTreePanel"));
            Assert.Empty(Do("press Move 1 0"));
        }

        [Fact]
        public void ANodeNeedsItsPrerequisiteItsLevelAndItsPoints()
        {
            PlayerStats stats = StartRun();
            Find<PlayerProgression>().AddSkillPoints(4);
            SkillTreeManager tree = SkillTreeManager.Instance;

            // Dash is refused until thrusters are bought, because it needs them first. Once it is
            // owned, a second purchase is refused too.
            Assert.False(tree.TryPurchaseNode("mobility_dash"));
            Assert.False(tree.TryPurchaseNode("survival_armour"));
            Assert.True(tree.TryPurchaseNode("mobility_thrusters"));
            Assert.True(tree.TryPurchaseNode("mobility_dash"));
            Assert.False(tree.TryPurchaseNode("mobility_dash"));

            Assert.Equal(12f, stats.movementSpeed, 3);
            Assert.True(stats.dashUnlocked);
            // Of the 4 points added, thrusters and dash together used 2. Movement speed is 12
            // after them.
            Assert.Equal(2, Find<PlayerProgression>().AvailableSkillPoints);
        }

        [Fact]
        public void XpFillsLevelsAndGivesSkillPointsAndADealtCardAppliesItsUpgrade()
        {
            PlayerStats stats = StartRun();
            PlayerProgression progression = Find<PlayerProgression>();

            progression.AddXP(230);
            // With 230 XP, 100 goes to reach level 2 and 120 to reach level 3, leaving 10 toward
            // the next 144. Each level costs 1.2 times the one before, and gives one skill point.
            Assert.Equal((3, 10, 144, 2), (progression.CurrentLevel, progression.CurrentXP, progression.XpToNextLevel, progression.AvailableSkillPoints));
            Assert.Equal("LVL 3", TextOf("LevelText"));

            // Nothing in the game deals the level-up cards: the panel stays hidden. Dealt here as a
            // dealer would (the choice shown, time stopped), the chosen card applies its upgrade.
            Assert.Null(Commands.Find("LevelUpPanel"));
            UpgradeData faster = EngineHost.Asset<UpgradeData>("Faster", u => { u.upgradeName = "Motores"; u.statToAffect = StatType.MovementSpeed; u.value = 0.5f; u.isMultiplier = true; });
            EngineHost.FindAll<GameObject>().First(go => go.name == "LevelUpPanel").SetActive(true);
            Find<UpgradeCardController>().Initialize(faster, Find<LevelUpUIManager>());
            Time.timeScale = 0f;

            Assert.Equal("Motores", TextOf("CardNameText"));
            Do("click SelectCardButton");
            // A multiplier of 0.5 gives a speed of 15, which fits a speed of 10 raised by half.
            // Choosing the card closes the panel and sets the time scale back to 1.
            Assert.Equal(15f, stats.movementSpeed, 3);
            Assert.Null(Commands.Find("LevelUpPanel"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void PauseStopsTimeAndInputAndItsStoreChargesOnceAppliesOnlyThePurchaseAndDescribesItsItems()
        {
            PlayerStats stats = StartRun(("Currency_Gold", 230), ("UpgradeLevel_Max_Health", 1));

            Do("press Pause");
            Assert.Equal(0f, Time.timeScale);
            Assert.NotEmpty(Do("press Move 1 0"));
            Assert.Equal(9, EngineHost.FindAll<StoreItemUI>().Count());
            Assert.Equal(("Dash", "150"), (TextOf("ItemNameText#4"), TextOf("PriceText#4")));

            // Each purchase is paid once and applies only itself: the saved health boost isn't applied again.
            Do("click StoreItem(Clone)#2");
            // Item 2 costs 230 − 150 = 80 gold and raises speed to 11. maxHealth stays at 120, so
            // the saved health level is not applied a second time.
            Assert.Equal((150, 11f, 120f), (PlayerPrefs.GetInt("Currency_Gold", 0), stats.movementSpeed, stats.maxHealth));
            Do("click StoreItem(Clone)#4");
            // The Dash item costs exactly the remaining 150, so the purchase saves its level and
            // leaves 0 gold.
            Assert.Equal((1, 0), (PlayerPrefs.GetInt("UpgradeLevel_Dash_Unlock", 0), PlayerPrefs.GetInt("Currency_Gold", 0)));
            Assert.Equal((true, 11f, 120f), (stats.dashUnlocked, stats.movementSpeed, stats.maxHealth));

            // The plasma gun costs 200: its item can't be bought.
            Do("click StoreItem(Clone)#5");
            Assert.Equal((0, 0), (PlayerPrefs.GetInt("UpgradeLevel_Plasma_Gun_Unlock", 0), PlayerPrefs.GetInt("Currency_Gold", 0)));

            Do("click ResumeButton");
            Assert.Equal(1f, Time.timeScale);
            Assert.Null(Commands.Find("StoreContainer"));
            Assert.Empty(Do("press Move 1 0"));

            Do("press Pause", "pointer enter StoreItem(Clone)#5 960 540");
            Assert.Equal("Desbloquea el disparo cargado de plasma", TextOf("DescriptionText"));
            Do("pointer exit StoreItem(Clone)#5 960 540");
            Assert.Null(Commands.Find("DescriptionPanel"));

            // The pause key resumes too, and pauses again.
            Do("press Pause");
            Assert.Equal((1f, null), (Time.timeScale, Commands.Find("StoreContainer")));
            // Both presses come in one Do. Move is not blocked right after resuming, and the
            // second Pause leaves the menu open for the MainMenu click.
            Assert.Empty(Do("press Move 1 0", "press Pause"));
            Do("click MainMenuButton");
            // Leaving for the main menu also resets the time scale to 1.
            Assert.Equal(("MainMenu", 1f), (EngineHost.CurrentScene, Time.timeScale));
        }

        [Fact]
        public void TheStoreScrollsTheSelectedItemIntoView()
        {
            StartRun();
            Do("press Pause");
            Transform content = Commands.Find("Content").transform;
            // The grid's layout (not computed by the stand-in): one column of 100-high cells from the top.
            for (int i = 0; i < content.childCount; i++) content.GetChild(i).localPosition = new Vector3(0f, -50f - 100f * i, 0f);

            EventSystem.current.SetSelectedGameObject(content.GetChild(5).gameObject);
            Run(0.05f);
            // Selecting child 5, centred at -550, scrolls the content to 300.
            Assert.Equal(300f, content.localPosition.y, 3);

            EventSystem.current.SetSelectedGameObject(content.GetChild(4).gameObject);
            Run(0.05f);
            // Child 4, centred at -450, is already in view at that scroll, so the content stays
            // where it is.
            Assert.Equal(300f, content.localPosition.y, 3);

            EventSystem.current.SetSelectedGameObject(content.GetChild(0).gameObject);
            Run(0.05f);
            // Selecting child 0 scrolls the content back to the top.
            Assert.Equal(0f, content.localPosition.y, 3);
        }
    }
}
