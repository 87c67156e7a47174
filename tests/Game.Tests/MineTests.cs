/*
 * Tests homing mines and falling obstacles in the run scene. Each mine test first fast-forwards to
 * the elite wave with the MineLayer spared and waits for its first mine. It then kills the layer,
 * parks that mine at the top left and clones it wherever the test needs a fresh mine, so every
 * laid mine shares one set-up. The obstacle test instead kills each enemy as it appears until a
 * rock falls off-centre.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MineTests : RunTest
    {
        /// <summary>Runs to the wave of the MineLayer and takes its first mine as the model of the mines the test lays.</summary>
        private GameObject FirstMine(params string[] spared)
        {
            StartScene("SampleScene");
            SteerTo(-7f);
            FastForwardTo("Oleada de Élite", spared.Append("MineLayer").ToArray());
            HomingMine mine = null;
            // Waits up to 8 s for the first mine; the assignment inside the predicate keeps the
            // instance it found.
            RunUntil(() => (mine = Find<HomingMine>()) != null, 8f, "the MineLayer's first mine");
            Assert.Equal(HomingMine.MineState.Idle, mine.currentState);
            // 1000 damage kills the layer, so no further mines are laid during the test.
            Enemies.First(e => e.name.StartsWith("MineLayer")).GetComponent<EnemyHealth>().TakeDamage(1000f);
            LeavePowerUps();
            mine.transform.position = new Vector3(-8f, 4.5f, 0f);
            SteerTo(0f);
            return mine.gameObject;
        }

        /// <summary>
        /// A copy of the model placed at (x, y), returned as its HomingMine.
        /// </summary>
        private static HomingMine Lay(GameObject model, float x, float y) =>
            Object.Instantiate(model, new Vector3(x, y, 0f), Quaternion.identity).GetComponent<HomingMine>();

        [Fact]
        public void AMineArmsNearThePlayerChasesItAndExplodes()
        {
            GameObject model = FirstMine();
            HomingMine mine = Lay(model, 2.5f, -3.5f);
            // Laid 2.5 units right of the ship's column and near its height, close enough to start
            // charging within 0.1 s.
            RunUntil(() => mine.currentState == HomingMine.MineState.Charging, 0.1f, "the mine arming");
            Assert.True(mine.transform.Find("ChargeGlow").gameObject.activeSelf);
            RunUntil(() => mine.currentState == HomingMine.MineState.Seeking, 1f, "the mine charged");
            Assert.True(Logged("¡Mina cargada! Persiguiendo al jugador."));
            RunUntil(() => mine == null, 1f, "the mine reaching the player");
            // From 100 to 80: the explosion takes 20 health and shakes the camera.
            Assert.Equal(80f, Health.CurrentHealth);
            Assert.True(Logged("[CameraShake] TriggerShake llamado. Duración: 0.2, Magnitud: 0.15."));

            // A mine that leaves the view for a moment, within its off-screen margin, and comes back stays.
            model.transform.position = new Vector3(-9.6f, 4.5f, 0f);
            Run(0.5f);
            model.transform.position = new Vector3(-8f, 4.5f, 0f);
            Run(2f);
            Assert.True(model != null);
        }

        [Fact]
        public void AMineCanBeCutShotOrBattedIntoAnEnemy()
        {
            Saved(("UpgradeLevel_Special_Attack_Unlock", 1));
            GameObject model = FirstMine("Tracer");
            // Invulnerable, so the mines' hits cannot end the run before the checks.
            Health.SetInvulnerable(true);
            // One mine is given to the special attack; the other is laid at x 0, in the line of
            // the ship's machine gun, to be shot.
            HomingMine cut = Lay(model, -6f, 3f), shot = Lay(model, 0f, 0f);

            Find<GameManager>().InitiateAutomaticSpecialAttack(cut.gameObject);
            RunUntil(() => cut == null && shot == null, 3f, "the cut and the shot");
            Assert.True(Logged("¡MINA CORTADA POR SPECIAL ATTACK!"));
            Assert.True(Logged("HomingMine took"));

            // The mine is laid between the ship and the Tracer, so that it flies away from the machine gun's line.
            float tracer = Enemies[0].transform.position.x, side = tracer > 0f ? 1f : -1f;
            SteerTo(tracer - 4f * side);
            HomingMine batted = Lay(model, Player.transform.position.x + 2.5f * side, -3.5f);
            RunUntil(() => Vector3.Distance(batted.transform.position, Player.transform.position) < 2f, 2f, "the mine chasing");
            // Deflect is pressed only once the mine has come within 2 units of the ship.
            Do("press Deflect");
            RunUntil(() => batted == null, 2f, "the batted mine hitting");
            Assert.True(Logged("¡Mina bateada! Nuevo objetivo: Tracer(Clone)"));
            Assert.True(Logged("[HomingMine] CONDICIÓN CUMPLIDA: Estado es Batted y la capa es la del enemigo."));
        }

        [Fact]
        public void ObstaclesFallAreStoppedAndPushedByShotsAndGoBelowTheScreen()
        {
            StartScene("SampleScene");
            Obstacle rock = null;
            // A rock away from the middle, the enemies shot down as they come.
            RunUntil(() =>
            {
                // Every enemy is killed on every poll, so none can hit the ship during the wait of
                // up to 60 s for a rock more than 1.5 units off the centre.
                foreach (GameObject enemy in Enemies) enemy.GetComponent<EnemyHealth>().TakeDamage(1000f);
                return (rock = EngineHost.FindAll<Obstacle>().FirstOrDefault(o => Mathf.Abs(o.transform.position.x) > 1.5f)) != null;
            }, 60f, "a rock");
            var body = rock.GetComponent<Rigidbody2D>();
            Run(1f);
            // After a second a free rock falls at between 1 unit a second and its downwardSpeed
            // plus a 0.2 margin.
            Assert.InRange(body.linearVelocity.y, -rock.downwardSpeed - 0.2f, -1f);
            SteerTo(rock.transform.position.x);
            Run(0.5f);
            // With the ship under it for half a second, the shots bring its vertical speed to
            // between -1 and 0.5.
            Assert.InRange(body.linearVelocity.y, -1f, 0.5f);
            // Steered away, the rock falls again and must be gone within 20 s.
            SteerTo(0f);
            RunUntil(() => rock == null, 20f, "the rock gone");
        }
    }
}
