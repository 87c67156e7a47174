// The start's SampleScene: the player's abilities beyond moving and the machine gun: the dash (ghost,
// afterimages, effects), lock-on, the plasma shot and its charge bar, the homing missiles, the
// special slash, the wing counter-attack and the phase shift, and the touch controls (virtual
// joystick and swipe).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// This needs parts.Player, which already carries PlayerMovement, PlayerShooting and the
        /// PlayerCounterAttack brought by PlayerHealth, plus parts.Hud. Otherwise the GetComponent
        /// calls below return null.
        /// </summary>
        static partial void PlayerAbilities(Parts parts)
        {
            GameObject player = parts.Player;
            Transform ship = player.transform;
            Transform hud = parts.Hud.transform;
            // One list instance is used for both dashSounds and plasmaFireSounds, so a change to
            // it through either component is seen by the other.
            var sounds = new List<AudioClip> { Assets.BlankClip };

            var flame = Obj("EngineFlame", ship).AddComponent<ParticleSystem>();
            // The engine flame sits 0.45 below the ship's centre, a child of the ship so that it
            // follows it.
            flame.transform.localPosition = new Vector3(0f, -0.45f, 0f);
            var movement = player.GetComponent<PlayerMovement>();
            Set(movement,
                "ghostPrefab", GhostPrefab(),
                "afterimagePrefab", EngineHost.Prefab("PlayerAfterimage", image =>
                {
                    // Afterimages carry their own tag, which the code can use to find them.
                    image.tag = "PlayerAfterimage";
                    image.AddComponent<SpriteRenderer>().sprite = Assets.BlankSprite;
                    image.AddComponent<AfterimageController>();
                }),
                "dashStartEffectPrefab", EffectPrefab("DashStartEffect"),
                "dashEndEffectPrefab", EffectPrefab("DashEndEffect"),
                "dashSounds", sounds,
                "engineFlameParticles", flame,
                "lockOnReticlePrefab", EngineHost.Prefab("LockOnReticle", r => r.AddComponent<SpriteRenderer>().sprite = Assets.BlankSprite));

            Transform plasmaPoint = Point("PlasmaFirePoint", ship, 0f, 0.5f);
            GameObject chargeBar = Ui("PlasmaChargeUI", hud);
            // The Filled type makes the fill image drawable by fill amount, which a charge bar
            // needs.
            Image("PlasmaChargeFill", chargeBar.transform).type = UnityEngine.UI.Image.Type.Filled;
            Image flash = Image("ScreenFlash", hud);
            // The flash is white with alpha 0, invisible until its alpha is raised.
            flash.color = new Color(1f, 1f, 1f, 0f);
            Set(player.GetComponent<PlayerShooting>(),
                "plasmaGunFirePoint", plasmaPoint,
                "plasmaProjectilePrefab", EngineHost.Prefab("PlasmaShot", shot =>
                {
                    Physical(shot, 0.2f, true, true, "PlayerProjectile", "PlayerPlasma");
                    // The plasma mask is like the machine gun's minus BossPhasing; the missile
                    // below uses the same three layers.
                    Set(shot.AddComponent<Projectile>(), "hitLayers", Mask("Enemy", "HomingMine", "BossDive"));
                }),
                "plasmaChargeUIParent", chargeBar,
                "plasmaChargeLoopEffect", Obj("PlasmaChargeLoop", plasmaPoint).AddComponent<ParticleSystem>(),
                "plasmaChargeStartEffect", Obj("PlasmaChargeStart", plasmaPoint).AddComponent<ParticleSystem>(),
                "plasmaFireSounds", sounds,
                "homingMissilePrefab", EngineHost.Prefab("HomingMissile", missile =>
                {
                    Physical(missile, 0.15f, true, true, "PlayerProjectile");
                    Set(missile.AddComponent<HomingMissile>(), "hitLayers", Mask("Enemy", "HomingMine", "BossDive"));
                }),
                "homingMissileFirePoints", new[] { Point("MissileFirePointLeft", ship, -0.4f, 0f), Point("MissileFirePointRight", ship, 0.4f, 0f) },
                "homingMissileLaunchSFX", Assets.BlankClip,
                "specialAttackFirePoint", Point("SpecialAttackFirePoint", ship, 0f, 0.6f),
                "specialAttackEffectPrefab", EffectPrefab("SlashEffect"),
                "screenFlashImage", flash,
                "slashAttackChargeUpSound", Assets.BlankClip,
                "slashAttackExecuteSound", Assets.BlankClip,
                "slashAttackEndSound", Assets.BlankClip);

            // The wings on the ship's sides: thrown at a boss by the counter-attack, back after their recharge.
            Set(player.GetComponent<PlayerCounterAttack>(),
                "playerRightWingVisual", Wing("RightWing", ship, 0.5f),
                "playerLeftWingVisual", Wing("LeftWing", ship, -0.5f),
                "wingProjectilePrefab", EngineHost.Prefab("WingProjectile", wing =>
                {
                    Physical(wing, 0.3f, true, true, "PlayerProjectile");
                    wing.AddComponent<WingProjectile>();
                }),
                "finisherImpactVFXPrefab", EffectPrefab("FinisherImpact"),
                "wingLaunchSound", Assets.BlankClip,
                "finisherChargeSound", Assets.BlankClip,
                "finisherImpactSound", Assets.BlankClip,
                "chainBreakSound", Assets.BlankClip);
            // The phase shift is the only component added to the player in this method; the others
            // were added by Player.
            Set(player.AddComponent<PlayerPhaseShift>(), "teleportVFX", EffectPrefab("TeleportEffect"));

            // Touch controls: a floating joystick over the HUD (its ring a direct child of the canvas) and swipes to dash.
            GameObject joystick = Ui("VirtualJoystick", hud);
            // The joystick's Image is fully transparent; its 1920 by 1080 size covers a full-HD
            // canvas area.
            joystick.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            ((RectTransform)joystick.transform).sizeDelta = new Vector2(1920f, 1080f);
            GameObject ring = Image("JoystickBackground", hud).gameObject;
            GameObject handle = Image("JoystickHandle", ring.transform).gameObject;
            // The joystick and the swipe detector both drive the same PlayerMovement.
            Set(joystick.AddComponent<VirtualJoystick>(),
                "joystickBackground", ring.transform, "joystickHandle", handle.transform, "playerMovement", movement);
            Set(Obj("SwipeDetector").AddComponent<SwipeDetector>(), "playerMovement", movement);
        }

        /// <summary>The dash ghost: a trigger left where the dash starts, meeting boss shots, tracer lasers, the diving boss, enemies and mines.</summary>
        static GameObject GhostPrefab() => EngineHost.Prefab("PlayerGhost", ghost =>
        {
            // The ghost's 0.5 radius is larger than the ship's 0.4 body.
            Physical(ghost, 0.5f, true, true, "PlayerGhostActive");
            // Each interception gets its own mask. HomingMine appears both in the automatic
            // special-attack mask and in the mine parry mask.
            Set(ghost.AddComponent<GhostCollider>(),
                "autoSpecialAttackLayers", Mask("Enemy", "HomingMine"),
                "bossProjectileInterceptLayers", Mask("BossProjectile"),
                "bossDiveAttackParryLayer", Mask("BossDive"),
                "tracerLaserInterceptLayer", Mask("TracerLaser"),
                "homingMineParryLayer", Mask("HomingMine"));
        });

        /// <summary>A one-shot particle effect that destroys itself when done.</summary>
        static GameObject EffectPrefab(string name) => EngineHost.Prefab(name, effect =>
        {
            // In Unity, main is a struct whose setters write through to the particle system, so
            // assigning through this local copy changes the prefab.
            var main = effect.AddComponent<ParticleSystem>().main;
            main.duration = 0.3f;
            main.startLifetime = 0.3f;
            // Duration and lifetime are both 0.3 s. The Destroy stop action removes the GameObject
            // once the system stops, so spawned effects need no cleanup; each call builds a
            // separate prefab.
            main.stopAction = ParticleSystemStopAction.Destroy;
        });

        /// <summary>
        /// This creates an empty child of the parent at local (x, y, 0), used for fire points and
        /// wings.
        /// </summary>
        static Transform Point(string name, Transform parent, float x, float y)
        {
            Transform point = Obj(name, parent).transform;
            point.localPosition = new Vector3(x, y, 0f);
            return point;
        }

        static GameObject Wing(string name, Transform ship, float x)
        {
            GameObject wing = Point(name, ship, x, 0f).gameObject;
            wing.AddComponent<SpriteRenderer>().sprite = Assets.BlankSprite;
            return wing;
        }
    }
}
