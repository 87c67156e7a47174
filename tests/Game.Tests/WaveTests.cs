/*
 * Plays SampleScene to check enemy waves. One test plays a whole spawner cycle and checks which
 * enemy kinds move and which shots appear. Another checks a tracer's aiming effect in a hand-built
 * scene, and a third checks enemies that leave without rewards. A shared RunTest base supplies
 * SteerTo, RunUntil, Enemies and Health, and a static spawner event reports when cycles complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WaveTests : RunTest
    {
        [Fact]
        public void ACycleRunsEveryWaveEachKindMovesAndShootsAndThePlannedWaveIsHarder()
        {
            StartScene("SampleScene");
            SteerTo(7.5f);
            int cycles = 0;
            // The handler copies the cycle number the static event passes in. It is removed in the
            // finally block so that it does not outlive this test.
            Action<int> counted = n => cycles = n;
            EnemySpawner.OnWaveCycleCompleted += counted;
            var spawned = new Dictionary<GameObject, (Vector3 at, float time)>();
            var moved = new HashSet<string>();
            var shots = new HashSet<string>();
            try
            {
                // An untouchable player who lets every enemy live 8 s, then kills it.
                RunUntil(() =>
                {
                    // Keeps the player invulnerable whenever no shield is up, so enemy fire cannot
                    // end the run before the cycle is complete.
                    if (!Find<PlayerPowerUpManager>().IsShieldActive) Health.SetInvulnerable(true);
                    foreach (GameObject enemy in Enemies)
                    {
                        // The first sighting of each enemy records its position and time. Moving
                        // more than 1 unit from there counts its kind as moving, and after 8 s it
                        // is given 1000 damage.
                        if (!spawned.TryGetValue(enemy, out var first)) spawned[enemy] = first = (enemy.transform.position, Time.time);
                        if (Vector3.Distance(first.at, enemy.transform.position) > 1f) moved.Add(enemy.name.Replace("(Clone)", ""));
                        if (Time.time - first.time > 8f) enemy.GetComponent<EnemyHealth>().TakeDamage(1000f);
                    }
                    // Every live enemy shot and mine is recorded by its type name, to see which
                    // projectile kinds the cycle produced.
                    foreach (MonoBehaviour shot in EngineHost.FindAll<EnemyProjectile>().Cast<MonoBehaviour>().Concat(EngineHost.FindAll<HomingMine>()))
                        shots.Add(shot.GetType().Name);
                    return cycles == 1;
                }, 200f, "a whole cycle of waves");
            }
            finally { EnemySpawner.OnWaveCycleCompleted -= counted; }

            Assert.True(Logged("EnemySpawner: oleada 5 (Oleada de Élite) con 3 acciones."));
            Assert.True(Logged("EnemySpawner: oleada 6 planificada"));
            Assert.True(Logged("EnemySpawner: ciclo de oleadas 1 completado."));
            Assert.Equal(new[] { "DiveBomber", "Drifter", "Drone", "Gunner", "MineLayer", "MirrorWeaver", "Patroller", "Swarmer", "Tracer", "Weaver", "ZigZagger" },
                moved.OrderBy(n => n));
            Assert.Equal(new[] { "EnemyStraightProjectile", "EnemyTargetedProjectile", "HomingMine" }, shots.OrderBy(n => n));
            Assert.Contains(EngineHost.Log, l => l.message.Contains("inicializado en Nivel de Dificultad 0"));
            // After the planned wave is logged, nothing may be set up at difficulty level 0 again,
            // which shows the planned wave runs harder.
            Assert.DoesNotContain(EngineHost.Log.SkipWhile(l => !l.message.Contains("planificada")), l => l.message.Contains("inicializado en Nivel de Dificultad 0"));
        }

        [Fact]
        public void ATracersAimingEffectGrowsToItsMaximumIntensityAndNoFurther()
        {
            GameObject effect = EngineHost.Prefab("AimingIntensity", go => go.AddComponent<ParticleSystem>());
            TracerMovement tracer = null;
            EngineHost.Build(() =>
            {
                Play.Build.MainCamera();
                new GameObject("Player") { tag = "Player" }.transform.position = new Vector3(0f, -3.5f, 0f);
                var enemy = new GameObject("Tracer");
                enemy.transform.position = new Vector3(0f, 6f, 0f);
                enemy.AddComponent<LineRenderer>();
                tracer = Play.Build.Set(enemy.AddComponent<TracerMovement>(), "aimingIntensityVFX", effect);
            });
            float most = 0f;
            RunUntil(() =>
            {
                ParticleSystem aiming = Find<ParticleSystem>();
                if (aiming != null) most = Mathf.Max(most, aiming.emission.rateOverTime.constant);
                return tracer.GetCurrentState() == TracerMovement.TracerState.PreFiring;
            }, 5f, "the tracer's aim");
            // The prefab's rate of 10, up to twice that (maxIntensityMultiplier) at the end of the aim.
            Assert.InRange(most, 18f, 20f);

            // At its next aim the player is destroyed while the laser shows: the laser stops following, with no error.
            RunUntil(() => tracer.GetCurrentState() == TracerMovement.TracerState.Aiming && tracer.GetComponent<LineRenderer>().enabled, 10f, "the next aim");
            UnityEngine.Object.Destroy(GameObject.FindWithTag("Player"));
            Run(0.1f);
            // Destroying the player while the aiming line shows must not cause any exception in
            // the log.
            Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
        }

        [Fact]
        public void EnemiesLeavingTheScreenGoWithoutRewardsAndTheNextWaveComes()
        {
            StartScene("SampleScene");
            SteerTo(8f);
            RunUntil(() => Logged("oleada 2"), 16f, "the second wave");
            // Enemies that leave the screen bring neither score nor a reward log, and the second
            // wave still comes within 16 s.
            Assert.Equal(0, Find<GameManager>().Score);
            Assert.False(Logged("Recompensa otorgada"));
        }
    }
}
