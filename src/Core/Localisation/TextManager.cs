using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Localisation
{
    /// <summary>
    /// The game's texts, read from the strings file in Resources (Localisation/strings) on first
    /// use.
    /// </summary>
    public static class TextManager
    {
        private const string STRINGS_PATH = "Localisation/strings";

        private static Dictionary<string, string> s_strings;

        /// <summary>
        /// Returns the text for the key, or the key itself when the file has none.
        /// </summary>
        public static string Get(string key)
        {
            if (s_strings == null)
                s_strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>(STRINGS_PATH).text);

            string text;
            return s_strings.TryGetValue(key, out text) ? text : key;
        }
    }
}
