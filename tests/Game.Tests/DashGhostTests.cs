/*
 * Plays SampleScene with upgrade levels saved beforehand, dashes so that the ghost left behind
 * lands on a boss shot, a tracer's laser trigger or a spawned drone, and then checks the log
 * lines, Time.timeScale and the ship's layer that follow. DashInto is the shared step: it presses
 * Dash, moves the target onto the ghost and gives physics a moment to report the overlap. Any test
 * that uses a boss must call SeeLaserTutorial first, because the first boss shot opens a tutorial
 * that holds time until Space is pressed. The dash cooldown runs in scaled time, so a second dash
 * needs extra waiting after any slow motion.
 */
using System.Linq;
using Play;
using UnityEngine;
using Xunit;
using static Play.Build;

namespace Game.Tests
{
    /// <summary>
    /// What the dash ghost meets in SampleScene (a boss shot, a tracer's laser, an enemy), with
    /// the unlocks bought in an earlier session. The boss, its shot and the tracer are made here as
    /// small stand-ins for the scene's own.
    /// </summary>
    public class DashGhostTests : GameTest
    {
        /// <summary>
        /// Looked up again on every read, so after a phase shift it gives the ship's new position
        /// and layer.
        /// </summary>
        private static Transform Ship => Find<PlayerMovement>().transform;

        /// <summary>Dashes (up, from where the ship is) and puts the thing at the ghost left behind.</summary>
        private static void DashInto(GameObject thing)
        {
            Do("press Dash");
            // The ghost only exists once Dash has been pressed, so this lookup has to come after
            // the press; the target is moved onto the ghost, not the other way round.
            thing.transform.position = Find<GhostCollider>().transform.position;
            // A short wait so that the trigger overlap is reported and handled before the caller's
            // assertions run.
            Do("wait 0.05");
        }

        /// <summary>A boss shot as LaserBeamAbility fires it: on BossProjectile, falling slowly, from the shooter.</summary>
        private static GameObject BossShot(Transform shooter)
        {
            // The name BossLaser is what the interception log line checked later ends with.
            GameObject go = Body("BossLaser", null, 0.2f, true, true, "BossProjectile", "EnemyProjectile");
            // Starts far below the screen, so it touches nothing until DashInto moves it onto the
            // ghost.
            go.transform.position = new Vector3(0f, -20f, 0f);
            // A 180° turn about z points the shot's up axis downward.
            go.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            // The shooter passed here is the boss the thrown wings later fly to, as the "hacia
            // TestBoss" log lines show.
            go.AddComponent<BossLaserProjectile>().Initialize(shooter, 2f, 10f, false, 0f, null, false);
            return go;
        }

        /// <summary>A tracer (TracerMovement) and the trigger it lays along its laser (LaserTriggerInfo).</summary>
        private static (TracerMovement tracer, GameObject laser) Tracer()
        {
            GameObject tracerGo = Obj("Tracer");
            // Placed on screen, away from the ship, so that a phase shift's move toward it can be
            // measured.
            tracerGo.transform.position = new Vector3(3f, 3f, 0f);
            var tracer = tracerGo.AddComponent<TracerMovement>();
            GameObject laser = Obj("TracerLaserTrigger");
            // The trigger goes on the TracerLaser layer, which is the layer the ghost treats as a
            // tracer's ray.
            laser.layer = LayerMask.NameToLayer("TracerLaser");
            // Kept far below the screen until a dash places it.
            laser.transform.position = new Vector3(0f, -20f, 0f);
            laser.AddComponent<CapsuleCollider2D>().isTrigger = true;
            // This owner link ties the laser back to the tracer named as the phase shift's target.
            laser.AddComponent<LaserTriggerInfo>().owner = tracer;
            return (tracer, laser);
        }

        /// <summary>The first boss shot of a run shows the laser tutorial, which holds time until a key.</summary>
        private static void SeeLaserTutorial(Transform boss)
        {
            GameObject shot = BossShot(boss);
            // Space closes the tutorial; the waits on either side let it open and then let time
            // resume.
            Do("wait 0.5", "key Space", "wait 0.5");
            // The shot is removed so that it cannot hit the ship later in the test.
            Object.Destroy(shot);
        }

