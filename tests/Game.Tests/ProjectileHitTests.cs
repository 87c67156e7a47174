/*
 * Builds small scenes by hand to check how shots from both sides move and deal damage. Helpers
 * create a camera, a player with PlayerHealth, enemies with 100 health, and trigger prefabs for
 * shots; private fields are set by name with Play.Build.Set. Each test then spawns a shot or lets
 * a shooter fire one, runs the frames, and checks health lost, shots destroyed and velocities. The
 * player starts at 100 health, so every expected health value is 100 minus the damage of the hits
 * that landed.
 */
using System.Collections.Generic;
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
        /// <summary>
        /// Returns -1 for an unknown layer name, so the layer names used here must exist in the
        /// project's layer settings.
        /// </summary>
        private static int Layer(string name) => LayerMask.NameToLayer(name);

        private static void MakeCamera()
        {
            // The MainCamera tag is what lets Camera.main find this camera. It sits at z = -10,
            // looking at the z = 0 plane where the play happens.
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
            // Gravity is set to zero so the dynamic body stays where the test put it.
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
            // All enemy damage checks count from this value, for example 100 − 15 = 85 after one
            // batted laser.
            Play.Build.Set(health, "maxHealth", 100f);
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
                // A trigger collider reports overlaps but does not push anything. A kinematic body
                // is moved only by the shot's own script, and gives the trigger a body so contacts
                // are reported.
                collider.isTrigger = true;
                collider.radius = 0.2f;
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                go.AddComponent<T>();
            });
        }

        /// <summary>
        /// LookRotation with forward set to +z turns the object so its transform.up points along
        /// direction. Facing(Vector2.down) therefore aims a shot straight down.
        /// </summary>
        private static Quaternion Facing(Vector2 direction) => Quaternion.LookRotation(Vector3.forward, direction);

        /// <summary>
        /// Counts only live instances, so a shot destroyed on impact makes this drop back to 0.
        /// </summary>
        private static int Alive<T>() where T : Object => Object.FindObjectsOfType<T>().Length;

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
                Play.Build.Set(shooter, "projectilePrefabs", new List<GameObject> { shot });
                Play.Build.Set(shooter, "initialDelay", 0.1f);
            });

            // The turret's own transform is its fire point, facing up, away from the player.
            while (Alive<EnemyTargetedProjectile>() == 0) EngineHost.Frame();
            shooter.enabled = false;
            Run(2f);

            // The shot left from (4, 3) while the fire point faced up, and the player at (-2, -3)
            // still lost 10 health. That shows the shot turned toward the player.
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
            // Lets the built player run for a moment before the shot is spawned.
            Run(0.1f);

            // As BossHealth sends its deflected shot: turned towards the player, then Initialize.
            GameObject shot = Object.Instantiate(shotPrefab, new Vector3(0f, 1f, 0f), Facing(Vector2.down));
            // The shot starts 4 units above the player and moves down at speed 10, so it arrives
            // in about 0.4 s, well inside the 1 s run. It deals 25 damage.
            shot.GetComponent<EnemyProjectile>().Initialize(10f, 25f, 0f);
            Run(1f);

            // Getting 75 and not 50 shows that the circle and the capsule together took a single
            // 25-point hit, after which the shot was destroyed.
            Assert.Equal(75f, player.CurrentHealth, 3);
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
                // Projectile is given hitLayers set to the Enemy layer only, so the player's own
                // collider is not a target.
                Play.Build.Set(go.AddComponent<Projectile>(), "hitLayers", (LayerMask)(1 << Layer("Enemy")));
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
                Play.Build.Set(shooting, "plasmaGunFirePoint", firePoint);
                Play.Build.Set(shooting, "plasmaProjectilePrefab", plasma);
                enemy = MakeEnemy("Enemy", new Vector3(0f, 3f, 0f));
            });
            // As the plasma gun upgrade leaves it at the start of a run.
            player.GetComponent<PlayerStats>().plasmaGunUnlocked = true;
            // Waits 2.1 s so the plasma charge completes and logs "Plasma Cargado!" before Fire is
            // pressed. Press returns true only if an action took the input.
            Run(2.1f);
            Assert.True(Logged("Plasma Cargado!"));

            Assert.True(EngineHost.Press("Fire"));
            Run(0.6f);

            // PlasmaGunDamage is 18 to 22.
            Assert.InRange(enemy.CurrentHealth, 78f, 82f);
            // Checks that the plasma shot was used up by the hit and no Projectile is left in the
            // scene.
            Assert.Equal(0, Alive<Projectile>());
        }

        [Fact]
        public void AMachineGunBulletWithABounceLeftGlancesOffAWall()
        {
            GameObject bulletPrefab = ShotPrefab<MachineGunProjectile>("Bullet", "PlayerProjectile", "Untagged");
            EngineHost.Build(() =>
            {
                MakeCamera();
                var wall = new GameObject("Wall") { tag = "Environment", layer = Layer("Enemy") };
                wall.transform.position = new Vector3(3f, 0f, 0f);
                wall.AddComponent<CapsuleCollider2D>().size = new Vector2(1f, 8f);
            });
            Run(0.1f);

            // Up and to the right into the wall's left face: it goes on up, to the left.
            GameObject bullet = Object.Instantiate(bulletPrefab, Vector3.zero, Quaternion.identity);
            // Starts the bullet at (10, 10) with one bounce. The wall's left face is at x = 2.5,
            // so the bullet's 0.2 radius reaches it after about 0.23 s. Reflecting off a vertical
            // face flips x and keeps y, which gives (-10, 10).
            bullet.GetComponent<MachineGunProjectile>().Initialize(5f, 0f, null, 1 << Layer("Enemy"), new Vector2(10f, 10f), 1);
            Run(0.4f);

            Vector2 velocity = bullet.GetComponent<Rigidbody2D>().linearVelocity;
            Assert.Equal(-10f, velocity.x, 3);
            Assert.Equal(10f, velocity.y, 3);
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
                Play.Build.Set(go.AddComponent<Projectile>(), "hitLayers", (LayerMask)(1 << Layer("Enemy")));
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
                boss = bossObject.AddComponent<BossHealth>();
                Play.Build.Set(boss, "deflectedProjectilePrefab", laserPrefab);
            });
            // Past BossHealth's deflection cooldown (0.5 s from the start).
            Run(0.6f);
            // Stores the boss's health here so the test can show afterwards that the deflected
            // plasma did it no harm.
            float bossHealth = boss.CurrentHealth;

            // The plasma is spawned between the player and the boss, at the boss's x position, and
            // gets 20 damage.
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

            // The player loses 12 health, which shows the laser curved onto the player and hit
            // once before being destroyed.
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
            // Bat is called right after Initialize, before any frame runs, so the laser never
            // travels toward the player. It hits the enemy at (3, 3) for 15 damage.
            batted.Initialize(enemy.transform, 5f, 15f, false, 0f, null, false);
            batted.Bat(enemy.transform);
            Run(1f);

            Assert.Equal(85f, enemy.CurrentHealth, 3);
            Assert.Equal(100f, player.CurrentHealth, 3);

            BossLaserProjectile deflected = Object.Instantiate(laserPrefab, new Vector3(0f, -1f, 0f), Facing(Vector2.down)).GetComponent<BossLaserProjectile>();
            // A laser created as a deflection reports hasBeenBatted as soon as it starts. The Bat
            // call that follows has no effect, so the laser carries on down into the player, 2
            // units below, for 15 damage.
            deflected.Initialize(enemy.transform, 5f, 15f, false, 0f, null, isDeflected: true);
            Assert.True(deflected.hasBeenBatted);
            deflected.Bat(enemy.transform);
            Run(1f);

            Assert.Equal(85f, enemy.CurrentHealth, 3);
            Assert.Equal(85f, player.CurrentHealth, 3);
        }

    }
}
