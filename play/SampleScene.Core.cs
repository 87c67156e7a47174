// The start's SampleScene: the camera, the event system and the run's managers.
using System.Collections.Generic;
using UnityEngine;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>
        /// Core fills parts.Camera, parts.Director and parts.Spawner. Enemies writes its enemies
        /// and waves into the director and spawner, so Core has to run before it.
        /// </summary>
        static void Core(Parts parts)
        {
            parts.Camera = MainCamera();
            parts.Camera.gameObject.AddComponent<CameraShake>();
            EventSystem();
            Obj("MetaProgressionManager", null, typeof(MetaProgressionManager));
            Obj("GameManager", null, typeof(GameManager));
            Obj("TimeManager", null, typeof(TimeManager));
            parts.Director = Obj("DifficultyDirector").AddComponent<DifficultyDirector>();
            parts.Spawner = Obj("EnemySpawner").AddComponent<EnemySpawner>();
            // The spawner sits at y 6, the same height At uses for its explicit spawn positions.
            parts.Spawner.transform.position = new Vector3(0f, 6f, 0f);
        }
    }
}
