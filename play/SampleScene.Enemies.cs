// The start's SampleScene: the enemies (their data, prefabs and shots, one prefab per kind of movement) and the
// waves of the spawner and the difficulty director.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// Enemies builds the shared prefabs, then each kind of enemy, then hands the full list to
        /// the director and the waves to the spawner.
        /// </summary>
        static void Enemies(Parts parts)
        {
            // The health bar, shots and cut piece are built once and shared by every enemy made
            // below.
            GameObject healthBar = WorldHealthBarPrefab("EnemyHealthBar");
            GameObject shot = EnemyShotPrefab("EnemyShot", false);
            GameObject aimedShot = EnemyShotPrefab("EnemyAimedShot", true);
            // The heavy shot is aimed, slower (5 instead of the default 8) and hits harder (20
            // instead of 10).
            GameObject heavyShot = EnemyShotPrefab("EnemyHeavyShot", true, 5f, 20f);
            GameObject cut = CutPiecePrefab();
            var all = new List<EnemyData>();
            // Enemy makes the data asset and the prefab, stores the prefab back into the data, and
            // records the data for the director and the prefab in parts.EnemyPrefabs. It returns
            // the prefab for use in the waves.
            GameObject Enemy(string name, EnemyType type, int threatCost, float health, System.Action<GameObject> behaviour)
            {
                EnemyData data = EnemyAsset(name, type, threatCost, health);
                // The prefab is assigned to the data after the asset exists, because EnemyPrefab
                // needs that same data for its EnemyHealth.
                data.enemyPrefab = EnemyPrefab(name, data, healthBar, cut, behaviour);
                all.Add(data);
                parts.EnemyPrefabs.Add(data.enemyPrefab);
                return data.enemyPrefab;
            }

            GameObject drone = Enemy("Drone", EnemyType.Basic, 10, 10f, enemy =>
                Set(enemy.AddComponent<EnemyMovement>(), "downwardSpeed", 1.5f));
            GameObject gunner = Enemy("Gunner", EnemyType.Elite, 20, 20f, enemy =>
            {
                Set(enemy.AddComponent<EnemyMovement>(), "downwardSpeed", 1f);
                // The fire point sits 0.5 below the centre, turned 180 degrees so its up points
                // down the screen. The gunner fires at a rate of 0.5 after an initial delay of 1.
                Set(enemy.AddComponent<EnemyShooting>(), "projectilePrefab", shot, "firePoint", FirePoint(enemy, -0.5f, 180f), "fireRate", 0.5f, "initialDelay", 1f);
            });
            GameObject weaver = Enemy("Weaver", EnemyType.Basic, 10, 10f, enemy =>
                Set(enemy.AddComponent<SineWaveMovement>(), "verticalSpeed", 1.5f, "amplitude", 1.5f));
            GameObject mirrorWeaver = Enemy("MirrorWeaver", EnemyType.Basic, 10, 10f, enemy =>
                Set(enemy.AddComponent<MirroredSineWaveMovement>(), "verticalSpeed", 1.5f, "amplitude", 1.5f));
            GameObject zigZagger = Enemy("ZigZagger", EnemyType.Basic, 10, 10f, enemy =>
                Set(enemy.AddComponent<ZigZagMovement>(), "verticalSpeed", 1.5f, "horizontalSpeed", 2f));
            // A rock that drifts down, spinning; it goes once off screen.
            GameObject drifter = Enemy("Drifter", EnemyType.Basic, 5, 15f, enemy =>
            {
                // The Drifter has 15 health and the cheapest threat cost of 5.
                Set(enemy.AddComponent<FloatingMovement>(), "descendSpeed", 1f);
                Set(Obj("Rock", enemy.transform).AddComponent<RotateContinuously>(), "rotationSpeed", 120f);
                Set(enemy.AddComponent<DestroyOffScreen>(), "offScreenMargin", 0.2f);
            });
            GameObject swarmer = Enemy("Swarmer", EnemyType.Flying, 5, 5f, enemy =>
            {
                Set(enemy.AddComponent<SwarmMovement>(), "speed", 2.5f);
                // The shadow child gets LockRotation.
                Obj("Shadow", enemy.transform).AddComponent<LockRotation>();
                // No margin is set here, unlike the Drifter's 0.2, so DestroyOffScreen keeps its
                // own.
                enemy.AddComponent<DestroyOffScreen>();
            });
            GameObject diveBomber = Enemy("DiveBomber", EnemyType.Flying, 15, 15f, enemy =>
            {
                var rotator = enemy.AddComponent<SmoothRotationController>();
                var mover = enemy.AddComponent<SmoothMovementController>();
                // DiveBombMovement is handed the rotator and mover made just above. The Patroller
                // adds the same pair without wiring them to anything.
                Set(enemy.AddComponent<DiveBombMovement>(), "explicitSmoothRotator", rotator, "explicitSmoothMover", mover, "diveSpeed", 8f);
            });
            GameObject patroller = Enemy("Patroller", EnemyType.Elite, 25, 30f, enemy =>
            {
                enemy.AddComponent<SmoothMovementController>();
                enemy.AddComponent<SmoothRotationController>();
                enemy.AddComponent<PatrolEnemyMovement>();
                // This fire point is 0.5 above the centre with no turn, so its up points up the
                // screen. The Patroller fires both the aimed and the heavy shot.
                Set(enemy.AddComponent<MultiProjectileShooter>(), "projectilePrefabs", new List<GameObject> { aimedShot, heavyShot }, "firePoint", FirePoint(enemy, 0.5f, 0f), "fireRate", 0.5f);
            });
            // The Tracer is also stored in parts.Tracer, and it is used in the élite wave below.
            parts.Tracer = Enemy("Tracer", EnemyType.Heavy, 30, 30f, enemy =>
            {
                enemy.AddComponent<LineRenderer>().startWidth = 0.05f;
                enemy.AddComponent<AutoCreateTracerCoordinator>();
                // The Tracer gets its own straight shot prefab, plus a trigger prefab for its
                // laser and a mask built from the Player layer.
                Set(enemy.AddComponent<TracerMovement>(),
                    "laserProjectilePrefab", EnemyShotPrefab("TracerShot", false),
                    "laserTriggerPrefab", LaserTriggerPrefab(),
                    "playerLayer", Mask("Player"));
            });
            // Its mine (HomingMine) is set by the hazards (SampleScene.Hazards.cs).
            GameObject mineLayer = Enemy("MineLayer", EnemyType.Heavy, 30, 40f, enemy =>
            {
                Obj("Ring", enemy.transform).AddComponent<RotateContinuously>();
                // The MineLayer spawns a mine every 4 from a point 0.5 below its centre.
                Set(enemy.AddComponent<MineSpawnerMovement>(), "spawnPoint", FirePoint(enemy, -0.5f, 0f), "spawnInterval", 4f);
            });

            // The director receives all eleven enemy data assets. The boss is not among them.
            Set(parts.Director, "availableEnemies", all);
            // The waves are listed in order. Each wave's actions are passed in the order written.
            Set(parts.Spawner, "waves", new List<WaveData>
            {
                Wave("Oleada de Drones", At(drone, -2.5f, 0.5f), At(drone, 0f, 0f), At(drone, 2.5f, 0f)),
                Wave("Oleada Mixta", At(drone, -3.5f), At(drone, 3.5f, 0f), At(gunner, 0f, 1f)),
                Wave("Oleada Ondulante",
                    At(weaver, -3f), At(mirrorWeaver, 3f),
                    new SpawnAction { enemyPrefab = zigZagger, count = 2, delayBeforeAction = 1f, spread = 2f },
                    At(drifter, 1f)),
                Wave("Oleada Enjambre",
                    new SpawnAction { enemyPrefab = swarmer, count = 4, delayBeforeAction = 0.5f, spread = 4f },
                    new SpawnAction { enemyPrefab = diveBomber, count = 2, delayBeforeAction = 1f, spread = 3f }),
                Wave("Oleada de Élite", At(patroller, -2f), At(parts.Tracer, 3f), At(mineLayer, 0f)),
            });
        }

        /// <summary>One enemy entering above the screen at x (after the wave's time between actions and the delay).</summary>
        static SpawnAction At(GameObject prefab, float x, float delay = 0.5f) => new SpawnAction
        {
            enemyPrefab = prefab,
            delayBeforeAction = delay,
            overrideSpawnPosition = true,
            specificSpawnPosition = new Vector3(x, 6f, 0f),
        };

        /// <summary>
        /// Every ordinary enemy shares 10 contact damage and 15 experience. Only the name, type,
        /// threat cost and health differ.
        /// </summary>
        static EnemyData EnemyAsset(string name, EnemyType type, int threatCost, float health) =>
            EngineHost.Asset<EnemyData>(name, d =>
            {
                d.enemyName = name;
                d.enemyType = type;
                d.threatCost = threatCost;
                d.baseMaxHealth = health;
                d.baseContactDamage = 10f;
                d.experienceValue = 15;
            });

        /// <summary>
        /// The actions are appended to the asset's existing spawnActions list.
        /// </summary>
        static WaveData Wave(string name, params SpawnAction[] actions) =>
            EngineHost.Asset<WaveData>(name, w => w.spawnActions.AddRange(actions));

        /// <summary>A point of an enemy turned so that its up is where the shot (or mine) goes.</summary>
        static Transform FirePoint(GameObject enemy, float y, float angle)
        {
            // Every fire point is a child named "FirePoint", whatever the enemy.
            Transform point = Obj("FirePoint", enemy.transform).transform;
            point.localPosition = new Vector3(0f, y, 0f);
            // Turning 180 degrees about z flips the point's up from +y to -y. An angle of 0 leaves
            // it facing up.
            point.localRotation = Quaternion.Euler(0f, 0f, angle);
            return point;
        }

        /// <summary>An enemy: a dynamic body with a trigger collider on the Enemy layer, tagged Enemy, with EnemyHealth,
        /// a stun, its cut and its movement.</summary>
        static GameObject EnemyPrefab(string name, EnemyData data, GameObject healthBar, GameObject cut, System.Action<GameObject> behaviour) =>
            EngineHost.Prefab(name, enemy =>
            {
                // This gives a 0.4 trigger on a dynamic body (kinematic false), on the Enemy layer
                // with the Enemy tag.
                Physical(enemy, 0.4f, true, false, "Enemy", "Enemy");
                Set(enemy.AddComponent<EnemyHealth>(), "enemyData", data, "healthBarPrefab", healthBar, "cutPrefab", cut);
                enemy.AddComponent<EnemyIdentifier>();
                enemy.AddComponent<Stunnable>();
                // The movement callback runs last, after health, identifier and stun are already
                // on the enemy.
                behaviour(enemy);
            });

        /// <summary>An enemy's or the boss's health bar: a world-space canvas with the fill images, kept over it by its health script.</summary>
        static GameObject WorldHealthBarPrefab(string name) => EngineHost.Prefab(name, bar =>
        {
            // World space lets the bar exist in the scene beside its enemy rather than on the
            // screen overlay.
            bar.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            HealthBarOn(bar);
        });

        /// <summary>An enemy shot, straight or aimed at the player: a trigger on a kinematic body on the EnemyProjectile layer,
        /// tagged EnemyProjectile.</summary>
        static GameObject EnemyShotPrefab(string name, bool aimed, float speed = 8f, float damage = 10f) => EngineHost.Prefab(name, shot =>
        {
            Physical(shot, 0.15f, true, true, "EnemyProjectile", "EnemyProjectile");
            // Set is typed to EnemyProjectile, so speed and damage are set through the same field
            // names whichever subclass was added.
            Set<EnemyProjectile>(aimed ? shot.AddComponent<EnemyTargetedProjectile>() : shot.AddComponent<EnemyStraightProjectile>(), "speed", speed, "damage", damage);
            shot.AddComponent<DestroyOffScreen>();
        });

        /// <summary>The tracer's laser as the dash ghost meets it: a capsule trigger on the TracerLaser layer.</summary>
        static GameObject LaserTriggerPrefab() => EngineHost.Prefab("TracerLaserTrigger", laser =>
        {
            // This trigger lies on its own TracerLaser layer, apart from the enemy and projectile
            // layers.
            laser.layer = LayerMask.NameToLayer("TracerLaser");
            laser.AddComponent<CapsuleCollider2D>().isTrigger = true;
            laser.AddComponent<LaserTriggerInfo>();
        });

        /// <summary>An enemy cut in two by the special attack: two halves flung apart.</summary>
        static GameObject CutPiecePrefab() => EngineHost.Prefab("CutEnemy", cut =>
        {
            // Half makes one child sprite with its own body at x, returning the body for
            // CutEnemyPiece.
            Rigidbody2D Half(string name, float x)
            {
                GameObject half = Obj(name, cut.transform);
                half.transform.localPosition = new Vector3(x, 0f, 0f);
                half.AddComponent<SpriteRenderer>().sprite = Assets.BlankSprite;
                var body = half.AddComponent<Rigidbody2D>();
                // With zero gravity, the halves move only as the bodies are pushed and do not
                // fall.
                body.gravityScale = 0f;
                return body;
            }
            // The halves start at -0.2 and 0.2, so they begin 0.4 apart.
            Set(cut.AddComponent<CutEnemyPiece>(), "leftHalfRb", Half("LeftHalf", -0.2f), "rightHalfRb", Half("RightHalf", 0.2f));
        });
    }
}
