// The start's SampleScene: the boss. BossArrivalController brings the Guardian after the spawner's first
// wave cycle: BossController's AI over BossHealth's three phases, BossMovement and
// BossFloatingAnimation, and its abilities as assets (laser, semicircle volley, dive); its charge
// effects clean themselves up with ChargeVFXAutoDestroy.
using System.Collections.Generic;
using UnityEngine;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// This is the body of the partial Boss method. It builds the shared prefabs, the three
        /// abilities and the boss data, then the Guardian prefab that uses them, and finally the
        /// controller that brings it in.
        /// </summary>
        static partial void Boss(Parts parts)
        {
            // One laser prefab serves as the projectile for both the laser ability and the
            // semicircle volley.
            GameObject laser = BossLaserPrefab();
            // A lifetime of 0 makes the charge effect last until a boss falls, as ChargeVfxPrefab
            // describes. The flash ends after 0.5.
            GameObject charge = ChargeVfxPrefab("BossChargeVFX", 0f);
            GameObject flash = ChargeVfxPrefab("BossFlashVFX", 0.5f);

            var laserBeam = EngineHost.Asset<LaserBeamAbility>("LaserDelGuardian", a =>
            {
                a.abilityName = "Láser del Guardián";
                a.cooldownTime = 4f;
                a.castTime = 0.8f;
                a.laserProjectilePrefab = laser;
                a.projectileSpeed = 10f;
                a.projectileDamage = 10f;
                a.firePointOffset = new Vector3(0f, 1f, 0f);
                a.numberOfProjectiles = 3;
                a.spreadAngle = 20f;
                a.chargeUpVFXPrefab = charge;
                a.executionVFX = flash;
            });
            // The shot sound is set by field name after the asset is made, not inside the builder
            // above.
            Set(laserBeam, "projectileShootSounds", new List<AudioClip> { AudioClip.Create("BossLaserShot", 0.4f) });
            var volley = EngineHost.Asset<SemicircleProjectileVolleyAbility>("AbanicoDelGuardian", a =>
            {
                a.abilityName = "Abanico del Guardián";
                a.cooldownTime = 5f;
                a.castTime = 0.6f;
                // The volley reuses the charge effect as its cast effect, as the dive does below.
                a.castVFX = charge;
                a.projectilePrefab = laser;
                a.projectileSpeed = 8f;
                a.projectileDamage = 8f;
                a.numberOfProjectilesInVolley = 5;
                a.volleySpreadAngle = 120f;
                a.timeBetweenProjectilesInVolley = 0.05f;
            });
            var dive = EngineHost.Asset<DiveAttackAbility>("PicadaDelGuardian", a =>
            {
                a.abilityName = "Picada del Guardián";
                a.cooldownTime = 6f;
                a.numberOfDashesTell = 2;
                a.chargeParticleEffectPrefab = charge;
                // The dive takes a mask built from the BossDive layer.
                a.bossDiveAttackLayer = Mask("BossDive");
                a.damageToBossOnGhostHit = 50f;
            });

            // This is the boss's data asset: 500 base health, a reward category of "boss" and 200
            // experience.
            EnemyData data = EngineHost.Asset<EnemyData>("Guardian", d =>
            {
                d.enemyName = "Guardián";
                d.enemyType = EnemyType.Boss;
                d.rarity = EnemyRarity.Epic;
                d.rewardCategory = "boss";
                d.baseMaxHealth = 500f;
                d.experienceValue = 200;
            });

            GameObject boss = EngineHost.Prefab("Guardian", go =>
            {
                go.layer = LayerMask.NameToLayer("Enemy");
                go.tag = "Enemy";
                // The body is kinematic, so it is moved by script and not by physics forces.
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                var collider = go.AddComponent<CircleCollider2D>();
                collider.radius = 0.9f;
                collider.isTrigger = true;
                // The sprite is a child: BossMovement shakes it on a stun, apart from the boss's position.
                var sprite = Obj("Sprite", go.transform).AddComponent<SpriteRenderer>();
                // The Guardian sprite is 2 by 2, larger than the blank 1 by 1 sprite.
                sprite.sprite = Sprite.Create("Guardian", new Vector2(2f, 2f));
                go.AddComponent<AudioSource>();
                var firePoints = new Transform[4];
                for (int i = 0; i < 4; i++)
                {
                    firePoints[i] = Obj("FirePoint" + (i + 1), go.transform).transform;
                    // Even indices sit on the left and odd ones on the right. The first two sit
                    // higher than the last two: FirePoint1 (-0.8, -0.6), FirePoint2 (0.8, -0.6),
                    // FirePoint3 (-0.8, -1), FirePoint4 (0.8, -1).
                    firePoints[i].localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, i < 2 ? -0.6f : -1f, 0f);
                }
                // Phase 3 lists the same ability instances as phases 1 and 2, so all three phases
                // share one asset per ability.
                Set(go.AddComponent<BossController>(),
                    "abilitiesPhase1", new List<BossAbilityBase> { laserBeam },
                    "abilitiesPhase2", new List<BossAbilityBase> { volley, dive },
                    "abilitiesPhase3", new List<BossAbilityBase> { laserBeam, volley, dive },
                    "firePoints", firePoints,
                    "preDashSound", AudioClip.Create("BossPreDash", 0.3f));
                // BossHealth is fetched, not added, so this relies on one already being on the
                // object once BossController is there. The boss keeps its own health bar, drops
                // gold and cannot be knocked back.
                Set(go.GetComponent<BossHealth>(),
                    "bossData", data,
                    "canBeKnockedBack", false,
                    "bossExplosionSound", AudioClip.Create("BossExplosion", 1.5f),
                    "healthBarPrefab", WorldHealthBarPrefab("BossHealthBar"),
                    "currencyPickupPrefab", BossGoldPrefab());
                go.AddComponent<BossFloatingAnimation>();
            });

            // The Guardian is the only boss prefab, and it arrives after one wave cycle.
            Set(Obj("BossArrivalController").AddComponent<BossArrivalController>(),
                "bossPrefabs", new List<GameObject> { boss },
                "waveCyclesBeforeFirstBoss", 1);
        }

        /// <summary>The boss's laser: a trigger on a kinematic body, on the BossProjectile layer, tagged EnemyProjectile.</summary>
        static GameObject BossLaserPrefab() => EngineHost.Prefab("BossLaser", shot =>
        {
            // This gives a 0.15 trigger on a kinematic body, on the BossProjectile layer with the
            // EnemyProjectile tag.
            Physical(shot, 0.15f, true, true, "BossProjectile", "EnemyProjectile");
            shot.AddComponent<BossLaserProjectile>();
        });

        /// <summary>A charge or flash effect: its particles and ChargeVFXAutoDestroy (0: it lasts until a boss falls).</summary>
        static GameObject ChargeVfxPrefab(string name, float lifetime) => EngineHost.Prefab(name, vfx =>
        {
            vfx.AddComponent<ParticleSystem>();
            // The lifetime is written straight to the effect's maxLifetime.
            vfx.AddComponent<ChargeVFXAutoDestroy>().maxLifetime = lifetime;
        });

        /// <summary>The gold the boss drops (with no EnemyRewardSystem in the scene): drawn to the player when near.</summary>
        static GameObject BossGoldPrefab() => EngineHost.Prefab("BossGold", gold =>
        {
            // The gold is a 0.3 kinematic trigger on the Pickup layer, and it is given no tag.
            Physical(gold, 0.3f, true, true, "Pickup");
            gold.AddComponent<CurrencyPickup>();
        });
    }
}
