// The start's SampleScene: what a kill gives (EnemyRewardSystem with its rewards and currency pickups), the
// power-ups the enemies drop, and the damage numbers.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        static partial void Rewards(Parts parts)
        {
            TMP_FontAsset font = EngineHost.Asset<TMP_FontAsset>("RewardFont");
            Set(Obj("EnemyRewardSystem").AddComponent<EnemyRewardSystem>(),
                "defaultReward", Reward(Assets.Cost(5)),
                "enemyRewards", new List<EnemyRewardMapping>
                {
                    new EnemyRewardMapping { enemyTag = "basic", rewardData = Reward(Assets.Cost(5)) },
                    new EnemyRewardMapping { enemyTag = "flying", rewardData = Reward(Assets.Cost(4)) },
                    new EnemyRewardMapping { enemyTag = "elite", rewardData = Reward(Assets.Cost(10, crystals: 1)) },
                    new EnemyRewardMapping { enemyTag = "heavy", rewardData = Reward(Assets.Cost(15, crystals: 2, essence: 1)) },
                    new EnemyRewardMapping { enemyTag = "boss", rewardData = Reward(Assets.Cost(100, crystals: 10, essence: 5)) },
                },
                "goldPickupPrefab", PickupPrefab<CurrencyPickup>("GoldPickup", font),
                "crystalPickupPrefab", PickupPrefab<CrystalPickup>("CrystalPickup", font),
                "essencePickupPrefab", PickupPrefab<EssencePickup>("EssencePickup", font),
                "fontAsset", font);

            PowerUpData shield = EngineHost.Asset<PowerUpData>("Escudo", p =>
            {
                p.powerUpType = PowerUpType.Shield;
                p.duration = 8f;
                p.shieldMaxHealth = 50f;
                p.explosionDamage = 30f;
                p.explosionRadius = 3f;
                p.pickupPrefab = PowerUpPrefab("ShieldPowerUp", p);
            });
            PowerUpData regen = EngineHost.Asset<PowerUpData>("Regeneración", p =>
            {
                p.powerUpType = PowerUpType.HealthRegen;
                p.duration = 4f;
                p.value = 40f;
                p.pickupPrefab = PowerUpPrefab("RegenPowerUp", p);
            });
            // The gunner always leaves a shield and the drifting rock a regeneration; the drones nothing; the rest, now and
            // then, either.
            foreach (GameObject enemy in parts.EnemyPrefabs)
                Set(enemy.GetComponent<EnemyHealth>(),
                    "potentialDrops", enemy.name switch { "Gunner" => new List<PowerUpData> { shield }, "Drifter" => new List<PowerUpData> { regen }, _ => new List<PowerUpData> { shield, regen } },
                    "dropChance", enemy.name switch { "Gunner" or "Drifter" => 1f, "Drone" => 0f, _ => 0.1f });

            Canvas numbers = Obj("DamageNumbersCanvas").AddComponent<Canvas>();
            numbers.renderMode = RenderMode.WorldSpace;
            Set(Obj("DamageNumberManager").AddComponent<DamageNumberManager>(),
                "damageNumberPrefab", EngineHost.Prefab("DamageNumber", number =>
                    Set(number.AddComponent<DamageNumber>(), "textMesh", number.AddComponent<TextMeshProUGUI>())),
                "initialPoolSize", 20,
                "worldSpaceCanvas", numbers);
        }

        static EnemyRewardData Reward(CurrencyCollection currencies) => new EnemyRewardData { baseRewards = currencies, variationPercent = 20f };

        /// <summary>A currency pickup: a small trigger on the Pickup layer, on a body that falls slowly, gone once far off screen.</summary>
        static GameObject PickupPrefab<T>(string name, TMP_FontAsset font) where T : MonoBehaviour => EngineHost.Prefab(name, pickup =>
        {
            Physical(pickup, 0.25f, true, false, "Pickup");
            var body = pickup.GetComponent<Rigidbody2D>();
            body.gravityScale = 0.5f;
            body.linearDamping = 2f;
            Set(pickup.AddComponent<T>(), "fontAsset", font);
            pickup.AddComponent<DestroyOffScreen>();
        });

        /// <summary>A power-up pickup: a trigger on the Pickup layer that drifts down until touched or gone.</summary>
        static GameObject PowerUpPrefab(string name, PowerUpData data) => EngineHost.Prefab(name, pickup =>
        {
            Physical(pickup, 0.3f, true, true, "Pickup");
            pickup.AddComponent<PowerUpPickup>().powerUpData = data;
            pickup.AddComponent<FloatingMovement>();
            pickup.AddComponent<DestroyOffScreen>();
        });
    }
}
