using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A run of SampleScene, the player steered by the Move action as a player would.</summary>
    public abstract class RunTest : GameTest
    {
        protected static GameObject Player => GameObject.FindWithTag("Player");
        protected static PlayerHealth Health => Find<PlayerHealth>();
        protected static List<GameObject> Enemies => Find<EnemySpawner>().ActiveEnemies.ToList();
        protected static int Pref(string key) => PlayerPrefs.GetInt(key, 0);

        /// <summary>Runs frames until the condition holds (fails after the given game seconds); a tutorial popup is answered with a key, as a player would.</summary>
        protected static void RunUntil(Func<bool> done, float seconds, string what)
        {
            for (float t = 0f; !done(); t += EngineHost.FrameTime)
            {
                Assert.True(t < seconds, "never: " + what);
                AnswerTutorialPopup();
                EngineHost.Frame();
            }
        }

        /// <summary>Runs until the named wave has come with the spared kinds, every other enemy shot down as it appears.</summary>
        protected static void FastForwardTo(string wave, params string[] spared)
        {
            bool Spared(GameObject e) => spared.Any(kind => e.name.StartsWith(kind));
            RunUntil(() =>
            {
                foreach (GameObject enemy in Enemies.Where(e => !Spared(e))) enemy.GetComponent<EnemyHealth>().TakeDamage(1000f);
                return Logged(wave) && Enemies.Count(Spared) == spared.Length;
            }, 90f, wave);
        }

        /// <summary>For a test that needs the player unshielded: the power-ups about are left alone, a shield wears off.</summary>
        protected static void LeavePowerUps()
        {
            foreach (PowerUpPickup pickup in EngineHost.FindAll<PowerUpPickup>().ToList()) UnityEngine.Object.Destroy(pickup.gameObject);
            RunUntil(() => !Find<PlayerPowerUpManager>().IsShieldActive, 9f, "the shield gone");
        }

        /// <summary>Holds Move towards the point until the ship is there.</summary>
        protected static void SteerTo(float x, float y = -3.5f)
        {
            for (int frames = 0; frames < 120; frames++)
            {
                if (Health.IsDead) return;
                Vector2 to = new Vector2(x, y) - (Vector2)Player.transform.position;
                if (to.magnitude < 0.12f) break;
                Vector2 dir = to.magnitude > 0.3f ? to.normalized : to / 0.3f;
                Do(string.Format(CultureInfo.InvariantCulture, "press Move {0:F3} {1:F3}", dir.x, dir.y));
            }
            Do("release Move");
        }

        /// <summary>Stays under an enemy (the machine gun fires upwards by itself) until it dies.</summary>
        protected static void ShootDown(GameObject enemy, float seconds = 8f)
        {
            for (float t = 0f; enemy != null; t += EngineHost.FrameTime * 4)
            {
                Assert.True(t < seconds, "could not shoot down " + enemy.name);
                if (Mathf.Abs(enemy.transform.position.x - Player.transform.position.x) > 0.15f) SteerTo(enemy.transform.position.x);
                else Run(EngineHost.FrameTime * 4);
            }
        }

        /// <summary>Shoots down the three drones of the first wave as they come.</summary>
        protected static void ShootDownTheFirstWave()
        {
            for (int drones = 0; drones < 3; drones++)
            {
                RunUntil(() => Enemies.Count > 0, 5f, "a drone");
                ShootDown(Enemies[0]);
            }
        }

        /// <summary>Waits beside the enemy (out of the machine gun's line) until it comes down to the ship.</summary>
        protected static void WaitBeside(GameObject enemy)
        {
            SteerTo(enemy.transform.position.x + (enemy.transform.position.x > 5f ? -1.6f : 1.6f));
            RunUntil(() => enemy.transform.position.y < -3.2f, 12f, enemy.name + " coming down");
        }

        /// <summary>Flies into the enemy from the side, too fast for the machine gun to kill it first.</summary>
        protected static void Ram(GameObject enemy) => SteerTo(enemy.transform.position.x, enemy.transform.position.y);
    }
}
