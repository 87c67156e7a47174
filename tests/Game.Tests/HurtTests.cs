/*
 * Plays SampleScene and hurts the player by ramming drones, by gunner shots and by direct
 * TakeDamage calls, then checks health, the health bar, combo loss, blinking and intangibility,
 * the reactive shield, and that the player can still move. Starting health is 100.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HurtTests : RunTest
    {
        [Fact]
        public void ContactsHurtBlinkBreakTheComboAndTheSecondOneEndsTheRun()
        {
            StartScene("SampleScene");
            // Waits for one drone to be shot down, which scores 10, while two are still coming.
            RunUntil(() => Find<GameManager>().Score == 10 && Enemies.Count == 2, 8f, "a drone shot down, two coming");
            GameObject drone = Enemies[0];
            WaitBeside(drone);
            int score = Find<GameManager>().Score;
            Ram(drone);

            Assert.True(Logged("Player collided with Enemy: Drone"));
            // A ram leaves 10 health, which the fill amount shows as 0.1 of a full bar of 100.
            Assert.Equal(10f, Health.CurrentHealth, 3);
            Assert.Equal(0.1f, Play.Commands.Find("PlayerHealthFill").GetComponent<Image>().fillAmount, 3);
            Assert.True(Logged("COMBO ROTO"));
            // Breaking the combo leaves the score as it was.
            Assert.Equal(score, Find<GameManager>().Score);
            Assert.Equal(LayerMask.NameToLayer("PlayerIntangible"), Player.layer);
            var sprite = Player.GetComponent<SpriteRenderer>();
            // Twelve samples 0.05 s apart over 0.6 s; the blink has to show both half and full
            // alpha.
            float[] alphas = Enumerable.Range(0, 12).Select(_ => { Run(0.05f); return sprite.color.a; }).ToArray();
            Assert.Contains(0.5f, alphas);
            Assert.Contains(1f, alphas);

            Run(0.5f);
            // After a total of about 1.1 s the ship is back on the Player layer.
            Assert.Equal(LayerMask.NameToLayer("Player"), Player.layer);
            RunUntil(() => Logged("oleada 2") && Enemies.Count > 0, 16f, "the second wave");
            drone = Enemies[0];
            WaitBeside(drone);
            Ram(drone);
            // The second ram kills the player, and the run ends by returning to MainMenu.
            Assert.True(Logged("Player Died!"));
            RunUntil(() => Logged("GameManager: el jugador ha muerto."), 2f, "the end of the run");
            RunUntil(() => EngineHost.CurrentScene == "MainMenu", 2.5f, "the main menu");
        }

        [Fact]
        public void AShotHurtsAndRaisesTheReactiveShieldThatTakesTheNextOne()
        {
            StartScene("SampleScene");
            var stats = Find<PlayerStats>();
            stats.ApplyUpgrade(EngineHost.Asset<UpgradeData>("Escudo Reactivo", u => { u.isQualitativeUpgrade = true; u.qualitativeUpgradeType = QualitativeUpgrade.ReactiveShield; }));
            // A chance of 1 makes the shield rise on every hit.
            stats.reactiveShieldChance = 1f;
            ShootDownTheFirstWave();
            RunUntil(() => Enemies.Any(e => e.name.StartsWith("Gunner")), 20f, "the gunner");

            // Twice: stand clear at x 1.3 until a shot is at the set height, then step to x 0.3
            // into its path.
            for (int shots = 1; shots <= 2; shots++)
            {
                SteerTo(1.3f);
                RunUntil(() => EngineHost.FindAll<EnemyProjectile>().Any(p => p.transform.position.y is < -1.2f and > -1.8f), 4f, "a shot coming down");
                SteerTo(0.3f);
                Run(0.2f);
            }
            Assert.True(Logged("COMBO ROTO"));
            Assert.True(Logged("¡ESCUDO REACTIVO ACTIVADO! Duración: 3s, Vida: 75"));
            // The first shot takes health from 100 to 90; the second hits the 75-health shield,
            // leaving it 65.
            Assert.True(Logged("Escudo recibió 10 de daño. Salud restante: 65"));
            Assert.Equal(90f, Health.CurrentHealth);
        }

        [Fact]
        public void ASecondShotsKnockbackDuringTheFirstLeavesThePlayerFreeToMove()
        {
            StartScene("SampleScene");
            // Two shots a few frames apart, with the knockback that EnemyProjectile passes on.
            Health.TakeDamage(5f, Vector3.zero, Vector3.down, 1f);
            Run(0.05f);
            Health.TakeDamage(5f, Vector3.zero, Vector3.down, 1f);
            Run(0.3f);

            float x = Player.transform.position.x;
            Do("press Move 1 0", "wait 0.3");
            // After two knockbacks, moving right has to carry the ship more than 1 unit in 0.3 s.
            Assert.True(Player.transform.position.x > x + 1f);
        }
    }
}
