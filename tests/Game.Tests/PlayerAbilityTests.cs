/*
 * Plays SampleScene with input commands and pointer events, then checks the ship's position,
 * layers, spawned objects and log lines against the expected speeds, cooldowns and unlocks.
 * Abilities are unlocked by saving their upgrade level before the scene starts; without it the
 * same inputs must do nothing. Positions are checked in world units, with the view's half width
 * taken from a 1920 by 1080 screen and a half height of 5.
 */
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Move, dash, shoot and lock on, through SampleScene as the start builds it.</summary>
    public class PlayerAbilityTests : GameTest
    {
        /// <summary>
        /// 5 × 1920 / 1080 ≈ 8.889, less 0.4 gives about 8.489, the furthest right the ship's
        /// centre may go.
        /// </summary>
        private const float RightEdge = 5f * 1920f / 1080f - 0.4f; // the view's half width less the ship's radius

        /// <summary>
        /// Found through PlayerMovement on each use, since each StartScene builds a new ship.
        /// </summary>
        private static GameObject Ship => Find<PlayerMovement>().gameObject;

        private static int Layer(string name) => LayerMask.NameToLayer(name);

        [Fact]
        public void MoveAndTheJoystickMoveTheShipAtItsSpeedAndKeepItOnScreen()
        {
            StartScene("SampleScene");
            Transform ship = Ship.transform;

            Do("press Move 1 0", "wait 0.5");
            Assert.InRange(ship.position.x, 5f, 5.3f); // 10 units a second
            Do("wait 1", "release Move", "wait 0.5");
            // Another 1.5 s at 10 units a second would carry it to about 20, so it must have
            // stopped exactly at RightEdge.
            Assert.Equal(RightEdge, ship.position.x, 3);

            GameObject pad = Commands.Find("VirtualJoystick");
            Transform ring = ((RectTransform)Find<VirtualJoystick>().transform.parent).Find("JoystickBackground");
            Assert.False(ring.gameObject.activeSelf);
            EngineHost.PointerEvent(pad, "drag", new Vector2(960f, 340f)); // a drag with no touch down first: ignored
            Do("wait 0.1");
            // -3.5 is the ship's starting height, unchanged by the ignored drag.
            Assert.Equal(-3.5f, ship.position.y, 3);
            EngineHost.PointerEvent(pad, "down", new Vector2(960f, 540f));
            Assert.True(ring.gameObject.activeSelf);
            EngineHost.PointerEvent(pad, "drag", new Vector2(960f, 340f)); // 200 px down, beyond the 50 px ring: full speed
            Do("wait 0.5");
            Assert.InRange(ship.position.y, -5f + 0.4f, -5f + 0.41f); // from -3.5, kept above the bottom edge
            // The drag is straight down, so x stays at the edge.
            Assert.InRange(ship.position.x, RightEdge - 0.01f, RightEdge);
            EngineHost.PointerEvent(pad, "up", new Vector2(960f, 340f));
            // Left for 0.3 s at 10 units a second moves about 3 units, plus a frame or so.
            Do("press Move -1 0", "wait 0.3");
            Assert.False(ring.gameObject.activeSelf);
            Assert.InRange(ship.position.x, RightEdge - 3.4f, RightEdge - 3f); // the keys again, once the joystick is let go
        }

        [Fact]
        public void DashWhenBoughtLeavesAGhostAndAfterimagesAndASwipeDashesToo()
        {
            Saved(("UpgradeLevel_Dash_Unlock", 1));
            StartScene("SampleScene");
            // Move is held when Dash is pressed, so the dash takes the direction (1, 0); Move is
            // released at once.
            Do("wait 0.1", "press Move 1 0", "press Dash", "release Move");

            Assert.True(Logged("Dash iniciado. Direction: (1.00, 0.00)"));
            // During the dash the ship is on an intangible layer, while a ghost collider on its
            // own layer stays where the dash began.
            Assert.Equal(Layer("PlayerIntangible"), Ship.layer);
            GhostCollider ghost = Find<GhostCollider>();
            Assert.Equal(Layer("PlayerGhostActive"), ghost.gameObject.layer);
            Assert.InRange(ghost.transform.position.x, 0.1f, 0.2f); // where the dash began, a frame of the move from 0
            Assert.NotEmpty(EngineHost.FindAll<AfterimageController>());
            Do("wait 0.2");
            Assert.InRange(Ship.transform.position.x, 3f, 3.5f); // 15 units a second for 0.2 s, and the frames of the move
            // After 0.2 s the ship is back on the Player layer.
            Assert.Equal(Layer("Player"), Ship.layer);
            Do("wait 0.5");
            // Half a second later the ghost and the afterimages are gone.
            Assert.Null(Find<GhostCollider>());
            Assert.Empty(EngineHost.FindAll<AfterimageController>());

            // 0.2 + 0.5 + 1 = 1.7 s since the first dash, past its 1.5 s cooldown.
            Do("wait 1");
            // Screen y grows upward, so a press at 200 and a release at 500 after 0.2 s is a 300
            // px upward swipe, read as (0, 1).
            EngineHost.PointerPress(new Vector2(900f, 200f));
            Do("wait 0.2");
            EngineHost.PointerRelease(new Vector2(900f, 500f));
            Do("wait");
            Assert.True(Logged("Valid Swipe Detected! Direction: (0.00, 1.00)"));
            Assert.True(Logged("Dash iniciado. Direction: (0.00, 1.00)"));
        }

        [Fact]
        public void NoDashUntilBoughtNorDuringTheCooldownNorFromASlowOrShortSwipe()
        {
            StartScene("SampleScene");
            // Without the saved level, Dash neither logs nor makes a ghost.
            Do("wait 0.1", "press Dash");
            Assert.False(Logged("Dash iniciado"));
            Assert.Null(Find<GhostCollider>());

            // Starting the scene again picks up the level saved in between.
            Saved(("UpgradeLevel_Dash_Unlock", 1));
            StartScene("SampleScene");
            // The second press comes 1 s after the first, inside the 1.5 s cooldown, so only one
            // dash is logged.
            Do("wait 0.1", "press Dash", "wait 1", "press Dash");
            Assert.Single(EngineHost.Log, l => l.message.StartsWith("Dash iniciado"));
            Do("wait 0.5", "press Dash"); // the cooldown (1.5 s) is over
            Assert.Equal(2, EngineHost.Log.Count(l => l.message.StartsWith("Dash iniciado")));

            Do("wait 2");
            EngineHost.PointerPress(new Vector2(900f, 200f));
            Do("wait 0.7");
            EngineHost.PointerRelease(new Vector2(900f, 800f)); // too slow
            Do("wait");
            // A release 30 px across and 20 px up is too short; neither this swipe nor the slow
            // one is logged or dashes.
            EngineHost.PointerPress(new Vector2(900f, 200f));
            Do("wait");
            EngineHost.PointerRelease(new Vector2(930f, 220f)); // too short
            Do("wait");
            Assert.False(Logged("Valid Swipe"));
            Assert.Equal(2, EngineHost.Log.Count(l => l.message.StartsWith("Dash iniciado")));
        }

        [Fact]
        public void ThePlasmaShotAndTheMissilesWhenBoughtAndLockOnOverTheSpawnersEnemies()
        {
            Saved(("UpgradeLevel_Plasma_Gun_Unlock", 1), ("UpgradeLevel_Homing Missiles", 1));
            StartScene("SampleScene");
            // Fire pressed and released at once, before any charge time, does not fire plasma.
            Do("press Fire", "release Fire"); // not charged yet
            Assert.False(Logged("Firing Plasma!"));
            // 2.1 s of charge fills the meter to 1.
            Do("wait 2.1");
            Assert.True(Logged("Plasma Cargado!"));
            Assert.Equal(1f, Commands.Find("PlasmaChargeFill").GetComponent<UnityEngine.UI.Image>().fillAmount);
            Do("press Fire", "release Fire");
            Assert.True(Logged("Firing Plasma!"));
            Projectile plasma = Find<Projectile>();
            Assert.Equal("PlayerPlasma", plasma.gameObject.tag);
            // To one decimal, the meter drops back to 0 after the shot.
            Assert.Equal(0f, Commands.Find("PlasmaChargeFill").GetComponent<UnityEngine.UI.Image>().fillAmount, 1);

            // Brings the run to 5 s from the start, the time of the first missile volley.
            Do("wait 2.9");
            Assert.Equal(2, EngineHost.FindAll<HomingMissile>().Count()); // every 5 s, one from each fire point, at a visible enemy
            // The machine gun has been firing on its own throughout.
            Assert.NotEmpty(EngineHost.FindAll<MachineGunProjectile>());

            // Holding LockOn picks an enemy the spawner tracks and shows a reticle; cycling moves
            // to a different tracked enemy, and releasing clears both.
            Do("press LockOn");
            var movement = Find<PlayerMovement>();
            Transform first = movement.LockedOnEnemy;
            Assert.Contains(first.gameObject, Find<EnemySpawner>().ActiveEnemies);
            Assert.NotNull(Commands.Find("LockOnReticle(Clone)"));
            Do("press LockOnCycleTarget", "release LockOnCycleTarget");
            Assert.NotSame(first, movement.LockedOnEnemy);
            Assert.Contains(movement.LockedOnEnemy.gameObject, Find<EnemySpawner>().ActiveEnemies);
            Do("release LockOn");
            Assert.False(movement.IsLockOnActive);
            Assert.Null(Commands.Find("LockOnReticle(Clone)"));
        }

        [Fact]
        public void WithoutAutoFireTheMachineGunFiresWhileMachineGunFireIsHeld()
        {
            StartScene("SampleScene");
            // Build.Set writes the private useAutoFire field, so the machine gun fires only while
            // its input is held.
            Build.Set(Find<PlayerShooting>(), "useAutoFire", false);
            Do("wait 2.1"); // the first frame's bullet is gone
            Assert.Empty(EngineHost.FindAll<MachineGunProjectile>());
            Do("press MachineGunFire", "wait 0.3");
            int fired = EngineHost.FindAll<MachineGunProjectile>().Count();
            Assert.InRange(fired, 3, 5); // one every 0.1 s, from the two fire points in turn
            Do("release MachineGunFire", "wait 0.3");
            // After release no more bullets are added and some may leave, so the count can only
            // stay the same or fall.
            Assert.True(EngineHost.FindAll<MachineGunProjectile>().Count() <= fired);
        }
    }
}
