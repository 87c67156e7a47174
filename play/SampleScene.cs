// The start's SampleScene (the run), built in code as the editor's scene file would hold it. Each
// part of the scene is built in its own file; this one runs them in order and holds what they
// share.
using System.Collections.Generic;
using UnityEngine;

namespace Play
{
    public static partial class SampleScene
    {
        /// <summary>What the parts of the scene hand on to each other while it is built.</summary>
        public sealed class Parts
        {
            public Camera Camera;
            public Canvas Hud;
            public GameObject Player;
            public EnemySpawner Spawner;
            public DifficultyDirector Director;
            /// <summary>Every enemy prefab of the waves; the Tracer among them (SampleScene.Enemies.cs).</summary>
            public List<GameObject> EnemyPrefabs = new List<GameObject>();
            public GameObject Tracer;
        }

        public static void Build()
        {
            var parts = new Parts();
            Core(parts);
            Hud(parts);
            Player(parts);
            Enemies(parts);
            PlayerAbilities(parts);
            Rewards(parts);
            Hazards(parts);
            Boss(parts);
            Drones(parts);
            Menus(parts);
            Presentation(parts);
        }

        // Parts that other files add to the scene (each is optional until its file exists).
        static partial void PlayerAbilities(Parts parts);
        static partial void Rewards(Parts parts);
        static partial void Hazards(Parts parts);
        static partial void Boss(Parts parts);
        static partial void Drones(Parts parts);
        static partial void Menus(Parts parts);
        static partial void Presentation(Parts parts);
    }
}
