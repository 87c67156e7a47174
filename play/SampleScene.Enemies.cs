// SampleScene: the enemies (their data, prefabs and shots) and the waves of the spawner and the
// difficulty director.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        static void Enemies(Parts parts)
        {
            GameObject healthBar = EnemyHealthBarPrefab();
            GameObject shot = EnemyShotPrefab();

            EnemyData drone = EnemyAsset("Drone", EnemyType.Basic, 10, 10f);
            drone.enemyPrefab = EnemyPrefab("Drone", drone, healthBar, enemy =>
                Set(enemy.AddComponent<EnemyMovement>(), "downwardSpeed", 1.5f));

            EnemyData gunner = EnemyAsset("Gunner", EnemyType.Elite, 20, 20f);
            gunner.enemyPrefab = EnemyPrefab("Gunner", gunner, healthBar, enemy =>
            {
                Set(enemy.AddComponent<EnemyMovement>(), "downwardSpeed", 1f);
                Transform firePoint = Obj("FirePoint", enemy.transform).transform;
                firePoint.localPosition = new Vector3(0f, -0.5f, 0f);
                firePoint.rotation = Quaternion.Euler(0f, 0f, 180f);
                Set(enemy.AddComponent<EnemyShooting>(), "projectilePrefab", shot, "firePoint", firePoint, "fireRate", 0.5f, "initialDelay", 1f);
            });

            Set(parts.Director, "availableEnemies", new List<EnemyData> { drone, gunner });
            Set(parts.Spawner, "waves", new List<WaveData>
            {
                Wave("Oleada de Drones", new SpawnAction { enemyPrefab = drone.enemyPrefab, count = 3, delayBeforeAction = 0.5f, spread = 3f }),
                Wave("Oleada Mixta",
                    new SpawnAction { enemyPrefab = drone.enemyPrefab, count = 2, delayBeforeAction = 0.5f, spread = 4f },
                    new SpawnAction { enemyPrefab = gunner.enemyPrefab, count = 1, delayBeforeAction = 1f }),
            });
        }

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

        static WaveData Wave(string name, params SpawnAction[] actions) =>
            EngineHost.Asset<WaveData>(name, w => w.spawnActions.AddRange(actions));

        /// <summary>An enemy: a dynamic body on the Enemy layer, tagged Enemy, with EnemyHealth and its movement.</summary>
        static GameObject EnemyPrefab(string name, EnemyData data, GameObject healthBar, System.Action<GameObject> behaviour) =>
            EngineHost.Prefab(name, enemy =>
            {
                Physical(enemy, 0.4f, false, false, "Enemy", "Enemy");
                Set(enemy.AddComponent<EnemyHealth>(), "enemyData", data, "healthBarPrefab", healthBar);
                behaviour(enemy);
            });

        /// <summary>An enemy's health bar: a world-space canvas with the fill images.</summary>
        static GameObject EnemyHealthBarPrefab() => EngineHost.Prefab("EnemyHealthBar", bar =>
        {
            bar.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            var healthBar = bar.AddComponent<HealthBar>();
            Set(healthBar, "healthBarFillImage", Image("Fill", bar.transform), "subHealthBarFillImage", Image("SubFill", bar.transform));
        });

        /// <summary>The enemies' straight shot: a trigger on a kinematic body, tagged EnemyProjectile.</summary>
        static GameObject EnemyShotPrefab() => EngineHost.Prefab("EnemyShot", shot =>
        {
            Physical(shot, 0.15f, true, true, "EnemyProjectile", "EnemyProjectile");
            shot.AddComponent<EnemyStraightProjectile>();
        });
    }
}
