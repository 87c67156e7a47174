// Stand-in for the Unity engine, written for this project: the project's 2D physics settings, the
// layer collision matrix (which layers ignore each other), as the game's scripts expect it.
namespace UnityEngine
{
    internal static partial class ProjectSettings
    {
        private static bool[,] ignoredLayers;

        internal static bool LayersCollide(int a, int b)
        {
            ignoredLayers ??= BuildCollisionMatrix();
            return !ignoredLayers[a, b];
        }

        private static bool[,] BuildCollisionMatrix()
        {
            var ignored = new bool[32, 32];
            void Ignore(string layer, params string[] others)
            {
                int a = LayerIndex(layer);
                foreach (string other in others)
                {
                    int b = LayerIndex(other);
                    ignored[a, b] = ignored[b, a] = true;
                }
            }

            // PlayerHealth.SetIntangible moves the player here so that it passes through whatever could hurt it
            // (and its own shots and dash ghost); pickups still reach it.
            Ignore("PlayerIntangible", "Player", "PlayerIntangible", "PlayerProjectile", "PlayerGhostActive", "Enemy", "EnemyProjectile",
                "BossProjectile", "BossDive", "BossPhasing", "TracerLaser", "HomingMine", "BattedProjectiles");
            // The player's own shots and its dash ghost (PlayerMovement) leave it alone.
            Ignore("Player", "PlayerProjectile", "PlayerGhostActive");
            // The ghost (GhostCollider) meets only what its masks look for: boss shots, the tracer's laser, the
            // diving boss, enemies and mines; not the player's side.
            Ignore("PlayerGhostActive", "PlayerGhostActive", "PlayerProjectile", "Pickup");
            // A batted enemy (EnemyHealth) flies away from the player and hits only other enemies.
            Ignore("BattedProjectiles", "Player", "PlayerGhostActive");
            // The boss while phasing back to its place (BossMovement) is not touched by the player's side.
            Ignore("BossPhasing", "Player", "PlayerProjectile", "PlayerGhostActive");
            return ignored;
        }
    }
}
