// Stand-in for the Unity engine, written for this project: the host's part of 2D physics, the fixed
// step's simulation and its reset between runs.
namespace UnityEngine
{
    internal static partial class EngineHost
    {
        static partial void PhysicsStep() => Physics2D.Step(Time.fixedDeltaTime);

        static partial void ResetPhysics() => Physics2D.Reset();
    }
}
