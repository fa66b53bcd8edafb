/*
 * Tests the versus-friend mode. One test plays a full game, a rematch and a quit against a second
 * Example.exe process run under mono as the other device, with both driven by the same command
 * lines. The other tests check message serialization and host election by calling the network
 * manager directly. Private manager state is reached by reflection through Candidates and
 * BestHost.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The friend game between this process (127.0.0.1) and a second example process as the other
    /// device (127.0.0.3), or with server announcements handed to this device's network manager.
    /// </summary>
    [Collection("game")]
    public class FriendGameTests
    {
        /// <summary>
        /// Shared script for both devices: open the AR lobby, pick versus friend, choose the
        /// surface and wait for the game to start.
        /// </summary>
        private const string LOBBY = "wait 1\nclick StartScreen.OnARPressed\nwait 1\nclick LobbyScreen.OnPlayVersusFriend\nwait 10\nclick LobbyScreen.OnSurfaceChoosedPressed\nwait 16\n";
        /// <summary>
        /// Four 0.58 s holds, each followed by a 3 s wait, then an extra wait for the result.
        /// </summary>
        private const string PLANKS = "hold 0.58\nwait 3\nhold 0.58\nwait 3\nhold 0.58\nwait 3\nhold 0.58\nwait 3\nwait 3\n";
        private const string REMATCH = "click ARGameOverScreen.OnRematchPressed\nwait 8\n";

        /// <summary>
        /// Stops after versus friend is picked and before a surface is chosen, so tests can hand
        /// announcements to the manager.
        /// </summary>
        private static Play Lobby()
        {
            var play = new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            foreach (var line in "wait 1\nclick StartScreen.OnARPressed\nwait 1\nclick LobbyScreen.OnPlayVersusFriend\n".Split('\n'))
                play.Game.Execute(line);
            return play;
        }

        private static IDictionary Candidates()
        {
            return (IDictionary)EngineHost.GetField(NetworkManager.singleton, "m_hostCandidates");
        }

        private static string BestHost()
        {
            return (string)typeof(EllavioNetworkManager).GetMethod("GetBestHostCandidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(NetworkManager.singleton, null);
        }

        [Fact]
        public void TwoDevicesPlayAGameARematchAndOneQuits()
        {
            // The other device gets its own data folder with the tutorial marked done, plus its
            // own device name and address, so the two processes keep separate saved state.
            string other = Path.Combine(Path.GetTempPath(), "plank-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(other, "PlayerPrefs.txt"), Play.TUTORIAL_DONE);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["PLANK_DATA"] = other;
            start.EnvironmentVariables["PLANK_DEVICE"] = "device-b";
            start.EnvironmentVariables["PLANK_ADDRESS"] = "127.0.0.3";
            var device = Process.Start(start);
            // The whole script is written and stdin is closed before this device plays. The other
            // device ends with quit, which this device later logs as the lost connection.
            device.StandardInput.Write(LOBBY + PLANKS + REMATCH + "quit\n");
            device.StandardInput.Close();
            // Reading output asynchronously lets the other process keep writing while this thread
            // plays its own side.
            var otherOutput = device.StandardOutput.ReadToEndAsync();

            var play = new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            // This device ends with a 5 s wait instead of quit, so it is still running when the
            // other leaves.
            foreach (var line in (LOBBY + PLANKS + REMATCH + "wait 5").Split('\n'))
            {
                // This device hosts and draws the board at random: this seed draws LevelA.
                if (line == "click LobbyScreen.OnSurfaceChoosedPressed")
                    UnityEngine.Random.InitState(1);
                play.Game.Execute(line);
            }
            // Waits up to 30 s for the other device to exit. Its output lines are then stripped of
            // carriage returns before comparing.
            Assert.True(device.WaitForExit(30000));
            string[] theirs = otherOutput.Result.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();

            // Host and client lines may come from either side, but the map sync must be logged by
            // the other device. Each side sees two game starts, one for the game and one for the
            // rematch.
            Assert.Contains("[network] connected as host", play.Lines.Concat(theirs));
            Assert.Contains("[network] connected to host", play.Lines.Concat(theirs));
            Assert.Contains("[network] map synced", theirs);
            Assert.Equal(2, play.Lines.Count(line => line == "[network] game start"));
            Assert.Equal(2, theirs.Count(line => line == "[network] game start"));
            Assert.Contains(play.Lines, line => line.StartsWith("[network] opponent's plank done, size "));
            // This device logs exactly one winner line, and the same line must appear on the
            // other.
            string winner = play.Lines.Single(line => line.StartsWith("[network] game finished, winner player "));
            Assert.Contains(winner, theirs);
            Assert.Contains("[network] rematch requested", play.Lines.Concat(theirs));
            Assert.True(play.Saw("[network] connection lost"));
            Assert.True(play.Saw("[popup] ARConnectionInterruptedPopup"));
            Assert.True(play.Game.Click("ARConnectionInterruptedPopup.OnClosePressed"));
            Assert.IsType<StartScreen>(UI.ScreenManager.Instance.GetCurrentScreen());
        }

        [Fact]
        public void TheMessagesComeBackAsTheyWereSent()
        {
            var map = RoundTrip(new MapMessage { peerId = "p1", position = new Vector3(1, 2, 3), rotation = Quaternion.Euler(0, 90, 0), levelId = 1, height = 1.3f });
            Assert.Equal("p1", map.peerId);
            // Unity's == on Vector3 and Quaternion compares within a small tolerance, so float
            // rounding cannot fail these checks.
            Assert.True(new Vector3(1, 2, 3) == map.position);
            Assert.True(Quaternion.Euler(0, 90, 0) == map.rotation);
            Assert.Equal(1, map.levelId);
            Assert.Equal(1.3f, map.height);
            var plank = RoundTrip(new PlankMessage { peerId = "p2", size = 5.25f });
            Assert.Equal("p2", plank.peerId);
            Assert.Equal(5.25f, plank.size);
            // Both a negative and a positive id must come back, so the sign survives.
            Assert.Equal(-1, RoundTrip(new PlayerIDMessage { playerID = -1 }).playerID);
            Assert.Equal(1, RoundTrip(new PlayerIDMessage { playerID = 1 }).playerID);
        }

        /// <summary>
        /// Serializes into a NetworkWriter and reads the bytes back into a fresh T, so a field
        /// either side skips comes back at its default.
        /// </summary>
        private static T RoundTrip<T>(T message) where T : MessageBase, new()
        {
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var copy = new T();
            copy.Deserialize(new NetworkReader(writer.ToArray()));
            return copy;
        }

        [Fact]
        public void TheHostIsTheNewestDeviceThenTheGreatestId()
        {
            Lobby();
            var manager = (EllavioNetworkManager)NetworkManager.singleton;
            // An announced device whose second field is 0 beats this device. Then one with 1 wins
            // despite a smaller id, so that field ranks before the id.
            manager.ReceivedServerInfo("n:zzzz:0::", "::ffff:127.0.0.5");
            Assert.Equal("zzzz", BestHost());
            manager.ReceivedServerInfo("n:0000:1::", "::ffff:127.0.0.6");
            Assert.Equal("0000", BestHost());
        }

        [Fact]
        public void ADeviceNotHeardForThreeSecondsLeavesTheCandidates()
        {
            var play = Lobby();
            var manager = (EllavioNetworkManager)NetworkManager.singleton;
            manager.ReceivedServerInfo("n:zzzz:0::", "::ffff:127.0.0.5");
            // At 2.5 s the announced device is still kept, and by 5.5 s it is gone. This device's
            // own PeerId stays throughout.
            play.Game.Wait(2.5f);
            Assert.True(Candidates().Contains("zzzz"));
            play.Game.Wait(3f);
            Assert.False(Candidates().Contains("zzzz"));
            Assert.True(Candidates().Contains(EllavioNetworkManager.PeerId));
        }
    }
}
