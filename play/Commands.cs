// The start's input lines (shared/DESIGN.md): each line is applied, then frames run as it asks.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Play
{
    public static class Commands
    {
        /// <summary>Applies one input line; returns what it prints besides the game's log.</summary>
        public static IEnumerable<string> Apply(string line)
        {
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return Array.Empty<string>();
            switch (words[0])
            {
                case "wait":
                    EngineHost.Run(words.Length > 1 ? Number(words[1]) : EngineHost.FrameTime);
                    break;
                case "menu":
                    if (words.Length < 3) return Error(line, "menu Name Item");
                    GameObject target = EngineHost.Find(words[1]);
                    if (target == null) return Error(line, $"no active object named '{words[1]}'");
                    if (!EngineHost.ContextMenu(target, string.Join(" ", words, 2, words.Length - 2)))
                        return Error(line, $"no context menu item '{string.Join(" ", words, 2, words.Length - 2)}' on '{words[1]}'");
                    EngineHost.Frame();
                    break;
                case "scene":
                    if (words.Length < 2) return Error(line, "scene Name");
                    EngineHost.LoadScene(words[1]);
                    EngineHost.Frame();
                    break;
                default:
                    return Error(line, "unknown command");
            }
            return Array.Empty<string>();
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private static IEnumerable<string> Error(string line, string why) => new[] { $"? {line.Trim()}: {why}" };
    }
}
