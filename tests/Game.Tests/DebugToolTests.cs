/*
 * Presses the debug keys and runs the debug menu items in MainMenu and SampleScene, then checks
 * saved currencies, UI texts and report log lines. Currencies are read straight from PlayerPrefs,
 * and each report is found as the last log message that holds its heading.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DebugToolTests : GameTest
    {
        /// <summary>
        /// Enumerable.Last with a predicate throws if no message matches, so a missing report fails
        /// the test at this point.
        /// </summary>
        private static string LastLog(string fragment) => EngineHost.Log.Last(l => l.message.Contains(fragment)).message;

        /// <summary>
        /// A key that has not been saved reads as 0.
        /// </summary>
        private static (int gold, int crystals, int essence) Currencies() =>
            (PlayerPrefs.GetInt("Currency_Gold", 0), PlayerPrefs.GetInt("Currency_Crystals", 0), PlayerPrefs.GetInt("Currency_Essence", 0));

        [Fact]
        public void TheMenusCurrencyKeysAndUpgradeDebuggerChangeAndReportTheSavedProgress()
        {
            StartScene("MainMenu");
            Do("key F2");
            // From an empty save, F2 adds 100 gold, 10 crystals and 1 essence.
            Assert.Equal((100, 10, 1), Currencies());
            Do("key F1");
            Assert.Contains("💰100 💎10 🌟1", LastLog("Como CurrencyCollection"));

            // The menu item adds 1000/50/10 on top of that, giving 1100/60/11; the wait lets
            // GoldText update.
            Do("menu UpgradeSystemDebugger Add Test Currencies", "wait 1.1");
            Assert.Equal((1100, 60, 11), Currencies());
            Assert.Equal("1100", TextOf("GoldText"));
            Do("menu UpgradeSystemDebugger Run Full Diagnostic");
            Assert.Contains("✅ 9 upgrades configurados en la lista", LastLog("DIAGNÓSTICO DEL SISTEMA DE UPGRADES"));

            Do("key F3");
            // F3 sets all three currencies back to 0.
            Assert.Equal((0, 0, 0), Currencies());
            Do("menu UpgradeSystemDebugger RESET ALL PROGRESS");
            Assert.True(Logged("Todo el progreso ha sido reseteado"));
        }

        [Fact]
        public void TheRunsDroneAndMissileKeysAndTheProgressionAndSkillTreeMenusDoWhatTheyName()
        {
            StartScene("SampleScene");
            Run(0.5f);
            Do("key Alpha3");
            // Alpha3 asks for two drones and Alpha4 for three.
            Assert.Equal(2, EngineHost.FindAll<DroneController>().Count());
            Do("key Alpha4");
            Assert.Equal(3, EngineHost.FindAll<DroneController>().Count());
            // The middle drone lost, a refresh puts its replacement in the freed place, not on the third.
            Object.Destroy(EngineHost.FindAll<DroneController>().Single(d => d.DroneIndex == 1).gameObject);
            Do("wait 0.1", "key R");
            Assert.Contains("Drone 2 spawneado en ángulo -45°", LastLog("spawneado en ángulo"));
            Do("key Alpha1");
            // Alpha1 leaves a single drone, which the later report counts as "Drones activos: 1".
            Assert.Single(EngineHost.FindAll<DroneController>());
            Do("key R", "key D");
            Assert.True(Logged("Drones refrescados manualmente!"));
            string report = LastLog("DIAGNÓSTICO DE SISTEMA DE DRONES");
            Assert.Contains("Drones activos: 1", report);
            Assert.Contains("✅ Asset encontrado: drone_companion_system", report);

            Do("key H");
            Assert.Contains("homingMissilesUnlocked: False", LastLog("DIAGNÓSTICO DE HOMING MISSILES"));
            // U unlocks homing missiles, which the earlier H report showed as False, and M fires a
            // test shot.
            Do("key U", "key M");
            Assert.True(Find<PlayerStats>().homingMissilesUnlocked);
            Assert.True(Logged("Test Fire ejecutado!"));

            Do("menu Player Add 100 XP", "menu Player Add 1 Skill Point");
            // 100 XP takes the player from level 1 to level 2.
            Assert.Equal("LVL 2", TextOf("LevelText"));
            Assert.Equal(2, Find<PlayerProgression>().AvailableSkillPoints);
            Do("menu Player Log Skill Tree State", "menu Player Validate All Nodes", "menu Player Reset Progression");
            Assert.True(Logged("Skill Points: 2, Level: 2"));
            Assert.True(Logged("Validación completada"));
            // Reset Progression puts the level text back to LVL 1.
            Assert.Equal("LVL 1", TextOf("LevelText"));
        }
    }
}
