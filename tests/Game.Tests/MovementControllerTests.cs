using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MovementControllerTests : GameTest
    {
        [Fact]
        public void SmoothMovementReachesItsTargetAndStops()
        {
            SmoothMovementController mover = null;
            EngineHost.Build(() => mover = new GameObject("Boss").AddComponent<SmoothMovementController>());

            mover.MoveTo(new Vector3(3f, -2f, 0f));
            Run(0.1f);
            Assert.True(mover.IsMoving());
            Run(3f);

            Assert.False(mover.IsMoving());
            Assert.Equal(new Vector3(3f, -2f, 0f), mover.transform.position);
        }
    }
}
