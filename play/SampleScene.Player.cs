// The start's SampleScene: the player's ship (movement, machine gun, health, stats, progression) and its shot.
using UnityEngine;
using UnityEngine.InputSystem;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// This sets parts.Player, which Menus, PlayerAbilities and Presentation read. It also uses
        /// parts.Hud for the health bar, so Hud must have run first.
        /// </summary>
        static void Player(Parts parts)
        {
            GameObject player = Body("Player", null, 0.4f, true, true, "Player", "Player");
            // The ship starts 3.5 units below the origin.
            player.transform.position = new Vector3(0f, -3.5f, 0f);
            parts.Player = player;
            player.AddComponent<AudioSource>();
            player.AddComponent<PlayerInput>();
            // PlayerStats is given the shared list of permanent upgrades from Assets.
            Set(player.AddComponent<PlayerStats>(), "allPermanentUpgrades", Assets.PermanentUpgrades);
            player.AddComponent<PlayerVisualAttachments>();
            player.AddComponent<PlayerProgression>();
            var health = player.AddComponent<PlayerHealth>(); // brings its PlayerCounterAttack (RequireComponent)
            player.AddComponent<PlayerMovement>();
            var shooting = player.AddComponent<PlayerShooting>();

            // There are two muzzles, mirrored at x = ±0.25 and 0.4 above the ship's centre.
            Transform left = Obj("MachineGunFirePointLeft", player.transform).transform;
            left.localPosition = new Vector3(-0.25f, 0.4f, 0f);
            Transform right = Obj("MachineGunFirePointRight", player.transform).transform;
            right.localPosition = new Vector3(0.25f, 0.4f, 0f);
            // The three arrays are index-aligned, left then right. Each tracer and flash is a
            // child of its own fire point, so index i of each array belongs to the same muzzle.
            Set(shooting,
                "machineGunFirePoints", new[] { left, right },
                "machineGunTracers", new[] { Obj("TracerLeft", left).AddComponent<LineRenderer>(), Obj("TracerRight", right).AddComponent<LineRenderer>() },
                "machineGunMuzzleFlashes", new[] { Obj("MuzzleFlashLeft", left).AddComponent<ParticleSystem>(), Obj("MuzzleFlashRight", right).AddComponent<ParticleSystem>() },
                "hitLayers", Mask("Enemy", "HomingMine", "BossDive", "BossPhasing"),
                "machineGunProjectilePrefab", MachineGunBulletPrefab());

            // The health bar goes on the HUD canvas, not on the ship, and its instance is given to
            // PlayerHealth.
            Set(health, "playerHealthBarInstance", HealthBarOn(Ui("PlayerHealthBar", parts.Hud.transform)));
        }

        /// <summary>The machine gun's bullet: a small trigger on a kinematic body, moved by its velocity.</summary>
        static GameObject MachineGunBulletPrefab() => EngineHost.Prefab("MachineGunBullet", bullet =>
        {
            // The bullet is a 0.1-radius body on the PlayerProjectile layer.
            Physical(bullet, 0.1f, true, true, "PlayerProjectile");
            bullet.AddComponent<MachineGunProjectile>();
        });
    }
}
