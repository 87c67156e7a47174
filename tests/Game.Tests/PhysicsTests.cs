using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Records the trigger messages that its object receives.</summary>
    public class TriggerRecorder : MonoBehaviour
    {
        public readonly List<Collider2D> Entered = new List<Collider2D>();
        public readonly List<Collider2D> Exited = new List<Collider2D>();

        private void OnTriggerEnter2D(Collider2D other) => Entered.Add(other);
        private void OnTriggerExit2D(Collider2D other) => Exited.Add(other);
    }

    public class PhysicsTests : GameTest
    {
        private static T Make<T>(string name, Vector3 position, string layer = "Default") where T : Collider2D
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.layer = LayerMask.NameToLayer(layer);
            return go.AddComponent<T>();
        }

        [Fact]
        public void BodyMovesByItsVelocity()
        {
            Rigidbody2D body = null;
            EngineHost.Build(() =>
            {
                body = new GameObject("Body").AddComponent<Rigidbody2D>();
                body.gravityScale = 0f;
                body.linearVelocity = new Vector2(2f, -1f);
            });

            Run(1f);

            Assert.InRange(body.transform.position.x, 1.95f, 2.05f);
            Assert.InRange(body.transform.position.y, -1.03f, -0.97f);
        }

        [Fact]
        public void TriggerOverlapEntersOnceOnBothSidesThenExitsWhenApart()
        {
            CircleCollider2D shot = null, enemy = null;
            EngineHost.Build(() =>
            {
                shot = Make<CircleCollider2D>("Shot", new Vector3(0f, 0f, 0f));
                shot.isTrigger = true;
                shot.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
                shot.gameObject.AddComponent<TriggerRecorder>();
                enemy = Make<CircleCollider2D>("Enemy", new Vector3(0.6f, 0f, 0f));
                enemy.gameObject.AddComponent<TriggerRecorder>();
            });
            var shotLog = shot.GetComponent<TriggerRecorder>();
            var enemyLog = enemy.GetComponent<TriggerRecorder>();

            Run(0.2f);
            Assert.Equal(new[] { enemy }, shotLog.Entered);
            Assert.Equal(new[] { shot }, enemyLog.Entered);
            Assert.Empty(shotLog.Exited);

            enemy.transform.position = new Vector3(3f, 0f, 0f);
            Run(0.1f);
            Assert.Equal(new[] { enemy }, shotLog.Exited);
            Assert.Equal(new[] { shot }, enemyLog.Exited);
            Assert.Single(shotLog.Entered);
        }

        [Fact]
        public void IgnoredLayersReportNothing()
        {
            CircleCollider2D player = null;
            EngineHost.Build(() =>
            {
                player = Make<CircleCollider2D>("Player", Vector3.zero, "PlayerIntangible");
                player.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
                player.gameObject.AddComponent<TriggerRecorder>();
                CircleCollider2D enemy = Make<CircleCollider2D>("Enemy", Vector3.zero, "Enemy");
                enemy.isTrigger = true;
            });

            Run(0.2f);

            Assert.Empty(player.GetComponent<TriggerRecorder>().Entered);
        }

        [Fact]
        public void RaycastHitsTheNearestColliderOnTheMaskOnly()
        {
            CapsuleCollider2D far = null;
            EngineHost.Build(() =>
            {
                Make<CircleCollider2D>("Near", new Vector3(2f, 0f, 0f), "Enemy");
                far = Make<CapsuleCollider2D>("Far", new Vector3(5f, 0f, 0f), "Player");
                far.size = new Vector2(1f, 1f);
            });
            Run(0.1f);

            RaycastHit2D hit = Physics2D.Raycast(Vector2.zero, Vector2.right, 10f, 1 << LayerMask.NameToLayer("Player"));
            Assert.Same(far, hit.collider);
            Assert.Equal(new Vector2(4.5f, 0f), hit.point);
            Assert.Equal(Vector2.left, hit.normal);

            RaycastHit2D nearHit = Physics2D.Raycast(Vector2.zero, Vector2.right, 10f, ~0);
            Assert.Equal("Near", nearHit.collider.name);

            Assert.Null(Physics2D.Raycast(Vector2.zero, Vector2.up, 10f, ~0).collider);
        }
    }
}
