using System;
using System.Collections.Generic;
using System.Linq;

namespace Example
{
    /// <summary>
    /// The start: builds the game's scene with the settings from the environment and reads
    /// commands from standard input, one a line (see README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = Environment.GetEnvironmentVariables().Cast<System.Collections.DictionaryEntry>()
                .ToDictionary(entry => (string)entry.Key, entry => (string)entry.Value);
            Game game = Game.Start(settings);
            string line;
            while ((line = Console.ReadLine()) != null && game.Execute(line))
            {
            }
            return 0;
        }
    }
}
