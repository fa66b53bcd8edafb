using System;
using System.Collections.Generic;
using System.IO;
using Example;
using Xunit;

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

        public Play(string settingsJson = "{}", string prefs = null, bool firstFrame = true)
        {
            Directory.CreateDirectory(Data);
            if (prefs != null)
                File.WriteAllText(Path.Combine(Data, "PlayerPrefs.txt"), prefs);
            File.WriteAllText(Path.Combine(Data, "settings.json"), settingsJson);
            Start(firstFrame);
        }

        /// <summary>
        /// Starts the game on this data folder and, unless told not to, runs its first frame.
        /// </summary>
        public void Start(bool firstFrame = true)
        {
            Example.Game.Output = Lines.Add;
            Game = Example.Game.Start(new Dictionary<string, string>
            {
                { "PLANK_DATA", Data },
                { "PLANK_SETTINGS", Path.Combine(Data, "settings.json") },
                { "PLANK_SEED", "7" },
            });
            if (firstFrame)
                Game.Wait(Example.Game.FRAME);
        }

        public bool Saw(string line)
        {
            return Lines.Contains(line);
        }

        /// <summary>
        /// A player past the tutorial, on the start screen.
        /// </summary>
        public const string TUTORIAL_DONE = "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true}\n";

        /// <summary>
        /// A run started from the start screen by a player past the tutorial, on fixed platforms.
        /// </summary>
        public static Play Run(string settingsJson = FIXED_PLATFORMS, string prefs = TUTORIAL_DONE)
        {
            var play = new Play(settingsJson, prefs);
            play.Game.Wait(1);
            Assert.True(play.Game.Click("StartScreen.OnPlayPressed"));
            play.Game.Wait(1);
            return play;
        }

        /// <summary>
        /// The given number of planks, each held the given seconds.
        /// </summary>
        public void Planks(int count, float seconds = 1.1f)
        {
            for (int i = 0; i < count; i++)
                Plank(seconds);
        }

        /// <summary>
        /// Holds for the given seconds, then waits for the walk or the fall.
        /// </summary>
        public void Plank(float seconds)
        {
            Game.Hold(seconds);
            Game.Wait(3);
        }

        /// <summary>
        /// Level mode on the fixed platforms; levels 1 to 3 have 6 platforms, 4 and 5 have 8, then 10.
        /// </summary>
        public static readonly string LEVELS = "{ \"levelSettings\": { \"enabled\": true }, " + FIXED_PLATFORMS.Substring(2);

        /// <summary>
        /// Platforms a fixed 4 units apart on each axis, all medium (2.4 wide); no helper line.
        /// </summary>
        public const string FIXED_PLATFORMS = "{ \"gameplaySettings\": { \"helperLineSettings\": { \"tutorialDistance\": 100 }, \"platformSettings\": [ { \"platformStart\": 0, \"minDistance\": 4, \"maxDistance\": 4, \"smallPlatformProb\": 0, \"mediumPlatformProb\": 1, \"largePlatformProb\": 0 } ] } }";
    }
}
