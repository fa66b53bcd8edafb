/*
 * Drives the game as a console host. Start stores the settings in EngineHost, hooks the game's
 * static events to printed lines once, and builds the scene. Execute then turns each command line
 * into presses of the touch area, clicks on bound buttons, pause and quit signals, or frames. Wait
 * runs 1/60-second frames and, around them, reports collected text changes, volume, theme fades
 * and the level bar. All output goes through Print to the replaceable Output delegate. Start must
 * run before any instance call, since the touch area and hooks come from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does Unity's part for the game: takes the settings, builds the scene (Scene.Build), runs
    /// frames at 60 a second, turns commands into touches and clicks, and prints what a player
    /// would see and hear.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// One frame lasts 1/60 second, about 0.0167. Wait rounds every duration to whole frames of
        /// this length.
        /// </summary>
        public const float FRAME = 1f / 60f;

        /// <summary>
        /// Every printed line passes through this delegate, which writes to the console by default;
        /// assigning another delegate captures or redirects the output.
        /// </summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>
        /// The object Scene.Build returns; Down and Up press and release it.
        /// </summary>
        public GameObject TouchArea;

        /// <summary>
        /// The settings, read from the environment: PLANK_DATA (folder of the save data),
        /// PLANK_SETTINGS (a game settings JSON file merged over the shipped defaults),
        /// PLANK_INTERNET (wifi, carrier or none), PLANK_SEED (random seed), PLANK_DEVICE (device id),
        /// PLANK_ADDRESS (this device's loopback address).
        /// </summary>
        public static Game Start(IDictionary<string, string> settings)
        {
            // Returns the fallback when the key is missing or its value is null or empty, so an
            // empty PLANK_SEED still means seed 1.
            Func<string, string, string> get = (key, fallback) => settings.ContainsKey(key) && !string.IsNullOrEmpty(settings[key]) ? settings[key] : fallback;

            EngineHost.ResetScene();
            EngineHost.DataFolder = Path.GetFullPath(get("PLANK_DATA", "save"));
            PlankGameSettingsManager.SettingsFile = get("PLANK_SETTINGS", null);
            string internet = get("PLANK_INTERNET", "wifi");
            // Only "none" and "carrier" are recognised. "wifi" or any other word means the local
            // area network.
            EngineHost.InternetReachability = internet == "none" ? NetworkReachability.NotReachable
                : internet == "carrier" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineHost.DeviceUniqueIdentifier = get("PLANK_DEVICE", "device-1");
            EngineHost.NetworkAddress = get("PLANK_ADDRESS", "127.0.0.1");
            // The seed goes through int.Parse, so a non-integer value throws FormatException
            // before the scene is built.
            UnityEngine.Random.InitState(int.Parse(get("PLANK_SEED", "1")));

            // Hook attaches its handlers only once per process. s_surfaceDetected is cleared so
            // the first surface detection in this game prints, even if the previous game ended
            // with a surface detected.
            Hook();
            s_surfaceDetected = false;
            var game = new Game();
            // The scene is built after Hook, so events raised while the scene root activates are
            // already printed.
            game.TouchArea = Scene.Build();
            return game;
        }

        public static void Print(string kind, string text)
        {
            // For example, Print("sound", "Jump") outputs "[sound] Jump".
            Output("[" + kind + "] " + text);
        }

        /// <summary>
        /// The handlers go on static events, so without this guard a second Start would add them
        /// again and every event would print twice.
        /// </summary>
        private static bool s_hooked;
        private static bool s_surfaceDetected;
        /// <summary>
        /// True between the opponent's PlankStarted and PlankDone, so repeated start events print
        /// only once per plank.
        /// </summary>
        private static bool s_opponentPlankGrowing;
        /// <summary>
        /// Keeps the latest value per text component since the last Flush. Several changes during
        /// one Wait overwrite each other, so only the final value is printed.
        /// </summary>
        private static readonly Dictionary<Component, string> s_texts = new Dictionary<Component, string>();

        private static void Hook()
        {
            if (s_hooked)
                return;
            s_hooked = true;
            // Engine logging is turned off here; logs come through the Debug.Logged handler
            // instead. Plain logs print as they are, while other log types get their type as a
            // prefix, such as "Warning: ".
            EngineHost.PrintLog = false;
            Debug.Logged += (type, message) => Output(type == LogType.Log ? message : type + ": " + message);
            AudioSource.Played += (source, clip) => Print("sound", clip.name);
            Text.TextChanged += (text, value) => s_texts[text] = value;
            TextMesh.TextChanged += (text, value) => s_texts[text] = value;
            // The perfect streak is appended only when combo is above zero.
            GameEvents.MadeIt += (score, grade, side, combo) => Print("event", "made it: " + grade + ", score " + score + (combo > 0 ? ", perfect streak " + combo : ""));
            // Invariant culture keeps a dot as the decimal mark in any locale. The distance prints
            // with two decimals and the width with one.
            GameEvents.Failed += () => Print("event", "failed: plank off by " + Gameplay.Instance.GetFailDist().ToString("0.00", CultureInfo.InvariantCulture) + ", platform width " + Gameplay.Instance.GetFailSize().ToString("0.0", CultureInfo.InvariantCulture));
            GameEvents.TinyPlank += () => Print("event", "tiny plank");
            GameEvents.StartGame += () => Print("event", "start game");
            GameEvents.StartTutorial += () => Print("event", "tutorial started");
            GameEvents.EndTutorial += () => Print("event", "tutorial ended");
            GameEvents.Continue += () => Print("event", "continue");
            GameEvents.Reset += () => Print("event", "reset");
            // Appends the platform count, then the trail of following animals when there is one.
            GameEvents.ArrivedAtPlatform += () => Print("event", "arrived at platform " + Gameplay.Instance.GetNumPlatforms() + Trail());
            GameEvents.LevelComplete += () => Print("event", "level complete");
            GameEvents.AnimalUnlocked += follower => Print("event", "animal freed: " + follower.GetName());
            GameEvents.KeyCollected += () => Print("event", "key collected");
            GameEvents.NewWorldUnlocked += () => Print("event", "new world unlocked");
            GameEvents.SwappedWorlds += () => Print("event", "swapped worlds: " + WorldManager.Instance.GetWorldType());
            GameEvents.BonusCollected += () => Print("event", "bonus collected");
            GameEvents.NoAdsBought += () => Print("event", "no ads bought");
            GameEvents.SelectedItem += (item, locked) => Print("event", "selected: " + item.name + (locked ? " (locked)" : ""));
            UIEvents.ItemEquipped += item => Print("event", "equipped: " + item.name);
            GameEvents.StartARGame += () => Print("event", "AR game started");
            GameEvents.ARMadeIt += info => Print("event", "AR made it: " + Player(info) + ", " + info.plankQuality + ", tower " + info.numPlatforms);
            GameEvents.ARFailed += info => Print("event", "AR failed: " + Player(info) + ", " + info.plankLengthState);
            GameEvents.ARPlayerRespawned += info => Print("event", "AR respawned: " + Player(info));
            GameEvents.ARGameOver += info => Print("event", "AR game over, winner " + Player(info));
            // Prints only on the change from not detected to detected. Repeated detections stay
            // silent until SurfaceLost clears the flag.
            AREvents.SurfaceDetected += () => { if (!s_surfaceDetected) Print("event", "AR surface detected"); s_surfaceDetected = true; };
            AREvents.SurfaceLost += () => { Print("event", "AR surface lost"); s_surfaceDetected = false; };
            // Casts Unity's NetworkManager.singleton to the game's manager type to tell whether
            // this device is the host.
            NetworkEvents.PlayerConnected += () => Print("network", "connected" + (((EllavioNetworkManager)UnityEngine.Networking.NetworkManager.singleton).ImHost ? " as host" : " to host"));
            NetworkEvents.GameReady += () => Print("network", "game ready");
            NetworkEvents.GameStart += () => Print("network", "game start");
            NetworkEvents.CommunicationError += () => Print("network", "connection lost");
            NetworkEvents.MapTransformReceived += map => Print("network", "board position received, level " + map.levelId);
            NetworkEvents.MapSyncDone += () => Print("network", "map synced");
            NetworkEvents.PlayerIdShared += id => Print("network", "opponent " + id);
            NetworkEvents.PlankStarted += () => { if (!s_opponentPlankGrowing) Print("network", "opponent's plank started"); s_opponentPlankGrowing = true; };
            NetworkEvents.PlankDone += size => { Print("network", "opponent's plank done, size " + size.ToString("0.00", CultureInfo.InvariantCulture)); s_opponentPlankGrowing = false; };
            // player is zero-based, so 0 prints "winner player 1".
            NetworkEvents.GameOver += player => Print("network", "game finished, winner player " + (player + 1));
            NetworkEvents.RematchRequested += () => Print("network", "rematch requested");
            NetworkTransmitter.OnDataCompletelySent += (id, data) => Print("network", "map sent, " + data.Length + " bytes");
            NetworkTransmitter.OnDataCompletelyReceived += (id, data) => Print("network", "map received, " + data.Length + " bytes");
            UIEvents.XPRewardOpened += () => Print("event", "reward opened");
            UIEvents.XPRewardEquip += category => Print("event", "reward equipped: " + category);
            UIEvents.XPRewardClosed += () => Print("event", "reward closed");
        }

        private static string Player(PlayerInfo info)
        {
            // For example, index 0 on the local side gives "player 1 (you)", and index 1 on a
            // remote side gives "player 2".
            return "player " + (info.playerIndex + 1) + (info.isLocal ? " (you)" : "");
        }

        /// <summary>
        /// The animals that follow the player, with their distance from it.
        /// </summary>
        private static string Trail()
        {
            Vector3 player = Gameplay.Instance.GetPlayerPawn().GetPosition();
            // Only followers that have a target platform are listed. Each appears as its name and
            // its distance from the player pawn with one decimal, so 2.34 prints as "2.3".
            var animals = UnityEngine.Object.FindObjectsOfType<FollowController>().Where(animal => animal.GetTargetPlatform() != null)
                .Select(animal => animal.GetName() + " " + Vector3.Distance(animal.GetPosition(), player).ToString("0.0", CultureInfo.InvariantCulture));
            // Returns an empty string when no follower qualifies, so the arrival line then ends at
            // the platform count.
            return animals.Any() ? " (trail: " + string.Join(", ", animals) + ")" : "";
        }

        /// <summary>
        /// Runs frames for the given seconds, at 60 a second.
        /// </summary>
        public void Wait(float seconds)
        {
            // This first Flush prints text changes made outside frames, such as by a click, before
            // any the frames make.
            Flush();
            // For example, 0.5 seconds gives 30 frames. 0.001 seconds rounds to 0 and is raised to
            // 1, so every Wait runs at least one frame.
            int frames = Math.Max(1, (int)Math.Round(seconds / FRAME));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // In real-time mode, frame i starts no earlier than i/60 second after the loop began.
            // At i = 30 with 120 ms elapsed, the loop sleeps 380 ms; when it is running behind,
            // Max keeps the sleep at 0.
            for (int i = 0; i < frames; i++)
            {
                // While the friend game's network runs, frames keep to real time, as the other
                // device's do.
                if (UnityEngine.Networking.NetworkManager.singleton != null)
                    System.Threading.Thread.Sleep(Math.Max(0, (int)(i * FRAME * 1000 - clock.ElapsedMilliseconds)));
                EngineHost.RunFrame(FRAME);
                // After every frame the theme is checked, and the volume is printed whenever it
                // differs from the previous frame's value.
                WatchTheme();
                if (AudioListener.volume != m_volume)
                    Print("sound", "volume " + AudioListener.volume);
                m_volume = AudioListener.volume;
            }
            // The level bar is read once, after all frames. Its fill is the percentage of its
            // animator's normalized time, read through the m_barAnim field, so 0.456 gives 45.
            // With no bar the fill is -1, so a bar that reappears always prints its fill.
            var bar = UnityEngine.Object.FindObjectOfType<LevelProgressBar>();
            int fill = bar == null ? -1 : (int)(100 * ((Animator)EngineHost.GetField(bar, "m_barAnim")).GetCurrentAnimatorStateInfo(0).normalizedTime);
            if (fill != m_fill && bar != null)
                Print("bar", "level bar " + fill + "%");
            m_fill = fill;
            Flush();
        }

        /// <summary>
        /// Prints the last value of each shown text that changed since the last call.
        /// </summary>
        private static void Flush()
        {
            // Skips components that compare equal to null under Unity's destroyed-object equality,
            // objects inactive in the hierarchy, objects carrying Shown, and fully transparent
            // Text. Clear then drops the skipped entries too, so a hidden text's change is not
            // printed later when the text shows.
            foreach (var text in s_texts.Where(text => text.Key != null && text.Key.gameObject.activeInHierarchy && text.Key.GetComponent<Shown>() == null && !(text.Key is Text && ((Text)text.Key).color.a == 0)))
                Print("text", text.Key.gameObject.name + ": " + text.Value);
            s_texts.Clear();
        }

        /// <summary>
        /// Starts at 1, so a volume other than 1 prints on the first frame.
        /// </summary>
        private float m_volume = 1f;
        /// <summary>
        /// -1 stands for no level bar, matching the value Wait computes when none is found.
        /// </summary>
        private int m_fill = -1;
        private Theme m_theme;
        /// <summary>
        /// Prints the theme when the theme manager's current theme changes, and the values of the
        /// materials once its fade has reached them, or where it stopped for a newer theme.
        /// </summary>
        private void WatchTheme()
        {
            Theme theme = ThemeManager.Instance.current;
            // A new theme is announced only when it is non-null and differs from the one seen on
            // the previous frame.
            if (theme != m_theme && theme != null)
            {
                // When the previous theme never reached its targets, m_values still holds its
                // values from the last frame, which is where its fade stopped.
                if (m_theme != null && !m_shown)
                    Print("theme", m_theme.name + " faded to: " + m_values);
                Print("theme", theme.name);
                m_shown = false;
            }
            m_theme = theme;
            // Every target of every instruction must match its instruction's value. This is
            // checked each frame until "shown" has been printed once for the theme.
            if (theme != null && !m_shown && theme.instructions.All(instruction => instruction.targets.All(target => Reached(instruction, target))))
            {
                Print("theme", theme.name + " shown: " + Values(theme));
                m_shown = true;
            }
            // Refreshed every frame, so the values are ready in case the next frame brings a new
            // theme.
            m_values = theme == null ? null : Values(theme);
        }

        private static string Values(Theme theme)
        {
            // Lists every target as material, property and value, joined by commas, for example
            // "Sky _FogDensity 0.10".
            return string.Join(", ", theme.instructions.SelectMany(instruction => instruction.targets.Select(target => target.material.name + " " + target.name + " " + Value(instruction.type, target))));
        }

        private static bool Reached(ThemeInstruction instruction, ThemeProperty target)
        {
            // Floats compare with Mathf.Approximately, colours and vectors with Unity's ==
            // operators, and any other type compares by texture reference.
            switch (instruction.type)
            {
                case ThemeProperty.Type.COLOR: return target.GetColour() == instruction.color;
                case ThemeProperty.Type.FLOAT: return Mathf.Approximately(target.GetFloat(), instruction.floatValue);
                case ThemeProperty.Type.VECTOR: return target.GetVector() == instruction.vector;
                default: return target.GetTexture() == instruction.texture;
            }
        }

        /// <summary>
        /// Formats a property's current value for printing; floats get two decimals, and a missing
        /// texture prints as "none".
        /// </summary>
        public static string Value(ThemeProperty.Type type, ThemeProperty target)
        {
            switch (type)
            {
                case ThemeProperty.Type.COLOR: return target.GetColour().ToString();
                case ThemeProperty.Type.FLOAT: return target.GetFloat().ToString("0.00", CultureInfo.InvariantCulture);
                case ThemeProperty.Type.VECTOR: return target.GetVector().ToString();
                default: return target.GetTexture() == null ? "none" : target.GetTexture().name;
            }
        }

        /// <summary>
        /// True once the current theme's "shown" line has printed; a theme change resets it.
        /// </summary>
        private bool m_shown;
        /// <summary>
        /// The current theme's values as of the last frame, or null when there is no theme.
        /// </summary>
        private string m_values;

        public void Down()
        {
            EngineHost.PointerDown(TouchArea);
        }

        public void Up()
        {
            EngineHost.PointerUp(TouchArea);
        }

        public void Hold(float seconds)
        {
            // No frame runs after the release here; Execute adds one when the command is hold.
            Down();
            Wait(seconds);
            Up();
        }

        /// <summary>
        /// Presses the active button or field bound to Type.Method, giving it arg; for a method with
        /// no parameter, arg picks the nth of its buttons. False when there is none or it cannot be
        /// pressed now.
        /// </summary>
        public bool Click(string name, string arg = null)
        {
            // FindObjectsOfType returns only active objects, so bindings on hidden screens are
            // never candidates.
            var bindings = UnityEngine.Object.FindObjectsOfType<Binding>().Where(b => b.Name == name).ToList();
            // The argument is used as a position only when the first binding takes no argument.
            // For example, "click Type.Method 2" gives index 1, the second binding. With no
            // argument, or for a method that takes one, index 0 is used.
            int index = bindings.Count > 0 && !bindings[0].TakesArgument && arg != null ? int.Parse(arg) - 1 : 0;
            // An index at or past the count returns false. For example, arg "3" with two bindings
            // gives index 2, which fails this check.
            return index < bindings.Count && bindings[index].Press(arg);
        }

        /// <summary>
        /// Runs one command line; false on quit.
        /// </summary>
        public bool Execute(string line)
        {
            // Splits into at most three words, so the third keeps its inner spaces; "click
            // Type.Method two words" passes "two words" as the argument. Blank lines do nothing.
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            // Parses the second word only when a command needs it, using invariant culture so
            // "0.5" reads the same in any locale.
            Func<float> seconds = () => float.Parse(words[1], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "wait": Wait(seconds()); break;
                // down and up are each followed by one frame, so the press or release is processed
                // before the next command.
                case "down": Down(); Wait(FRAME); break;
                case "up": Up(); Wait(FRAME); break;
                case "hold": Hold(seconds()); Wait(FRAME); break;
                case "click":
                    if (!Click(words[1], words.Length > 2 ? words[2] : null))
                        Print("host", "nothing to click for " + words[1]);
                    break;
                // pause runs no frame, while resume runs one so the game reacts before the next
                // command.
                case "pause": EngineHost.SendApplicationPause(true); break;
                case "resume": EngineHost.SendApplicationPause(false); Wait(FRAME); break;
                // The only command that returns false and ends the command loop.
                case "quit": EngineHost.SendApplicationQuit(); return false;
                default: Print("host", "unknown command: " + words[0]); break;
            }
            return true;
        }
    }
}
