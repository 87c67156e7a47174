/*
 * Builds small scenes by hand with EngineHost.Build to test the level-up card choice and the
 * visuals of permanent upgrades. BuildChoice wires a panel, a card and its button into the fields
 * the manager and the card read. BuildPlayerWithArmour creates the meta manager before the player,
 * so the purchase that follows is recorded by it. The tests then run a frame or two and check the
 * panel, the time scale, the anchor's children and the log.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The level-up card choice and the permanent upgrades' visuals, through the player's own scripts
    /// (PlayerStats, PlayerHealth, UpgradeCardController).
    /// </summary>
    public class PlayerUpgradeTests : GameTest
    {
        /// <summary>A level-up panel holding one card whose button is set in the inspector.</summary>
        private static (GameObject panel, UpgradeCardController card, GameObject button) BuildChoice(LevelUpUIManager manager)
        {
            var panel = new GameObject("LevelUpPanel");
            Play.Build.Set(manager, "levelUpPanel", panel);
            var cardObject = new GameObject("UpgradeCard");
            cardObject.transform.SetParent(panel.transform, false);
            UpgradeCardController card = cardObject.AddComponent<UpgradeCardController>();
            var button = new GameObject("SelectButton");
            button.transform.SetParent(cardObject.transform, false);
            Play.Build.Set(card, "selectButton", button.AddComponent<Button>());
            return (panel, card, button);
        }

        [Fact]
        public void WithoutAPlayerTheChoiceStillClosesAndSaysWhy()
        {
            // An upgrade asset affecting movement speed, so applying it needs a PlayerStats, which
            // this scene does not have.
            UpgradeData faster = EngineHost.Asset<UpgradeData>("Faster", u => u.statToAffect = StatType.MovementSpeed);
            LevelUpUIManager manager = null;
            (GameObject panel, UpgradeCardController card, GameObject button) choice = default;
            EngineHost.Build(() =>
            {
                manager = new GameObject("LevelUpUI").AddComponent<LevelUpUIManager>();
                choice = BuildChoice(manager);
            });
            // Runs 0.1 s so the built objects are started before the card is initialized.
            Run(0.1f);
            choice.card.Initialize(faster, manager);
            // Time scale 0, as during a level-up pause; the click must still reach the button, and
            // the choice must restore 1.
            Time.timeScale = 0f;

            Assert.True(EngineHost.Click(choice.button));

            // The absent PlayerStats is reported as an error, yet the panel still closes and time
            // resumes.
            Assert.Contains(EngineHost.Log, l => l.type == LogType.Error && l.message.Contains("no se encontró PlayerStats"));
            Assert.False(choice.panel.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// The player as the run scene holds it, with a "WingAnchor" child and every permanent upgrade
        /// listed on PlayerStats; the armour piece bought (an upgrade without levels).
        /// </summary>
        private static (GameObject player, Transform anchor) BuildPlayerWithArmour()
        {
            // A prefab with a sprite, to be cloned onto the anchor.
            GameObject armourPiece = EngineHost.Prefab("ArmourPiece", go => go.AddComponent<SpriteRenderer>());
            // An upgrade without levels that unlocks Dash and carries the prefab and the anchor
            // name given to the player's child below.
            PermanentUpgradeData armour = EngineHost.Asset<PermanentUpgradeData>("Armour", u =>
            {
                u.upgradeID = "wing_armour";
                u.upgradeName = "Blindaje de alas";
                u.upgradeType = PermanentUpgradeType.AbilityUnlock;
                u.abilityToUnlock = AbilityType.Dash;
                u.visualAttachmentPrefab = armourPiece;
                u.anchorPointName = "WingAnchor";
            });
            GameObject player = null;
            Transform anchor = null;
            EngineHost.Build(() =>
            {
                // The meta manager is made first, so MetaProgressionManager.Instance exists for
                // the purchase below.
                new GameObject("Meta").AddComponent<MetaProgressionManager>();
                player = new GameObject("Player");
                player.AddComponent<CircleCollider2D>();
                player.AddComponent<PlayerVisualAttachments>();
                player.AddComponent<PlayerHealth>();
                // The stats list holds only the armour, so only it can be applied.
                Play.Build.Set(player.GetComponent<PlayerStats>(), "allPermanentUpgrades", new List<PermanentUpgradeData> { armour });
                anchor = new GameObject("WingAnchor").transform;
                anchor.SetParent(player.transform, false);
                anchor.localPosition = new Vector3(0.5f, -0.25f, 0f);
            });
            // Bought after the build but before the first Run, so the saved level is there when
            // the scene first runs.
            MetaProgressionManager.Instance.PurchaseUpgrade(armour);
            return (player, anchor);
        }

        [Fact]
        public void ABoughtUpgradesVisualSitsOnItsAnchorUntilThePlayerDies()
        {
            (GameObject player, Transform anchor) = BuildPlayerWithArmour();
            Run(0.1f);

            Assert.True(player.GetComponent<PlayerStats>().dashUnlocked);
            Assert.Equal(1, anchor.childCount);
            Transform piece = anchor.GetChild(0);
            Assert.Equal("ArmourPiece(Clone)", piece.name);
            // With the player at the origin, the piece's world position equals the anchor's local
            // (0.5, -0.25), so it sits exactly on the anchor.
            Assert.Equal(new Vector3(0.5f, -0.25f, 0f), piece.position);

            // Lethal damage; one frame lets the removal of the piece take effect.
            player.GetComponent<PlayerHealth>().TakeDamage(1000f);
            EngineHost.Frame();

            // The death sequence is still playing (the player is there), but the piece is gone.
            Assert.True(player != null);
            Assert.True(player.GetComponent<PlayerHealth>().IsDead);
            Assert.Equal(0, anchor.childCount);
        }

        [Fact]
        public void ReapplyingTheUpgradesAfterAStorePurchaseKeepsOnePiecePerAnchor()
        {
            (GameObject player, Transform anchor) = BuildPlayerWithArmour();
            Run(0.1f);

            // What StoreItemUI does after each purchase.
            player.GetComponent<PlayerStats>().ApplyPermanentUpgrades();
            player.GetComponent<PlayerStats>().ApplyPermanentUpgrades();
            EngineHost.Frame();

            Assert.Equal(1, anchor.childCount);
            Assert.Equal("ArmourPiece(Clone)", anchor.GetChild(0).name);
        }
    }
}
