using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Runs of SampleScene longer than a few waves, played as the start plays them.</summary>
    internal static class LongRun
    {
        /// <summary>The tutorial messages answered by Until.</summary>
        public static readonly HashSet<string> Popups = new HashSet<string>();

        /// <summary>Frames until done (false if maxSeconds of game time pass first); a tutorial popup
        /// is answered with a key, as a player does.</summary>
        public static bool Until(Func<bool> done, float maxSeconds, Action eachFrame = null)
        {
            for (float end = Time.time + maxSeconds; Time.time < end && !done();)
            {
                string popup = GameTest.AnswerTutorialPopup();
                if (popup != null) Popups.Add(popup);
                if (eachFrame != null) eachFrame();
                else EngineHost.Frame();
            }
            return done();
        }

        /// <summary>One frame, every enemy of the waves shot down as it comes (the boss is not one of them) and the power-ups they drop left alone.</summary>
        private static void ShootDownTheWaves()
        {
            foreach (GameObject enemy in EnemySpawner.Instance.ActiveEnemies.ToList()) enemy.GetComponent<EnemyHealth>().TakeDamage(1000f);
            foreach (PowerUpPickup pickup in EngineHost.FindAll<PowerUpPickup>().ToList()) UnityEngine.Object.Destroy(pickup.gameObject);
            EngineHost.Frame();
        }

        public static int Count(string name) => EngineHost.SceneObjects().Count(go => go.name == name);

        private static void Input(string line) => Assert.Empty(Play.Commands.Apply(line));

        /// <summary>From the start to the Guardian's fall, played as a player would: it comes after the
        /// first wave cycle; each dive is parried by dashing aside and down just after it starts,
        /// leaving the dash's ghost where the boss aims; after the first parry the ship keeps under it
        /// while it is well above (its machine gun fires upwards by itself) and out of its way
        /// otherwise. atTheFirstParry runs once the boss is stunned by the first parry. Returns the
        /// abilities it used.</summary>
        public static HashSet<string> BeatTheGuardian(Action atTheFirstParry = null)
        {
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<BossController>() != null, 150f, ShootDownTheWaves));
            BossController boss = UnityEngine.Object.FindObjectOfType<BossController>();
            Transform player = UnityEngine.Object.FindObjectOfType<PlayerMovement>().transform;
            var used = new HashSet<string>();
            int read = EngineHost.Log.Count, moving = 0, parries = 0;
            float diveStart = -1f;
            Until(() => GameTest.Logged("Boss sequence complete"), 90f, () =>
            {
                for (; read < EngineHost.Log.Count; read++)
                {
                    string line = EngineHost.Log[read].message;
                    if (line.Contains("for dive")) diveStart = Time.time;
                    if (line.Contains("StunnedByPlayer") && ++parries == 1) atTheFirstParry?.Invoke();
                }
                if (boss == null) { ShootDownTheWaves(); return; }
                foreach (GameObject enemy in EnemySpawner.Instance.ActiveEnemies.ToList()) enemy.GetComponent<EnemyHealth>().TakeDamage(1000f);
                foreach (PowerUpPickup pickup in EngineHost.FindAll<PowerUpPickup>().ToList()) UnityEngine.Object.Destroy(pickup.gameObject);
                used.Add(boss.CurrentlyExecutingAbility?.abilityName);
                Vector3 to = boss.transform.position - player.position;
                if (diveStart >= 0f && Time.time - diveStart >= 0.1f)
                {
                    diveStart = -1f;
                    Input($"press Move {(player.position.x > 0f ? -1 : 1)} -1");
                    Input("press Dash");
                    moving = 2;
                    return;
                }
                int move = parries == 0 ? 0 : to.y > 1.6f ? (Mathf.Abs(to.x) < 0.3f ? 0 : Math.Sign(to.x)) : (Mathf.Abs(to.x) < 1.6f ? -Math.Sign(to.x) : 0);
                if (move == moving) EngineHost.Frame();
                else Input(move == 0 ? "release Move" : $"press Move {move} 0");
                moving = move;
            });
            if (moving != 0) Input("release Move");
            Assert.True(GameTest.Logged("Boss sequence complete"));
            Assert.True(parries > 0);
            return used;
        }
    }

    public class DroneAndBossTests : GameTest
    {
        [Fact]
        public void BoughtDronesOrbitThePlayerLaserTheWavesAndChargeTheLockedOnEnemy()
        {
            Saved(("UpgradeLevel_drone_companion_system", 1));
            StartScene("SampleScene");
            Transform player = Find<PlayerMovement>().transform;

            Assert.True(LongRun.Until(() => Logged("activó láser hacia"), 15f));
            DroneController drone = Assert.Single(EngineHost.FindAll<DroneController>());
            LineRenderer laser = drone.GetComponent<LineRenderer>();
            Assert.True(laser.enabled);
            EnemyHealth target = EngineHost.FindAll<EnemyHealth>().OrderBy(e => Vector3.Distance(e.transform.position, laser.GetPosition(1))).First();
            float health = target.CurrentHealth;
            Vector3 at = drone.transform.position;
            Run(0.2f);
            Assert.True(target == null || target.CurrentHealth < health);
            // It circles the player at its orbit's radius.
            Assert.NotEqual(at, drone.transform.position);
            Assert.InRange(Vector2.Distance(drone.transform.position, player.position), 1.4f, 3.1f);

            // Past the charge's cooldown (8 s into the run), a lock-on on an enemy in reach sends it at that enemy.
            Assert.True(LongRun.Until(() => Time.time > 8.5f && EnemySpawner.Instance.ActiveEnemies.Any(e =>
                e.transform.position.y < 4f && Vector2.Distance(e.transform.position, drone.transform.position) < 7f), 30f));
            Do("press LockOn");
            Assert.True(Logged("Modo de Ataque Directo activado hacia"));
            Transform locked = Find<PlayerMovement>().LockedOnEnemy;
            float distance = Vector2.Distance(drone.transform.position, locked.position);
            Run(0.1f);
            Assert.True(locked == null || Vector2.Distance(drone.transform.position, locked.position) < distance);
            Do("release LockOn");
            Assert.True(LongRun.Until(() => Logged("Regresando a órbita"), 1f));
            // It flies back onto its orbit and goes on along it, with no jump past the return's half-unit tolerance.
            Vector3 last = drone.transform.position;
            float step = 0f;
            LongRun.Until(() => false, 3f, () =>
            {
                EngineHost.Frame();
                step = Mathf.Max(step, Vector3.Distance(last, drone.transform.position));
                last = drone.transform.position;
            });
            Assert.InRange(step, 0f, 0.55f);
        }

        [Fact]
        public void WithoutTheDronePurchaseNoDroneFlies()
        {
            StartScene("SampleScene");
            Run(3f);
            Assert.Empty(EngineHost.FindAll<DroneController>());
            Assert.True(Logged("DroneManager: Sistema no desbloqueado o nivel 0"));
        }

        [Fact]
        public void TheGuardianComesAfterAWaveCycleFightsThroughItsPhasesIsStunnedByAParryAndFalls()
        {
            Saved(("UpgradeLevel_Dash_Unlock", 1), ("UpgradeLevel_Max_Health", 3));
            StartScene("SampleScene");
            LongRun.Popups.Clear();
            bool stunned = false;
            float slowed = 1f, health = 0f;
            int score = 0, charges = 0, flashes = 0;

            HashSet<string> used = LongRun.BeatTheGuardian(() =>
            {
                stunned = Find<Stunnable>().IsCurrentlyStunned;
                slowed = Time.timeScale;
                health = Find<PlayerHealth>().CurrentHealth;
                score = Find<GameManager>().Score;
                // The laser's charge effects last until the boss falls; its flashes half a second.
                charges = LongRun.Count("BossChargeVFX(Clone)");
                flashes = LongRun.Count("BossFlashVFX(Clone)");
            });
            Assert.True(Logged("ciclo de oleadas 1 completado"));
            Assert.True(Logged("Spawning Boss: Guardian"));
            Assert.True(Logged("entered Phase 2") && Logged("entered Phase 3"));
            Assert.Superset(new HashSet<string> { "Láser del Guardián", "Abanico del Guardián", "Picada del Guardián" }, used);
            // Its lasers hurt the ship; the first one brings the counter-attack's tutorial.
            Assert.True(health < Find<PlayerStats>().maxHealth);
            Assert.Contains("¡Usa el DASH para contraatacar!", LongRun.Popups);
            // The parry: the boss stunned, the time slowed down.
            Assert.True(stunned);
            Assert.Equal(0.1f, slowed, 3);
            Assert.True(charges > 0);
            Assert.Equal(0, flashes);

            // Its fall: the score, the experience, the gold, and its effects and health bar gone.
            Assert.True(Find<GameManager>().Score >= score + 500);
            Assert.True(Logged("Ganados 200 XP"));
            Assert.NotNull(Find<CurrencyPickup>());
            Assert.Equal(0, LongRun.Count("BossChargeVFX(Clone)") + LongRun.Count("BossHealthBar(Clone)"));
            // 0.2 s of game time: a fall in a parry's slow motion takes longer in frames.
            Assert.True(LongRun.Until(() => Find<BossController>() == null, 0.2f));
        }

        [Fact]
        public void AStunHoldsTheBossFromItsIdleWaitAndFromTheRestOfItsTellDashes()
        {
            StartScene("SampleScene");
            EnemySpawner.OnWaveCycleCompleted(1);
            Run(0.1f);
            BossController boss = Find<BossController>();
            // Stunned in its first idle wait (1 to 3 s), it casts nothing for the stun's 4 s.
            boss.TriggerStunnedState(4f);
            Assert.False(LongRun.Until(() => boss.CurrentlyExecutingAbility != null, 3.9f));

            // In phase 2, stunned between the dive's two tell dashes: no second dash while stunned.
            boss.Health.TakeDamage(200f);
            Assert.True(LongRun.Until(() => boss.Movement.CurrentState == BossMovement.BossMoveState.Dashing, 40f));
            Assert.True(LongRun.Until(() => boss.Movement.CurrentState != BossMovement.BossMoveState.Dashing, 3f));
            boss.TriggerStunnedState(2f);
            Assert.False(LongRun.Until(() => boss.Movement.CurrentState == BossMovement.BossMoveState.Dashing, 1.5f));
        }

        [Fact]
        public void AStoppedBlinkingReturnLeavesTheBossHittableAndADeflectSpinLeavesItsSpriteAsItWas()
        {
            StartScene("SampleScene");
            EnemySpawner.OnWaveCycleCompleted(1);
            Run(0.1f);
            BossMovement movement = Find<BossMovement>();
            BossHealth health = movement.GetComponent<BossHealth>();
            movement.StartBlinkingReturn(movement.transform.position + Vector3.left * 3f);
            Run(0.1f);
            movement.StartBlinkingReturn(movement.transform.position + Vector3.right * 3f);
            Run(0.1f);
            movement.StopCurrentMovement(false);
            Assert.Equal(LayerMask.NameToLayer("Enemy"), movement.gameObject.layer);
            float before = health.CurrentHealth;
            health.TakeDamage(10f);
            Assert.True(health.CurrentHealth < before);

            Transform sprite = movement.transform.Find("Sprite");
            movement.TriggerDeflectVisual(0.2f);
            Run(0.3f);
            Assert.Equal(0f, Quaternion.Angle(movement.transform.rotation, sprite.rotation), 1);
        }

        [Fact]
        public void TheBobHoldsAManualPauseAndResumesAfterAStunWithoutAJump()
        {
            StartScene("SampleScene");
            // The boss's bob on an object of its own: only a stun or a manual pause stops it.
            var floater = new GameObject("Floater");
            Stunnable stun = floater.AddComponent<Stunnable>();
            BossFloatingAnimation floating = floater.AddComponent<BossFloatingAnimation>();
            Run(0.1f);
            floating.SetFloatingPaused(true);
            float held = floater.transform.position.y;
            Run(0.5f);
            Assert.Equal(held, floater.transform.position.y);
            floating.SetFloatingPaused(false);

            // A stun from where the bob (1.5 cycles a second) crosses its centre to a quarter cycle later.
            Assert.True(LongRun.Until(() => Mathf.Abs(Mathf.Sin(Time.time * 3f * Mathf.PI)) < 0.1f, 1f));
            stun.TriggerStun(1f / 6f);
            held = floater.transform.position.y;
            Assert.True(LongRun.Until(() => !stun.IsCurrentlyStunned, 1f));
            EngineHost.Frame();
            Assert.Equal(held, floater.transform.position.y, 0.05f);
        }

        [Fact]
        public void CyclesDuringTheFightDoNotCountAHeavyHitSkipsAPhaseAndTheLastBossEndsTheSequence()
        {
            StartScene("SampleScene");
            EnemySpawner.OnWaveCycleCompleted(1);
            Run(0.1f);
            BossHealth boss = Assert.Single(EngineHost.FindAll<BossHealth>());
            EnemySpawner.OnWaveCycleCompleted(2);
            Run(0.1f);
            Assert.Single(EngineHost.FindAll<BossHealth>());
            Assert.Single(EngineHost.Log, l => l.message.Contains("Cycles since last boss"));

            boss.TakeDamage(320f);
            Assert.Equal(3, boss.CurrentPhase);
            Assert.False(Logged("entered Phase 2"));
            boss.TakeDamage(200f);
            Assert.True(Logged("Final boss defeated. Boss sequence complete."));
            for (int cycle = 3; cycle < 9; cycle++) EnemySpawner.OnWaveCycleCompleted(cycle);
            Run(0.2f);
            Assert.Empty(EngineHost.FindAll<BossHealth>());
        }
    }
}
