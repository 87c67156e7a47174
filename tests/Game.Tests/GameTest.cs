using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Play;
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

        /// <summary>Starts the game on a scene as the start does (its first frame run).</summary>
        protected void StartScene(string scene, int seed = 0) => Assert.True(Session.Start(scene, DataDir, seed));

        /// <summary>Applies input lines as the start does; returns what they print besides the log.</summary>
        protected static List<string> Do(params string[] lines) => lines.SelectMany(Commands.Apply).ToList();

        /// <summary>The text shown by the active object of that name ("Name#2" for the second).</summary>
        protected static string TextOf(string name) => Commands.Find(name)?.GetComponent<TMPro.TMP_Text>()?.text;

        /// <summary>Saves PlayerPrefs as a previous session would have left them.</summary>
        protected void Saved(params (string key, int value)[] prefs)
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllLines(Path.Combine(DataDir, "playerprefs.txt"), prefs.Select(p => p.key + "\t" + p.value));
        }

        /// <summary>A tutorial popup on screen is answered with a key, as a player does; returns its message, if any.</summary>
        internal static string AnswerTutorialPopup()
        {
            GameObject popup = EngineHost.Find("TutorialText");
            if (popup == null) return null;
            EngineHost.HoldKey(KeyCode.Space);
            return popup.GetComponent<UnityEngine.UI.Text>().text;
        }

        protected static T Find<T>() where T : UnityEngine.Object => EngineHost.FindAll<T>().FirstOrDefault();

        protected static void Run(float seconds) => EngineHost.Run(seconds);

        protected internal static bool Logged(string fragment) => EngineHost.Log.Any(l => l.message.Contains(fragment));

        public void Dispose()
        {
            EngineHost.Reset();
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }
    }
}