        private static GameObject SpawnedEnemy()
        {
            Do("wait 3.1"); // the spawner's first drones, just above the screen
            // Skips spawner entries that already compare equal to null because the object was
            // destroyed; throws if there are none at all.
            return Find<EnemySpawner>().ActiveEnemies.First(e => e != null);
        }

        [Fact]
        public void TheGhostOnABossShotThrowsTheWingsAndTwoWingsOnTheBossStartTheFinisher()
        {
            // Level 1 of Dash and Counter Attack unlocks the wings; the Special Attack is not
            // bought here.
            Saved(("UpgradeLevel_Dash_Unlock", 1), ("UpgradeLevel_Counter_Attack_Unlock", 1));
            StartScene("SampleScene");
            GameObject boss = Body("TestBoss", null, 0.5f, false, true, "Enemy", "Enemy");
            boss.transform.position = new Vector3(-4f, 3f, 0f);
            SeeLaserTutorial(boss.transform);

            // The first interception throws the right wing and starts slow motion at 0.25 for 1.5
            // s.
            DashInto(BossShot(boss.transform));
            Assert.True(Logged("Ghost intercepted Boss Projectile: BossLaser"));
            Assert.True(Logged("Slow motion activated! Factor: 0.25, Duration: 1.5"));
            Assert.Equal(0.25f, Time.timeScale);
            Assert.True(Logged("Lanzando Ala Derecha hacia TestBoss"));
            Assert.False(Commands.Find("RightWing") != null);
            // Waiting 1.6 s goes past the 1.5 s slow motion, so the time scale is back to 1 when
            // checked.
            Do("wait 1.6");
            Assert.True(Logged("Ala 1 encajada en TestBoss."));
            Assert.Equal(1f, Time.timeScale);

            Do("wait 1", "press Move 0 -1", "wait 0.2", "release Move"); // the dash's cooldown counts in scaled time
            // The second interception throws the left wing; two wings lodged in the same boss set
            // off the finisher.
            DashInto(BossShot(boss.transform));
            Assert.True(Logged("Lanzando Ala Izquierda hacia TestBoss"));
            Do("wait 3");
            Assert.True(Logged("Ala 2 encajada en TestBoss."));
            Assert.True(Logged("Ejecutando FINISHER sobre TestBoss"));
            Assert.True(Logged("Finisher on TestBoss complete. Destroying 2 wings."));
            Do("wait 0.1");
            // After the finisher no WingProjectile is left in the scene.
            Assert.Empty(EngineHost.FindAll<WingProjectile>());
        }

        [Fact]
        public void TheGhostOnATracersLaserPhaseShiftsBehindTheTracerAndSlashesIt()
        {
            // Dash plus Special Attack, so intercepting a tracer's laser leads to the phase shift
            // and the slash.
            Saved(("UpgradeLevel_Dash_Unlock", 1), ("UpgradeLevel_Special_Attack_Unlock", 1));
            StartScene("SampleScene");
            var (tracer, laser) = Tracer();
            // Lets the tracer and its trigger settle before the dash.
            Do("wait 0.1");

            DashInto(laser);
            Assert.True(Logged("Ghost ha interceptado un rayo de Trazador!"));
            Assert.True(Logged("Slow motion activated! Factor: 0.2, Duration: 0.8"));
            Assert.True(Logged("¡Salto de Fase activado! Objetivo: Tracer"));
            // A range of 1.8 to 2.2 puts the ship about 2 units from the tracer after the shift.
            Assert.InRange(Vector3.Distance(Ship.position, tracer.transform.position), 1.8f, 2.2f);
            // The ghost is used up by the interception.
            Assert.Null(Find<GhostCollider>());
            Assert.True(Logged("ExecuteSpecialAttack triggered for: Tracer"));
            // The ship is intangible while the slash runs and is back on the Player layer once it
            // ends.
            Assert.Equal(LayerMask.NameToLayer("PlayerIntangible"), Ship.gameObject.layer);
            Do("wait 1");
            // One second is past the 0.8 s slow motion, so both the time restore and the end of
            // the slash are logged.
            Assert.True(Logged("Time restored to normal by TimeManager."));
            Assert.True(Logged("Special Attack Routine Finished (Success: True"));
            Assert.Equal(LayerMask.NameToLayer("Player"), Ship.gameObject.layer);
        }

