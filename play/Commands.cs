// The start's input lines: each line is applied, then frames run as it asks.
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
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the runs. So
            // "  press   Fire 1 " becomes press, Fire, 1.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # print nothing and run no frame.
            if (words.Length == 0 || words[0].StartsWith("#")) return Array.Empty<string>();
            switch (words[0])
            {
                case "wait":
                    // With no argument, wait runs a single FrameTime. Otherwise it runs the number
                    // given, parsed by Number.
                    EngineHost.Run(words.Length > 1 ? Number(words[1]) : EngineHost.FrameTime);
                    break;
                case "press":
                    if (words.Length < 2) return Error(line, "press Action [x [y]]");
                    // value holds every number after the action name. "press Move 1 0" gives [1,
                    // 0], and "press Fire" gives an empty array.
                    float[] value = new float[words.Length - 2];
                    for (int i = 2; i < words.Length; i++) value[i - 2] = Number(words[i]);
                    // A frame runs even when no live action takes the press, so time moves on the
                    // same way whether or not an error is reported.
                    if (!EngineHost.Press(words[1], value)) { EngineHost.Frame(); return Error(line, $"no live action '{words[1]}' took it"); }
                    EngineHost.Frame();
                    break;
                case "release":
                    if (words.Length < 2) return Error(line, "release Action");
                    if (!EngineHost.Release(words[1])) { EngineHost.Frame(); return Error(line, $"no live action '{words[1]}' took it"); }
                    EngineHost.Frame();
                    break;
                case "key":
                    // The key name is matched without regard to case, so "space" and "Space" both
                    // parse.
                    if (words.Length < 2 || !Enum.TryParse(words[1], true, out KeyCode key)) return Error(line, "key KeyName (A-Z, Alpha0-9, F1-F12, Space, Escape, Return)");
                    EngineHost.HoldKey(key);
                    EngineHost.Frame();
                    break;
                case "click":
                    if (words.Length < 2) return Error(line, "click Name");
                    // Names may contain spaces, since everything after the command is joined back
                    // with single spaces. A name with double spaces therefore cannot be matched.
                    GameObject clicked = Find(string.Join(" ", words, 1, words.Length - 1));
                    if (clicked == null) return Error(line, $"no active object named '{string.Join(" ", words, 1, words.Length - 1)}'");
                    bool handled = EngineHost.Click(clicked);
                    // The frame runs before the handled check, so a click that nothing takes still
                    // advances the game by one frame.
                    EngineHost.Frame();
                    if (!handled) return Error(line, "nothing there takes a click");
                    break;
                case "pointer":
                    // Exactly five words are required, so unlike click the object name here must
                    // be a single word.
                    if (words.Length != 5 || !(words[1] is "down" or "drag" or "up" or "enter" or "exit")) return Error(line, "pointer down|drag|up|enter|exit Name x y");
                    GameObject touched = Find(words[2]);
                    if (touched == null) return Error(line, $"no active object named '{words[2]}'");
                    bool took = EngineHost.PointerEvent(touched, words[1], new Vector2(Number(words[3]), Number(words[4])));
                    EngineHost.Frame();
                    if (!took) return Error(line, $"nothing there takes a pointer {words[1]}");
                    break;
                case "touch":
                    if (words.Length != 4) return Error(line, "touch press|move|release x y");
                    var at = new Vector2(Number(words[2]), Number(words[3]));
                    // An unknown touch verb falls to the error below before any frame runs.
                    if (words[1] == "press") EngineHost.PointerPress(at);
                    else if (words[1] == "move") EngineHost.PointerMove(at);
                    else if (words[1] == "release") EngineHost.PointerRelease(at);
                    else return Error(line, "touch press|move|release x y");
                    EngineHost.Frame();
                    break;
                case "texts":
                    var texts = new List<string>();
                    // Line breaks in a text are replaced by " | " so that each text prints on one
                    // output line.
                    foreach (var (name, text) in EngineHost.Texts()) texts.Add($"{name}: {text.Replace("\n", " | ")}");
                    // texts only reads the screen: it returns without running a frame.
                    return texts;
                case "menu":
                    if (words.Length < 3) return Error(line, "menu Name Item");
                    GameObject target = Find(words[1]);
                    if (target == null) return Error(line, $"no active object named '{words[1]}'");
                    // The item name is everything after the object name, so menu items may contain
                    // spaces.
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
                    // Unknown commands return an error without running a frame.
                    return Error(line, "unknown command");
            }
            return Array.Empty<string>();
        }

        /// <summary>The active object of that name; "Name#2" is the second one, in the order they were made.</summary>
        public static GameObject Find(string name)
        {
            // Only the last # counts. When the part after it is not an integer, the whole string,
            // # included, is looked up as a plain name.
            int hash = name.LastIndexOf('#');
            if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out int index)) return EngineHost.Find(name);
            string baseName = name.Substring(0, hash);
            foreach (GameObject go in EngineHost.SceneObjects())
                if (go.name == baseName && go.activeInHierarchy && --index == 0) return go;
            return null;
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same on every locale. A word that is not a
        /// number makes float.Parse throw.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>
        /// Each error is one line that starts with "? " and quotes the trimmed input line.
        /// </summary>
        private static IEnumerable<string> Error(string line, string why) => new[] { $"? {line.Trim()}: {why}" };
    }
}
