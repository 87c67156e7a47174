/*
 * Checks that a homing missile fired upward bends toward a target moving sideways and damages it
 * once. The missile prefab only hits the HomingMine layer, the target is a mine without gravity
 * that drifts left, and the missile is given the target and a damage of 5 before the test runs for
 * two seconds.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Moves its object sideways at a constant speed.</summary>
    public class SidewaysMover : MonoBehaviour
    {
        /// <summary>
        /// Negative, so the object drifts left at 2 units a second.
        /// </summary>
        public float speed = -2f;

        /// <summary>
        /// Scaled by Time.deltaTime, so the speed does not depend on the frame rate.
        /// </summary>
        private void Update() => transform.position += new Vector3(speed * Time.deltaTime, 0f, 0f);
    }

    public class HomingMissileTests : GameTest
    {
        [Fact]
        public void AMissileSteersOntoAMovingTargetAndDamagesIt()
        {
            GameObject missilePrefab = EngineHost.Prefab("HomingMissile", go =>
            {
                go.layer = LayerMask.NameToLayer("PlayerProjectile");
                go.AddComponent<CircleCollider2D>().isTrigger = true;
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                HomingMissile prefabMissile = go.AddComponent<HomingMissile>();
                // A mask with only the HomingMine layer's bit set, so the missile can hit only
                // that layer.
                Play.Build.Set(prefabMissile, "hitLayers", (LayerMask)(1 << LayerMask.NameToLayer("HomingMine")));
            });
            HomingMine target = null;
            EngineHost.Build(() =>
            {
                var camera = new GameObject("Main Camera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
                camera.transform.position = new Vector3(0f, 0f, -10f);

                var mine = new GameObject("Mine") { layer = LayerMask.NameToLayer("HomingMine") };
                mine.transform.position = new Vector3(4f, 3f, 0f);
                // Without gravity, SidewaysMover is the only thing that moves the mine.
                mine.AddComponent<Rigidbody2D>().gravityScale = 0f;
                target = mine.AddComponent<HomingMine>();
                mine.AddComponent<SidewaysMover>();
            });
            Run(0.1f);

            // As PlayerShooting fires it: at the fire point, facing up, then the target and the damage.
            GameObject missile = Object.Instantiate(missilePrefab, new Vector3(0f, -3f, 0f), Quaternion.identity);
            // The 5 here is the damage that the "took 5 damage" log line reports.
            missile.GetComponent<HomingMissile>().Initialize(target.transform, 5f);
            Run(2f);

            Assert.True(missile == null);
            // Exactly one damage line: the missile hits once and is gone.
            Assert.Single(EngineHost.Log, l => l.message.Contains("HomingMine took 5 damage"));
        }
    }
}
