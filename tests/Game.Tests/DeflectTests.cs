/*
 * Plays SampleScene through the shared run helpers and presses Deflect at set moments: to bat a
 * gunner's shot into the nearest enemy, to bat a drone into another drone or off into space, and
 * to check that the deflect window and TimeManager recover from interruptions. Each test steers
 * the ship under its target and waits until the target comes low enough before pressing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DeflectTests : RunTest
    {
        [Fact]
        public void DeflectBatsTheGunnersShotIntoTheNearestEnemyWithAHitStop()
        {
            StartScene("SampleScene");
            ShootDownTheFirstWave();
            // The gunner only appears after the first wave is cleared; this waits up to 20 s for
            // it.
            RunUntil(() => Enemies.Any(e => e.name.StartsWith("Gunner")), 20f, "the gunner");
            SteerTo(1f);
            EnemyProjectile shot = null;
            // Picks a shot in the band -2.6 < y < -2, the height at which this test bats.
            RunUntil(() => (shot = EngineHost.FindAll<EnemyProjectile>().FirstOrDefault(p => p.transform.position.y is < -2f and > -2.6f)) != null, 6f, "a shot coming down");
            // The enemy nearest the shot is the one the batted shot is expected to hit.
            EnemyHealth target = Enemies.Select(e => e.GetComponent<EnemyHealth>()).OrderBy(e => Vector3.Distance(e.transform.position, shot.transform.position)).First();
            float health = target.CurrentHealth;

            Do("press Deflect");
            RunUntil(() => Logged("¡Disparo enemigo bateado!"), 0.3f, "the bat");
            // The bat starts a hit stop, so time is fully frozen right after it.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(LayerMask.NameToLayer("BattedProjectiles"), shot.gameObject.layer);
            RunUntil(() => shot == null, 2f, "the batted shot hitting");
            Assert.Equal(1f, Time.timeScale);
            // The target either dies or loses at least 10 health; the player takes no damage.
            Assert.True(target == null || target.CurrentHealth <= health - 10f);
            Assert.Equal(100f, Health.CurrentHealth);
        }

        [Fact]
        public void ABattedEnemyFliesIntoAnotherEnemyNotIntoItself()
        {
            StartScene("SampleScene");
            SteerTo(8f);
            RunUntil(() => Enemies.Count == 3, 5f, "the first wave");
            // The rightmost drone of the three is batted; the other two are what it can fly into.
            GameObject batted = Enemies.OrderBy(e => e.transform.position.x).Last();
            // Steers 1.1 units to the right of the drone, so that it comes down beside the ship.
            SteerTo(batted.transform.position.x + 1.1f);
            RunUntil(() => batted.transform.position.y < -2.6f, 8f, "the drone coming down");

            Do("press Deflect");
            RunUntil(() => Logged("¡IMPACTO ENEMIGO-A-ENEMIGO!"), 1f, "the batted drone hitting another");
            Assert.True(Logged("¡ENEMIGO BATEADO!</color> Drone(Clone) → Drone(Clone)"));
            Assert.True(Logged("DoHitStop llamado. Duración: 0.16."));
            Run(0.1f);
            // A drone is worth 10 points, so two drones destroyed by the impact give a score of at
            // least 20.
            Assert.True(Find<GameManager>().Score >= 20);
        }

        [Fact]
        public void AWindowCutShortByDeactivationOpensAgainAndAHitStopOutlastingTheSlowMotionEndsAtFullSpeed()
        {
            StartScene("SampleScene");
            var batter = Find<PlayerMineBatter>();
            Do("press Deflect");
            // Turning the batter off and on again ends an open window; afterwards deflect is off
            // and the player's collider is enabled again.
            batter.gameObject.SetActive(false);
            batter.gameObject.SetActive(true);
            Assert.Equal((false, true), (batter.IsDeflectActive, Player.GetComponent<Collider2D>().enabled));
            Do("press Deflect");
            Assert.True(batter.IsDeflectActive);

            // A 0.3 s hit stop started during a 0.5 s slow motion; after 0.5 s both are over and
            // time runs at full speed.
            TimeManager.Instance.DoSlowmotion(0.1f, 0.5f);
            TimeManager.Instance.DoHitStop(0.3f);
            Run(0.5f);
            Assert.Equal((1f, false), (Time.timeScale, TimeManager.Instance.IsSlowMotionActive()));
        }

        [Fact]
        public void ABattedEnemyThatHitsNothingSpinsAwayAtItsSpinSpeed()
        {
            StartScene("SampleScene");
            SteerTo(8f);
            RunUntil(() => Enemies.Count == 3, 5f, "the first wave");
            GameObject batted = Enemies.OrderBy(e => e.transform.position.x).Last();
            // The other drones are killed, so the batted one has nothing to hit.
            foreach (GameObject other in Enemies.Where(e => e != batted)) other.GetComponent<EnemyHealth>().TakeDamage(1000f);
            // Its flight made short enough to end on screen, so the knockback follows.
            Play.Build.Set(batted.GetComponent<EnemyHealth>(), "battedLifetime", 0.1f);
            SteerTo(batted.transform.position.x + 1.1f);
            RunUntil(() => batted.transform.position.y < -2.6f, 8f, "the drone coming down");

            Do("press Deflect");
            RunUntil(() => Logged("Aplicando efecto de alejamiento + spin"), 1f, "the knockback");
            // 0.05 s into the knockback the spin should be between 300 and 720 degrees a second.
            Run(0.05f);
            // 720 degrees a second by default, eased by the knockback's curve.
            Assert.InRange(Mathf.Abs(batted.GetComponent<Rigidbody2D>().angularVelocity), 300f, 720f);
        }
    }
}
