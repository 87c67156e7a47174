/*
 * Plays the scripted run from the menu and checks that the score comes only from kills logged with
 * 15 XP.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void TheReadmeRunStartsFromTheMenuAndKillsEnemiesThroughSeveralWaves()
        {
            // Climbs up from the working directory to the folder holding Game.slnx, then feeds
            // every line of play/run.txt to Do.
            string root = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(root, "Game.slnx"))) root = Path.GetDirectoryName(root);
            StartScene("MainMenu");

            var printed = Do(File.ReadAllLines(Path.Combine(root, "play", "run.txt")));

            Assert.True(Logged("Cargando escena de juego: SampleScene"));
            Assert.True(Logged("oleada 2"));
            // Each "Ganados 15 XP" line in the log must add exactly 10 to the score, and at least
            // 30 means three kills.
            Assert.Equal(EngineHost.Log.Count(l => l.message.StartsWith("Ganados 15 XP")) * 10, Find<GameManager>().Score);
            Assert.True(Find<GameManager>().Score >= 30);
            Assert.Contains($"ScoreText: Score: {Find<GameManager>().Score}", printed);
        }
    }
}
