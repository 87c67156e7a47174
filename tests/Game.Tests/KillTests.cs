/*
 * Plays SampleScene and checks what kills give: score, XP, combo, damage numbers, gold, a camera
 * shake and the removal of health bars. It then stuns one drone, cuts another with the automatic
 * special attack and kills a third that has been renamed as a miniboss.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class KillTests : RunTest
    {
        [Fact]
        public void ShootingDownTheFirstWaveScoresGivesXpComboAndRewards()
        {
            StartScene("SampleScene");
            RunUntil(() => Enemies.Count > 0, 5f, "a drone");
            Run(0.1f);
            // One health bar for the drone and one more before any kill; after the wave only one
            // is left.
            Assert.Equal(2, EngineHost.FindAll<HealthBar>().Count());
            ShootDownTheFirstWave();

            Assert.Single(EngineHost.FindAll<HealthBar>());
            Assert.True(Logged("[CameraShake] TriggerShake llamado. Duración: 0.2, Magnitud: 0.15."));
            Assert.Equal("Score: 30", TextOf("ScoreText"));
            Assert.Equal("LVL 1", TextOf("LevelText"));
            // Three drones give 30 points and 45 XP, which is 15 each and still level 1.
            Assert.Equal(45, Find<PlayerProgression>().CurrentXP);
            Assert.Equal("x3", TextOf("ComboText"));
            Assert.True(Logged("Inicializando número de daño"));
            // Gold falls in a range, since the rewards vary.
            Assert.InRange(Pref("Currency_Gold"), 12, 100);
        }

        [Fact]
        public void AStunHoldsAnEnemyAndTheSpecialCutLeavesTwoHalvesAndTheRewards()
        {
            // The Special Attack has to be bought for the automatic cut to work.
            Saved(("UpgradeLevel_Special_Attack_Unlock", 1));
            StartScene("SampleScene");
            SteerTo(8f);
            RunUntil(() => Enemies.Count == 3, 5f, "the first wave");
            GameObject stunned = Enemies[0], cut = Enemies[1], miniboss = Enemies[2];
            stunned.GetComponent<Stunnable>().TriggerStun(1f);
            float y = stunned.transform.position.y;
            Run(0.5f);
            // Half a second into a 1 s stun the drone has not moved, to two decimals.
            Assert.Equal(y, stunned.transform.position.y, 2);
            Run(1f);
            // Once the stun has ended it is moving down again.
            Assert.True(stunned.transform.position.y < y - 0.5f);

            Find<GameManager>().InitiateAutomaticSpecialAttack(cut);
            CutEnemyPiece piece = null;
            RunUntil(() => (piece = Find<CutEnemyPiece>()) != null, 2f, "the cut");
            // The cut drone is the only kill so far, worth 10.
            Assert.Equal("Score: 10", TextOf("ScoreText"));
            Transform left = piece.transform.Find("LeftHalf"), right = piece.transform.Find("RightHalf");
            Run(0.3f);
            // The halves move apart by more than 1 unit within 0.3 s.
            Assert.True(right.position.x - left.position.x > 1f);
            RunUntil(() => piece == null, 1f, "the halves exploding");

            // An enemy named a miniboss and identified by its name is rewarded as a miniboss, not as a boss.
            miniboss.name = "MiniBossDrone";
            miniboss.GetComponent<EnemyIdentifier>().preferredMethod = EnemyIdentificationMethod.Name;
            // Damage of 1000 kills it, and the log should place it in the miniboss category.
            miniboss.GetComponent<EnemyHealth>().TakeDamage(1000f);
            Assert.True(Logged("categoría 'miniboss'"));
        }
    }
}
