using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from a reset engine, with PlayerPrefs in a fresh folder.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Debug.Echo = false;
            EngineHost.Reset(DataDir);
        }

        protected static void Run(float seconds) => EngineHost.Run(seconds);

        protected static bool Logged(string fragment) => EngineHost.Log.Any(l => l.message.Contains(fragment));

        public void Dispose()
        {
            EngineHost.Reset();
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }
    }
}