        [Fact]
        public void ATracerGoneDuringThePhaseShiftsWaitLeavesNoSlashAndNoError()
        {
            Saved(("UpgradeLevel_Dash_Unlock", 1), ("UpgradeLevel_Special_Attack_Unlock", 1));
            StartScene("SampleScene");
            var (tracer, laser) = Tracer();
            // Dashes without DashInto, so that the frames that follow can be stepped one at a
            // time.
            Do("wait 0.1", "press Dash");
            laser.transform.position = Find<GhostCollider>().transform.position;
            // Steps at most five frames and stops on the first one that logs the phase shift, so
            // the tracer can be removed during the shift's wait.
            for (int frame = 0; frame < 5 && !Logged("¡Salto de Fase activado!"); frame++) EngineHost.Frame();
            Assert.True(Logged("¡Salto de Fase activado!"));
            // DestroyImmediate removes the tracer at once, before the shift reaches its slash.
            Object.DestroyImmediate(tracer.gameObject);

            Do("wait 1.5");
            // The slash is still called and gets a null enemy; the next checks expect no exception
            // and the ship back on the Player layer.
            Assert.True(Logged("ExecuteSpecialAttack called with null enemy."));
            Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
            Assert.Equal(LayerMask.NameToLayer("Player"), Ship.gameObject.layer);
        }

        [Fact]
        public void TheGhostOnAnEnemySlowsTimeAndTheSpecialSlashCutsIt()
        {
            Saved(("UpgradeLevel_Dash_Unlock", 1), ("UpgradeLevel_Special_Attack_Unlock", 1));
            StartScene("SampleScene");
            GameObject drone = SpawnedEnemy();

            DashInto(drone);
            Assert.True(Logged("Ghost triggered Auto Special Attack on: Drone(Clone)"));
            // An enemy interception slows time to 0.1, lower than the boss shot's 0.25 and the
            // laser's 0.2.
            Assert.Equal(0.1f, Time.timeScale);
            Assert.True(Logged("ExecuteSpecialAttack triggered for: Drone(Clone)"));
            Assert.Null(Find<GhostCollider>());
            Do("wait 1");
            // Uses Unity's null comparison, which is true once the drone has been destroyed by the
            // slash.
            Assert.True(drone == null);
            Assert.True(Logged("Special Attack Routine Finished (Success: True"));
            // By 2.1 s after the dash the slow motion is over and the time scale is 1 again.
            Do("wait 1.1");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void UnboughtTheWingsStayAndTheSlashFallsBackToBattingForATracerOnly()
        {
            // Only Dash is bought: no wings and no slash.
            Saved(("UpgradeLevel_Dash_Unlock", 1));
            StartScene("SampleScene");
            GameObject boss = Body("TestBoss", null, 0.5f, false, true, "Enemy", "Enemy");
            boss.transform.position = new Vector3(-4f, 3f, 0f);
            SeeLaserTutorial(boss.transform);
            // Only the laser trigger is needed; the tracer itself is discarded.
            var (_, laser) = Tracer();

            GameObject drone = SpawnedEnemy();
            DashInto(drone);
            // Without the slash, a drone that is not a tracer gets no special attack, so it is
            // still alive a second later.
            Assert.True(Logged("Slash no desbloqueado y el enemigo no es un Tracer - No se aplica special attack"));
            Do("wait 1");
            Assert.True(drone != null);

            Do("wait 3"); // the dash's cooldown counts in scaled time
            DashInto(laser);
            // For a tracer the fallback is a bat applied to that tracer only.
            Assert.True(Logged("Slash no desbloqueado - Aplicando bateo alternativo solo al Tracer"));

            Do("wait 2.5");
            // The boss shot is still intercepted, but with Counter Attack unbought no wing is
            // thrown, no slow motion starts and no WingProjectile exists.
            DashInto(BossShot(boss.transform));
            Assert.True(Logged("Ghost intercepted Boss Projectile: BossLaser"));
            Assert.False(Logged("Lanzando Ala"));
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineHost.FindAll<WingProjectile>());
        }
    }
}
