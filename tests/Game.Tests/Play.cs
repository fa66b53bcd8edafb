using System;
using System.Collections.Generic;
using System.IO;
using Example;

namespace Game.Tests
{
    /// <summary>
    /// Starts the example's game on a fresh data folder, with the settings file given, and keeps
    /// what it prints.
    /// </summary>
    public sealed class Play
    {
        public readonly List<string> Lines = new List<string>();
        public readonly string Data = Path.Combine(Path.GetTempPath(), "plank-tests", Guid.NewGuid().ToString("N"));
        public Example.Game Game;

        public Play(string settingsJson = "{}", string prefs = null)
        {
            Directory.CreateDirectory(Data);
            if (prefs != null)
                File.WriteAllText(Path.Combine(Data, "PlayerPrefs.txt"), prefs);
            File.WriteAllText(Path.Combine(Data, "settings.json"), settingsJson);
            Start();
        }

        public void Start()
        {
            Example.Game.Output = Lines.Add;
            Game = Example.Game.Start(new Dictionary<string, string>
            {
                { "PLANK_DATA", Data },
                { "PLANK_SETTINGS", Path.Combine(Data, "settings.json") },
                { "PLANK_SEED", "7" },
            });
        }

        public bool Saw(string line)
        {
            return Lines.Contains(line);
        }

        /// <summary>
        /// Platforms a fixed 4 units apart on each axis, all medium (2.4 wide).
        /// </summary>
        public const string FIXED_PLATFORMS = "{ \"gameplaySettings\": { \"platformSettings\": [ { \"platformStart\": 0, \"minDistance\": 4, \"maxDistance\": 4, \"smallPlatformProb\": 0, \"mediumPlatformProb\": 1, \"largePlatformProb\": 0 } ] } }";
    }
}
