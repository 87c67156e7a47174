using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shots of both sides (Projectile, EnemyProjectile, EnemyStraightProjectile,
    /// EnemyTargetedProjectile, BossLaserProjectile, WingProjectile) through the scripts that fire,
    /// bat, catch and take them.
    /// </summary>
    public class ProjectileHitTests : GameTest
    {
        private static void Set(object target, string field, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// The stand-in's AddComponent recurses without end on BossHealth and BossController, which
        /// require each other (Unity adds both): BossHealth goes on first by itself, and adding
        /// BossController then brings the rest.
        /// </summary>
        private static BossHealth AddBossHealth(GameObject go)
        {
            var health = (BossHealth)System.Activator.CreateInstance(typeof(BossHealth), true);
            health.Attach(go);
            go.components.Add(health);
            Engine.ComponentAdded(health);
            go.AddComponent<BossController>();
            return health;
        }

        private static int Layer(string name) => LayerMask.NameToLayer(name);

        private static void MakeCamera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 0f, -10f);
        }

        /// <summary>The player's body and the scripts PlayerHealth needs (the rest it adds itself).</summary>
        private static GameObject MakePlayer(Vector3 position)
        {
            var player = new GameObject("Player") { tag = "Player", layer = Layer("Player") };
            player.transform.position = position;
            player.AddComponent<CircleCollider2D>();
            Rigidbody2D body = player.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            // Unity's loader leaves a serialized UnityEvent non-null; the stand-in's does not.
            player.AddComponent<PlayerHealth>().OnPlayerDeath = new UnityEvent();
            return player;
        }

        /// <summary>An enemy as a prefab would hold it: its collider and body, 100 health.</summary>
        private static EnemyHealth MakeEnemy(string name, Vector3 position)
        {
            var enemy = new GameObject(name) { tag = "Enemy", layer = Layer("Enemy") };
            enemy.transform.position = position;
            enemy.AddComponent<CircleCollider2D>();
            enemy.AddComponent<Rigidbody2D>().gravityScale = 0f;
            EnemyHealth health = enemy.AddComponent<EnemyHealth>();
            Set(health, "maxHealth", 100f);
            return health;
        }

        /// <summary>A shot prefab: a small trigger on a kinematic body, on its layer and tag.</summary>
        private static GameObject ShotPrefab<T>(string name, string layer, string tag) where T : MonoBehaviour
        {
            return EngineHost.Prefab(name, go =>
            {
                go.layer = Layer(layer);
                go.tag = tag;
                CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
                collider.isTrigger = true;
                collider.radius = 0.2f;
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                go.AddComponent<T>();
            });
        }

        private static Quaternion Facing(Vector2 direction) => Quaternion.LookRotation(Vector3.forward, direction);

        private static int Alive<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

        [Fact]
        public void AStraightShotFromEnemyShootingHurtsThePlayerOnceAndIsGone()
        {
            GameObject shot = ShotPrefab<EnemyStraightProjectile>("StraightShot", "EnemyProjectile", "EnemyProjectile");
            PlayerHealth player = null;
            EngineHost.Build(() =>
            {
                player = MakePlayer(new Vector3(0f, -3f, 0f)).GetComponent<PlayerHealth>();
                var shooter = new GameObject("Shooter");
                shooter.transform.position = new Vector3(0f, 3f, 0f);
                var firePoint = new GameObject("FirePoint").transform;
                firePoint.SetParent(shooter.transform, false);
                firePoint.rotation = Facing(Vector2.down);
                EnemyShooting shooting = shooter.AddComponent<EnemyShooting>();
                Set(shooting, "projectilePrefab", shot);
                Set(shooting, "firePoint", firePoint);
                Set(shooting, "fireRate", 0.25f);
            });

            // First shot at 0.5 s, 6 units at 8 per second; the next one leaves at 4.5 s.
            Run(2f);

            Assert.Equal(90f, player.CurrentHealth, 3);
            Assert.Equal(0, Alive<EnemyStraightProjectile>());
        }

        [Fact]
        public void ATargetedShotAimsAtThePlayerWhateverItsFirePointFaces()
        {
            GameObject shot = ShotPrefab<EnemyTargetedProjectile>("TargetedShot", "EnemyProjectile", "EnemyProjectile");
            PlayerHealth player = null;
            MultiProjectileShooter shooter = null;
            EngineHost.Build(() =>
            {
                player = MakePlayer(new Vector3(-2f, -3f, 0f)).GetComponent<PlayerHealth>();
                var enemy = new GameObject("Turret");
                enemy.transform.position = new Vector3(4f, 3f, 0f);
                shooter = enemy.AddComponent<MultiProjectileShooter>();
                Set(shooter, "projectilePrefabs", new List<GameObject> { shot });
                Set(shooter, "initialDelay", 0.1f);
            });

            // The turret's own transform is its fire point, facing up, away from the player.
            while (Alive<EnemyTargetedProjectile>() == 0) EngineHost.Frame();
            shooter.enabled = false;
            Run(2f);

            Assert.Equal(90f, player.CurrentHealth, 3);
            Assert.Equal(0, Alive<EnemyTargetedProjectile>());
        }

        [Fact]
        public void AnEnemyShotGivenSpeedAndDamageHurtsThePlayerOnceThoughItTouchesTwoOfItsColliders()
        {
            GameObject shotPrefab = ShotPrefab<EnemyProjectile>("OldShot", "EnemyProjectile", "EnemyProjectile");
            PlayerHealth player = null;
            EngineHost.Build(() =>
            {
                GameObject go = MakePlayer(new Vector3(0f, -3f, 0f));
                player = go.GetComponent<PlayerHealth>();
                // A hull of two shapes: the shot enters both in the same step.
                go.AddComponent<CapsuleCollider2D>().size = new Vector2(1f, 1f);
            });
            Run(0.1f);

            // As BossHealth sends its deflected shot: turned towards the player, then Initialize.
            GameObject shot = Object.Instantiate(shotPrefab, new Vector3(0f, 1f, 0f), Facing(Vector2.down));
            shot.GetComponent<EnemyProjectile>().Initialize(10f, 25f, 0f);
            Run(1f);

            Assert.Equal(75f, player.CurrentHealth, 3);
            Assert.True(shot == null);
        }

        [Fact]
        public void TheShieldTakesAnEnemyShotsDamageAndThePlayerNone()
        {
            GameObject shotPrefab = ShotPrefab<EnemyStraightProjectile>("StraightShot", "EnemyProjectile", "EnemyProjectile");
            GameObject shieldPrefab = EngineHost.Prefab("Shield", go =>
            {
                go.AddComponent<CircleCollider2D>().radius = 1.2f;
                go.GetComponent<CircleCollider2D>().isTrigger = true;
                go.AddComponent<ShieldController>();
            });
            PowerUpData shieldData = EngineHost.Asset<PowerUpData>("ShieldPowerUp", d =>
            {
                d.powerUpType = PowerUpType.Shield;
                d.duration = 0f;
                d.shieldMaxHealth = 100f;
            });
            PlayerHealth player = null;
            EngineHost.Build(() =>
            {
                GameObject go = MakePlayer(new Vector3(0f, -3f, 0f));
                player = go.GetComponent<PlayerHealth>();
                Set(go.AddComponent<PlayerPowerUpManager>(), "shieldPrefab", shieldPrefab);
            });
            Run(0.1f);
            player.GetComponent<PlayerPowerUpManager>().ApplyPowerUp(shieldData);

            Object.Instantiate(shotPrefab, new Vector3(0f, 1f, 0f), Facing(Vector2.down));
            Run(1f);

            Assert.Single(EngineHost.Log, l => l.message.Contains("Escudo recibió 10 de daño. Salud restante: 90"));
            Assert.Equal(100f, player.CurrentHealth, 3);
            Assert.Equal(0, Alive<EnemyStraightProjectile>());
        }

        /// <summary>
        /// The run scene's pieces for batting: the camera, the spawner with one enemy at (0, 3), and
        /// the player at (0, -3) with its movement, input, batter and the DeflectTrigger child.
        /// </summary>
        private static (GameObject player, EnemyHealth enemy) BuildBattingScene()
        {
            GameObject enemyPrefab = EngineHost.Prefab("Enemy", go =>
            {
                go.tag = "Enemy";
                go.layer = Layer("Enemy");
                go.AddComponent<CircleCollider2D>();
                go.AddComponent<Rigidbody2D>().gravityScale = 0f;
                Set(go.AddComponent<EnemyHealth>(), "maxHealth", 100f);
            });
            WaveData wave = EngineHost.Asset<WaveData>("OneEnemy", w => w.spawnActions.Add(new SpawnAction
            {
                enemyPrefab = enemyPrefab,
                delayBeforeAction = 0f,
                overrideSpawnPosition = true,
                specificSpawnPosition = new Vector3(0f, 3f, 0f),
            }));
            GameObject player = null;
            EngineHost.Build(() =>
            {
                MakeCamera();
                EnemySpawner spawner = new GameObject("EnemySpawner").AddComponent<EnemySpawner>();
                Set(spawner, "waves", new List<WaveData> { wave });
                Set(spawner, "initialDelay", 0f);
                Set(spawner, "timeBetweenActions", 0f);

                player = MakePlayer(new Vector3(0f, -3f, 0f));
                player.AddComponent<PlayerInput>();
                player.AddComponent<PlayerMovement>();
                var deflect = new GameObject("DeflectTrigger") { layer = Layer("Player") };
                deflect.transform.SetParent(player.transform, false);
                CircleCollider2D reach = deflect.AddComponent<CircleCollider2D>();
                reach.isTrigger = true;
                reach.radius = 1f;
                deflect.AddComponent<DeflectTrigger>();
                Set(player.AddComponent<PlayerMineBatter>(), "deflectTriggerObject", deflect);
            });
            Run(0.2f);
            EnemyHealth enemy = Object.FindObjectOfType<EnemyHealth>();
            Assert.NotNull(enemy);
            return (player, enemy);
        }

        [Fact]
        public void ADeflectedEnemyShotFliesToTheEnemyAndHurtsIt()
        {
            GameObject shotPrefab = ShotPrefab<EnemyProjectile>("OldShot", "EnemyProjectile", "EnemyProjectile");
            (GameObject player, EnemyHealth enemy) = BuildBattingScene();

            // Coming at the player from the right, 4 units per second: inside the reach after 0.2 s.
            GameObject shot = Object.Instantiate(shotPrefab, new Vector3(2f, -3f, 0f), Facing(Vector2.left));
            shot.GetComponent<EnemyProjectile>().Initialize(4f, 10f, 0f);
            Run(0.1f);
            Assert.True(EngineHost.Press("Deflect"));
            Run(0.2f);

            Assert.True(shot.GetComponent<EnemyProjectile>().hasBeenBatted);
            Assert.Equal(Layer("BattedProjectiles"), shot.layer);
            Run(1f);

            Assert.Equal(90f, enemy.CurrentHealth, 3);
            Assert.Equal(100f, player.GetComponent<PlayerHealth>().CurrentHealth, 3);
            Assert.True(shot == null);
        }

        [Fact]
        public void APlasmaShotFromPlayerShootingHurtsTheEnemyAbove()
        {
            GameObject plasma = EngineHost.Prefab("Plasma", go =>
            {
                go.layer = Layer("PlayerProjectile");
                go.tag = "PlayerPlasma";
                CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
                collider.isTrigger = true;
                collider.radius = 0.3f;
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                Set(go.AddComponent<Projectile>(), "hitLayers", (LayerMask)(1 << Layer("Enemy")));
            });
            GameObject player = null;
            EnemyHealth enemy = null;
            EngineHost.Build(() =>
            {
                MakeCamera();
                player = MakePlayer(new Vector3(0f, -3f, 0f));
                player.AddComponent<PlayerInput>();
                PlayerShooting shooting = player.AddComponent<PlayerShooting>();
                var firePoint = new GameObject("PlasmaFirePoint").transform;
                firePoint.SetParent(player.transform, false);
                firePoint.localPosition = new Vector3(0f, 0.6f, 0f);
                Set(shooting, "plasmaGunFirePoint", firePoint);
                Set(shooting, "plasmaProjectilePrefab", plasma);
                enemy = MakeEnemy("Enemy", new Vector3(0f, 3f, 0f));
            });
            // As the plasma gun upgrade leaves it at the start of a run.
            player.GetComponent<PlayerStats>().plasmaGunUnlocked = true;
            Run(2.1f);
            Assert.True(Logged("Plasma Cargado!"));

            Assert.True(EngineHost.Press("Fire"));
            Run(0.6f);

            // PlasmaGunDamage is 18 to 22.
            Assert.InRange(enemy.CurrentHealth, 78f, 82f);
            Assert.Equal(0, Alive<Projectile>());
        }

        [Fact]
        public void ABossInADeflectingStateSendsThePlasmaBackAtThePlayer()
        {
            GameObject plasmaPrefab = EngineHost.Prefab("Plasma", go =>
            {
                go.layer = Layer("PlayerProjectile");
                go.tag = "PlayerPlasma";
                go.AddComponent<CircleCollider2D>().isTrigger = true;
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                Set(go.AddComponent<Projectile>(), "hitLayers", (LayerMask)(1 << Layer("Enemy")));
            });
            GameObject laserPrefab = ShotPrefab<BossLaserProjectile>("BossLaser", "BossProjectile", "EnemyProjectile");
            PlayerHealth player = null;
            BossHealth boss = null;
            EngineHost.Build(() =>
            {
                MakeCamera();
                player = MakePlayer(new Vector3(0f, -3f, 0f)).GetComponent<PlayerHealth>();
                var bossObject = new GameObject("Boss") { tag = "Enemy", layer = Layer("Enemy") };
                bossObject.transform.position = new Vector3(0f, 3f, 0f);
                bossObject.AddComponent<CircleCollider2D>();
                bossObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
                boss = AddBossHealth(bossObject);
                Set(boss, "deflectedProjectilePrefab", laserPrefab);
            });
            // Past BossHealth's deflection cooldown (0.5 s from the start).
            Run(0.6f);
            float bossHealth = boss.CurrentHealth;

            GameObject plasma = Object.Instantiate(plasmaPrefab, new Vector3(boss.transform.position.x, -2f, 0f), Quaternion.identity);
            plasma.GetComponent<Projectile>().SetDamage(20f);
            Run(2f);

            Assert.True(plasma == null);
            Assert.Equal(bossHealth, boss.CurrentHealth);
            // The return shot carries BossHealth's deflectedProjectileDamage, 20.
            Assert.Equal(80f, player.CurrentHealth, 3);
            Assert.Equal(0, Alive<BossLaserProjectile>());
        }

        [Fact]
        public void AHomingBossLaserCurvesOntoThePlayer()
        {
            GameObject laserPrefab = ShotPrefab<BossLaserProjectile>("BossLaser", "BossProjectile", "EnemyProjectile");
            PlayerHealth player = null;
            Transform boss = null;
            EngineHost.Build(() =>
            {
                player = MakePlayer(new Vector3(3f, -3f, 0f)).GetComponent<PlayerHealth>();
                boss = new GameObject("Boss").transform;
                boss.position = new Vector3(0f, 4f, 0f);
            });
            Run(0.1f);

            // As LaserBeamAbility fires it: straight down, 3 units to the player's left, but homing.
            GameObject laser = Object.Instantiate(laserPrefab, new Vector3(0f, 3f, 0f), Facing(Vector2.down));
            laser.GetComponent<BossLaserProjectile>().Initialize(boss, 8f, 12f, true, 120f, player.transform, false);
            Run(2f);

            Assert.Equal(88f, player.CurrentHealth, 3);
            Assert.True(laser == null);
        }

        [Fact]
        public void ABattedLaserHurtsTheEnemyButOneBornOfADeflectionCannotBeBatted()
        {
            GameObject laserPrefab = ShotPrefab<BossLaserProjectile>("BossLaser", "BossProjectile", "EnemyProjectile");
            PlayerHealth player = null;
            EnemyHealth enemy = null;
            EngineHost.Build(() =>
            {
                player = MakePlayer(new Vector3(0f, -3f, 0f)).GetComponent<PlayerHealth>();
                enemy = MakeEnemy("Boss", new Vector3(3f, 3f, 0f));
            });
            Run(0.1f);

            BossLaserProjectile batted = Object.Instantiate(laserPrefab, new Vector3(0f, -1f, 0f), Facing(Vector2.down)).GetComponent<BossLaserProjectile>();
            batted.Initialize(enemy.transform, 5f, 15f, false, 0f, null, false);
            batted.Bat(enemy.transform);
            Run(1f);

            Assert.Equal(85f, enemy.CurrentHealth, 3);
            Assert.Equal(100f, player.CurrentHealth, 3);

            BossLaserProjectile deflected = Object.Instantiate(laserPrefab, new Vector3(0f, -1f, 0f), Facing(Vector2.down)).GetComponent<BossLaserProjectile>();
            deflected.Initialize(enemy.transform, 5f, 15f, false, 0f, null, isDeflected: true);
            Assert.True(deflected.hasBeenBatted);
            deflected.Bat(enemy.transform);
            Run(1f);

            Assert.Equal(85f, enemy.CurrentHealth, 3);
            Assert.Equal(85f, player.CurrentHealth, 3);
        }

        [Fact]
        public void TheGhostCatchingABossLaserSendsBothWingsThatLodgeAndFinishTogether()
        {
            GameObject wingPrefab = EngineHost.Prefab("Wing", go =>
            {
                go.layer = Layer("PlayerProjectile");
                CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
                collider.isTrigger = true;
                collider.radius = 0.2f;
                go.AddComponent<WingProjectile>();
            });
            GameObject laserPrefab = ShotPrefab<BossLaserProjectile>("BossLaser", "BossProjectile", "EnemyProjectile");
            GameObject player = null;
            EnemyHealth boss = null;
            EngineHost.Build(() =>
            {
                player = MakePlayer(new Vector3(0f, -3f, 0f));
                PlayerCounterAttack counter = player.GetComponent<PlayerCounterAttack>();
                counter.wingProjectilePrefab = wingPrefab;
                counter.launchBothWingsOnSingleIntercept = true;
                boss = MakeEnemy("Boss", new Vector3(0f, 3f, 0f));

                // The dash ghost left behind at (0, 0).
                var ghost = new GameObject("Ghost") { layer = Layer("PlayerGhostActive") };
                ghost.AddComponent<CircleCollider2D>().isTrigger = true;
                Set(ghost.AddComponent<GhostCollider>(), "bossProjectileInterceptLayers", (LayerMask)(1 << Layer("BossProjectile")));
            });
            player.GetComponent<PlayerStats>().counterAttackUnlocked = true;
            Run(0.1f);

            GameObject laser = Object.Instantiate(laserPrefab, new Vector3(0f, 1.5f, 0f), Facing(Vector2.down));
            laser.GetComponent<BossLaserProjectile>().Initialize(boss.transform, 5f, 10f, false, 0f, null, false);
            // The counter slows time (TimeManager), so the wings take a while.
            for (int frame = 0; frame < 600 && !Logged("Ejecutando FINISHER sobre Boss"); frame++) EngineHost.Frame();

            Assert.True(Logged("Ala 1 encajada en Boss."));
            Assert.True(Logged("Ala 2 encajada en Boss."));
            Assert.True(Logged("Ejecutando FINISHER sobre Boss"));
            Assert.Equal(2, Alive<WingProjectile>());
            Assert.All(Object.FindObjectsOfType<WingProjectile>(), w => Assert.True(Vector3.Distance(w.transform.position, boss.transform.position) <= 0.5f));
            // Each wing's impact: PlayerCounterAttack.wingImpactDamage, 15.
            Assert.Equal(70f, boss.CurrentHealth, 3);
            // The laser met the first wing on its way down.
            Assert.True(laser == null);

            // Lodged wings only turn for the finisher's spin.
            Transform wing = Object.FindObjectOfType<WingProjectile>().transform;
            float angle = wing.eulerAngles.z;
            Run(0.2f);
            Assert.NotEqual(angle, wing.eulerAngles.z, 1);

            Run(2f);
            Assert.True(Logged("Finisher on Boss complete. Destroying 2 wings."));
            Assert.Equal(0, Alive<WingProjectile>());
        }
    }
}
