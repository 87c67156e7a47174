// The start's SampleScene: the drone companions: DroneManager on the player with its drone prefab, and the
// DroneSystemDebugger (keys D, 1-4, R).
using UnityEngine;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        static partial void Drones(Parts parts)
        {
            Set(parts.Player.AddComponent<DroneManager>(), "dronePrefab", CompanionDronePrefab());
            Obj("DroneSystemDebugger", null, typeof(DroneSystemDebugger));
        }

        /// <summary>A drone: its sprite (turned towards its target) and the line of its laser.</summary>
        static GameObject CompanionDronePrefab() => EngineHost.Prefab("CompanionDrone", drone =>
        {
            var sprite = drone.AddComponent<SpriteRenderer>();
            sprite.sprite = Assets.BlankSprite;
            var laser = drone.AddComponent<LineRenderer>();
            Set(drone.AddComponent<DroneController>(),
                "droneSprite", sprite,
                "laserLine", laser,
                "laserStartSounds", new[] { AudioClip.Create("DroneLaserStart", 0.3f) },
                "laserLoopSounds", new[] { AudioClip.Create("DroneLaserLoop", 1f) },
                "laserEndSounds", new[] { AudioClip.Create("DroneLaserEnd", 0.3f) });
        });
    }
}
