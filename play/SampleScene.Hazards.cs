// The start's SampleScene: the homing mines (dropped by the MineLayer enemy), the falling obstacles, and on the
// player what meets them: the deflect (PlayerMineBatter and its DeflectTrigger) and the power-ups
// (PlayerPowerUpManager with the shield and its HUD).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        static partial void Hazards(Parts parts)
        {
            GameObject mine = HomingMinePrefab();
            foreach (GameObject enemy in parts.EnemyPrefabs)
            {
                var layer = enemy.GetComponent<MineSpawnerMovement>();
                if (layer != null) Set(layer, "minePrefab", mine);
            }

            GameObject player = parts.Player;
            GameObject deflect = Obj("DeflectTrigger", player.transform);
            deflect.layer = LayerMask.NameToLayer("Player");
            deflect.AddComponent<Rigidbody2D>().isKinematic = true;
            var reach = deflect.AddComponent<CircleCollider2D>();
            reach.radius = 1.2f;
            reach.isTrigger = true;
            deflect.AddComponent<DeflectTrigger>();
            Set(player.AddComponent<PlayerMineBatter>(), "deflectTriggerObject", deflect);

            GameObject regenAura = Obj("HealthRegenAura", player.transform);
            regenAura.AddComponent<SpriteRenderer>().sprite = Assets.BlankSprite;
            Set(player.AddComponent<PlayerPowerUpManager>(),
                "shieldPrefab", ShieldPrefab(),
                "shieldStatusUIPrefab", ShieldStatusPrefab(),
                "hudCanvas", parts.Hud,
                "healthRegenVisual", regenAura,
                "playerHealth", player.GetComponent<PlayerHealth>());

            Set(Obj("ObstacleSpawner").AddComponent<ObstacleSpawner>(),
                "obstaclePrefabs", new List<GameObject> { ObstaclePrefab() },
                "initialSpawnDelay", 10f,
                "minSpawnInterval", 6f,
                "maxSpawnInterval", 12f);
        }

        /// <summary>A homing mine: a solid circle on a kinematic body on the HomingMine layer, tagged HomingMine.</summary>
        static GameObject HomingMinePrefab() => EngineHost.Prefab("HomingMine", mine =>
        {
            Physical(mine, 0.3f, false, true, "HomingMine", "HomingMine");
            GameObject glow = Obj("ChargeGlow", mine.transform);
            glow.AddComponent<SpriteRenderer>().sprite = Assets.BlankSprite;
            glow.SetActive(false);
            Set(mine.AddComponent<HomingMine>(),
                "activationRadius", 3f,
                "maxHealth", 20f,
                "chargeVFX", glow,
                "playerLayer", Mask("Player"),
                "enemyLayer", Mask("Enemy"));
        });

        /// <summary>A falling rock: a solid dynamic body on the Enemy layer (the player's shots push it), tagged Environment.</summary>
        static GameObject ObstaclePrefab() => EngineHost.Prefab("Rock", rock =>
        {
            Physical(rock, 0.5f, false, false, "Enemy", "Environment");
            rock.GetComponent<Rigidbody2D>().linearDamping = 1f;
            Set(rock.AddComponent<Obstacle>(), "rotationSpeed", 30f);
        });

        /// <summary>The shield around the player: a trigger on the Player layer with its particles.</summary>
        static GameObject ShieldPrefab() => EngineHost.Prefab("Shield", shield =>
        {
            shield.layer = LayerMask.NameToLayer("Player");
            var circle = shield.AddComponent<CircleCollider2D>();
            circle.radius = 0.9f;
            circle.isTrigger = true;
            shield.AddComponent<ParticleSystem>();
            shield.AddComponent<ShieldController>();
        });

        /// <summary>The shield's HUD: its health and its time as filled images.</summary>
        static GameObject ShieldStatusPrefab() => EngineHost.Prefab("ShieldStatusUI", ui =>
        {
            ui.AddComponent<RectTransform>();
            Image health = Image("ShieldHealth", ui.transform);
            health.type = UnityEngine.UI.Image.Type.Filled;
            Image timer = Image("ShieldTimer", ui.transform);
            timer.type = UnityEngine.UI.Image.Type.Filled;
            Set(ui.AddComponent<ShieldStatusUI>(), "healthBarImage", health, "timerImage", timer);
        });
    }
}
