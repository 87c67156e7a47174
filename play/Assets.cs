// The start's data assets, as the project's .asset files would hold them, each in its plainest
// form with a few entries; art and sounds are blank placeholders. Built once per session.
using System.Collections.Generic;
using UnityEngine;

namespace Play
{
    public static partial class Assets
    {
        /// <summary>
        /// Shared blank art that the upgrade builders copy into every icon and that the cut-enemy
        /// halves also use. It stays null until Load has run.
        /// </summary>
        public static Sprite BlankSprite;
        public static AudioClip BlankClip;
        public static List<PermanentUpgradeData> PermanentUpgrades;

        /// <summary>Makes every asset anew (after an engine reset).</summary>
        public static void Load()
        {
            // The blank sprite has to exist before the upgrade list is built, because Upgrade
            // copies BlankSprite into each icon. Building the list first would leave every icon
            // null.
            BlankSprite = Sprite.Create("Blank", new Vector2(1f, 1f));
            BlankClip = AudioClip.Create("Blank", 0.5f);
            // The entries keep this order on purpose: index 0 must be the reinforced hull, since
            // the plate and anchor at the end of Load are set on PermanentUpgrades[0]. This list
            // is also the one handed to the menu scenes as allPermanentUpgrades.
            PermanentUpgrades = new List<PermanentUpgradeData>
            {
                StatUpgrade("Max_Health", "Casco Reforzado", StatType.MaxHealth, 20f, false, "+20 de vida máxima", 100, 200, 300),
                StatUpgrade("Movement_Speed", "Propulsores", StatType.MovementSpeed, 0.1f, true, "+10% de velocidad", 80, 160, 240),
                StatUpgrade("Machine_Gun_Damage", "Munición Pesada", StatType.MachineGunDamage, 0.15f, true, "+15% de daño de ametralladora", 120, 240, 360),
                AbilityUpgrade("Dash_Unlock", "Dash", AbilityType.Dash, "Desbloquea el dash", Cost(150)),
                AbilityUpgrade("Plasma_Gun_Unlock", "Cañón de Plasma", AbilityType.PlasmaGun, "Desbloquea el disparo cargado de plasma", Cost(200, crystals: 10)),
                AbilityUpgrade("Homing Missiles", "Misiles Teledirigidos", AbilityType.HomingMissiles, "Desbloquea los misiles teledirigidos", Cost(250, crystals: 15)),
                AbilityUpgrade("Counter_Attack_Unlock", "Contraataque de Alas", AbilityType.CounterAttack, "Desbloquea el contraataque de alas", Cost(300, essence: 5)),
                AbilityUpgrade("Special_Attack_Unlock", "Ataque Especial", AbilityType.SpecialAttack, "Desbloquea el corte especial", Cost(300, essence: 10)),
                DroneUpgrade(),
            };
            // Resources/HomingMissiles.asset: the homing-missile upgrade, as HomingMissileDebugger loads it.
            EngineHost.RegisterResource("HomingMissiles", PermanentUpgrades.Find(u => u.upgradeID == "Homing Missiles"));
            // The reinforced hull shows a plate on the player's HullAnchor (PlayerVisualAttachments).
            PermanentUpgrades[0].visualAttachmentPrefab = EngineHost.Prefab("HullPlate", p => p.AddComponent<SpriteRenderer>().sprite = BlankSprite);
            // This anchor name pairs with the plate prefab set on the line above. Both go on index
            // 0, which is Max_Health only while it stays first in the list.
            PermanentUpgrades[0].anchorPointName = "HullAnchor";
        }

        /// <summary>
        /// Builds a price from up to three currencies and leaves out any amount that is zero or
        /// negative. For example, Cost(200, crystals: 10) stores Gold 200 and Crystals 10 and has
        /// no Essence entry at all, while Cost(0) stores nothing.
        /// </summary>
        public static CurrencyCollection Cost(int gold, int crystals = 0, int essence = 0)
        {
            var cost = new CurrencyCollection();
            if (gold > 0) cost.SetAmount(CurrencyType.Gold, gold);
            if (crystals > 0) cost.SetAmount(CurrencyType.Crystals, crystals);
            if (essence > 0) cost.SetAmount(CurrencyType.Essence, essence);
            return cost;
        }

        /// <summary>A permanent upgrade's asset: its id, card texts, blank icon and type, then what fill adds.</summary>
        private static PermanentUpgradeData Upgrade(string id, string name, string description, PermanentUpgradeType type, System.Action<PermanentUpgradeData> fill) =>
            EngineHost.Asset<PermanentUpgradeData>(id, u =>
            {
                // Upgrade sets the id, texts, icon and type before calling fill. The callback can
                // therefore add levels to an asset whose identity is already complete.
                u.upgradeID = id;
                u.upgradeName = name;
                u.description = description;
                u.icon = BlankSprite;
                u.upgradeType = type;
                // fill runs last, so anything it sets overrides the common fields above.
                fill(u);
            });

        /// <summary>
        /// Each number in goldPerLevel becomes one level with a gold-only price. Every level
        /// carries the same effectValue, stat and text. Max_Health with 100, 200, 300 gives levels
        /// 1, 2 and 3 costing 100, 200 and 300 gold, each with effectValue 20.
        /// </summary>
        private static PermanentUpgradeData StatUpgrade(string id, string name, StatType stat, float value, bool multiplier, string description, params int[] goldPerLevel) =>
            Upgrade(id, name, description, PermanentUpgradeType.StatBoost, u =>
            {
                u.statToAffect = stat;
                u.isMultiplier = multiplier;
                // Levels are numbered from 1, so index i holds level i + 1.
                for (int i = 0; i < goldPerLevel.Length; i++)
                    u.levels.Add(new UpgradeLevel { level = i + 1, cost = Cost(goldPerLevel[i]), effectValue = value, statToAffect = stat, isMultiplier = multiplier, levelDescription = description });
            });

        /// <summary>
        /// An ability unlock always has exactly one level, level 1, bought at the given cost.
        /// </summary>
        private static PermanentUpgradeData AbilityUpgrade(string id, string name, AbilityType ability, string description, CurrencyCollection cost) =>
            Upgrade(id, name, description, PermanentUpgradeType.AbilityUnlock, u =>
            {
                u.abilityToUnlock = ability;
                u.levels.Add(new UpgradeLevel { level = 1, cost = cost, levelUpgradeType = PermanentUpgradeType.AbilityUnlock, abilityToUnlock = ability, levelDescription = description });
            });

        /// <summary>The drone companion system: its level is the number of the drone level (PlayerStats.ApplyDroneSystemUpgrade).</summary>
        private static PermanentUpgradeData DroneUpgrade() =>
            Upgrade("drone_companion_system", "Drones Compañeros", "Drones que orbitan y atacan con láser", PermanentUpgradeType.AbilityUnlock, u =>
            {
                u.abilityToUnlock = AbilityType.DroneCompanion;
                // Level n costs 200·n gold and 5·n crystals and carries effectValue n. Level 3,
                // for example, costs 600 gold and 15 crystals with effectValue 3.
                for (int level = 1; level <= 4; level++)
                    u.levels.Add(new UpgradeLevel { level = level, cost = Cost(200 * level, crystals: 5 * level), levelUpgradeType = PermanentUpgradeType.AbilityUnlock, abilityToUnlock = AbilityType.DroneCompanion, effectValue = level, levelDescription = $"Drones nivel {level}" });
            });
    }
}
