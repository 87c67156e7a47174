// The start: a console program that does the Unity engine's part for the game's scripts. It builds
// the named scene (MainMenu if none), then applies input lines from standard input, running frames
// of 1/60 s between them, and prints the game's log as it comes. It stops at the end of input or
// when the game quits.
using System;
using UnityEngine;

namespace Play
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "MainMenu";
            if (!Session.Start(scene)) return 1;
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                foreach (string output in Commands.Apply(line)) Console.WriteLine(output);
            }
            return 0;
        }
    }
}
