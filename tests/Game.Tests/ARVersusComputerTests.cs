/*
 * Drives the AR mode against the computer from end to end with the game's click, hold and wait
 * helpers, then checks the log lines, singletons and scene objects that follow. VersusComputer
 * walks the start and lobby screens and seeds Random just before the surface is chosen, so every
 * test starts on the same board against the same computer. Local digs the local player's
 * PlayerInfo out of its pawn. The tests share the summary's timing: a hold of t seconds grows a
 * plank 9t long from a point 0.75 past the tower's centre, which leaves the next tower's centre
 * 5.25 along it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The example's AR boards: towers 6 apart (then 5 on the second level), 2 wide, four
    /// crossings to the last; the plank starts 0.75 from a tower's centre and grows 9 a second, so
    /// a 0.58 s hold is perfect.
    /// </summary>
    [Collection("game")]
    public class ARVersusComputerTests
    {
        /// <summary>
        /// From the start screen into a game against the computer, placed on the found surface.
        /// </summary>
        private static Play VersusComputer()
        {
            var play = new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            play.Game.Wait(1);
            Assert.True(play.Game.Click("StartScreen.OnARPressed"));
            play.Game.Wait(1);
            Assert.True(play.Game.Click("LobbyScreen.OnPlayVersusAI"));
            play.Game.Wait(1);
            // The board and the computer's misses are drawn at random: this seed draws LevelA, and
            // a computer that lets each test's planks play out.
            Random.InitState(4);
            Assert.True(play.Game.Click("LobbyScreen.OnSurfaceChoosedPressed"));
            play.Game.Wait(6);
            return play;
        }

        private static PlayerInfo Local()
        {
            // First throws if no pawn has an ARLocalPlayerController, so this only works once the
            // game has spawned the pawns; m_info is a private field read by name through
            // EngineHost.GetField.
            return (PlayerInfo)EngineHost.GetField(Object.FindObjectsOfType<ARPlayerPawn>().First(pawn => pawn.GetComponent<ARLocalPlayerController>() != null), "m_info");
        }

        [Fact]
        public void AGameAgainstTheComputerARematchAndHome()
        {
            var play = VersusComputer();
            Assert.True(play.Saw("[event] AR surface detected"));
            Assert.True(play.Saw("[screen] ARGamePlayScreen"));
            Assert.True(play.Saw("[event] AR game started"));
            // Banners are off while the AR game runs; the end of the first test checks that they
            // come back on at home.
            Assert.False(Core.Ads.AdsManager.Instance.AreBannerAdsEnabled());
            // xUnit rounds both values to two decimal places before comparing them, so the height
            // only has to round to 1.30.
            Assert.Equal(1.3f, ARManager.Instance.GetDeviceHeight(), 2);
            // Four holds of 0.58 s give 9 × 0.58 = 5.22, within 0.03 of the tower centre at 5.25,
            // so every crossing is graded perfect.
            play.Planks(4, 0.58f);
            Assert.Equal(3, play.Lines.Count(line => line.StartsWith("[event] AR made it: player 1 (you)")));
            Assert.Single(play.Lines, line => line.StartsWith("[event] AR game over, winner "));
            Assert.True(play.Saw("[screen] ARGameOverScreen"));
            Assert.Contains(play.Lines, line => line.StartsWith("[analytics] ar_game_over_stats opponent=Ai count=5 result="));
            // One game has been played, so the two scores add up to 1 whoever won.
            Assert.Equal(1, PlankARManager.Instance.GetScore(true) + PlankARManager.Instance.GetScore(false));

            Assert.True(play.Game.Click("ARGameOverScreen.OnRematchPressed"));
            play.Game.Wait(4);
            // Counting two start lines shows that the rematch began a new game and did not just
            // leave the game over screen.
            Assert.Equal(2, play.Lines.Count(line => line == "[event] AR game started"));
            // The rematch moves on to LevelB, the second level, where the summary gives 5 between
            // towers.
            Assert.Equal("LevelB(Clone)", Object.FindObjectOfType<ARLevel>().name);
            Assert.True(play.Game.Click("ARGamePlayScreen.OnHomePressed"));
            play.Game.Wait(1);
            Assert.True(play.Saw("[ads] interstitial shown placement=interstitial_close_ar"));
            Assert.IsType<StartScreen>(UI.ScreenManager.Instance.GetCurrentScreen());
            Assert.Null(Object.FindObjectOfType<ARLevel>());
            Assert.True(Core.Ads.AdsManager.Instance.AreBannerAdsEnabled());
            // The stub starts shadowDistance at 150, so 55 here shows the game has set it by the
            // time it is back home.
            Assert.Equal(55f, QualitySettings.shadowDistance);
        }

        [Fact]
        public void ABridgeIsGradedAgainstTheNextTower()
        {
            var play = VersusComputer();
            PlayerInfo local = Local();
            // The bridge prefab comes from ARGameplay's private field and is placed under the
            // local player's tower with its local pose kept, so its length can be set straight
            // through localScale.y.
            var prefab = (ARBridge)EngineHost.GetField(Object.FindObjectOfType<ARGameplay>(), "m_bridgePrefab");
            ARBridge bridge = Object.Instantiate(prefab, local.activePlatform.transform, false);
            bridge.Configure(local);
            // Lengths are measured from the plank's start. The next tower's centre is at 5.25 and,
            // being 2 wide, the tower spans 4.25 to 6.25. So 4 falls short and 6.5 runs past,
            // while the made-it grades drop as the length moves off the centre by 0, 0.3, 0.55 and
            // 0.95.
            foreach (var check in new[] { Tuple(5.25f, "MADE_IT PERFECT"), Tuple(4.95f, "MADE_IT GREAT"), Tuple(4.7f, "MADE_IT GOOD"), Tuple(4.3f, "MADE_IT OKAY"),
                Tuple(4f, "TOO_SHORT OKAY"), Tuple(6.5f, "TOO_LONG OKAY") })
            {
                bridge.transform.localScale = new Vector3(1, check.Item1, 1);
                play.Game.Wait(Example.Game.FRAME);
                Assert.Equal(check.Item2, bridge.GetResult() + " " + bridge.GetQuality());
            }
            // A 1 s hold gives 9, well past the far edge at 6.25, so the real plank fails as too
            // long.
            play.Plank(1f);
            Assert.True(play.Saw("[event] AR failed: player 1 (you), TOO_LONG"));
        }

        private static System.Tuple<float, string> Tuple(float length, string grade)
        {
            return System.Tuple.Create(length, grade);
        }

        [Fact]
        public void AFallenPawnRespawnsOnItsTowerThreeSecondsLater()
        {
            var play = VersusComputer();
            // 0.3 s gives a plank 2.7 long, short of the tower's near edge at 4.25.
            play.Game.Hold(0.3f);
            play.Game.Wait(2.5f);
            PlayerInfo local = Local();
            // 2.5 s after the hold the pawn is still falling and has not respawned yet.
            Assert.Equal(PlayerInfo.State.FALLING, local.state);
            Assert.True(play.Saw("[event] AR failed: player 1 (you), TOO_SHORT"));
            Assert.DoesNotContain("[event] AR respawned: player 1 (you)", play.Lines);
            // 1.5 s more, 4 s after the hold in all, the respawn must have happened; the two waits
            // bracket the three-second delay in the test's name.
            play.Game.Wait(1.5f);
            Assert.True(play.Saw("[event] AR respawned: player 1 (you)"));
            Assert.Equal(PlayerInfo.State.IDLE, local.state);
            Assert.Null(local.activeBridge);
            // The pawn is back on the tower it fell from, with its bridge cleared, and a perfect
            // hold then crosses again.
            Assert.True(local.activePlatform.transform.position == Object.FindObjectsOfType<ARPlayerPawn>().First(pawn => pawn.GetComponent<ARLocalPlayerController>() != null).transform.position);
            play.Plank(0.58f);
            Assert.Contains(play.Lines, line => line.StartsWith("[event] AR made it: player 1 (you)"));
        }

        [Fact]
        public void TheWinnerScoresAndTheScoresStayForTheRematch()
        {
            var play = VersusComputer();
            play.Planks(4, 0.58f);
            // Which side wins depends on the seeded computer, so the test reads the outcome from
            // the log and checks both scores against it.
            bool localWon = play.Saw("[event] AR game over, winner player 1 (you)");
            Assert.Equal(localWon ? 1 : 0, PlankARManager.Instance.GetScore(true));
            Assert.Equal(localWon ? 0 : 1, PlankARManager.Instance.GetScore(false));
            play.Game.Click("ARGameOverScreen.OnRematchPressed");
            play.Game.Wait(0.1f);
            // After the rematch the local player's point shows as HostScore and the computer's as
            // ClientScore, so the score outlives the game.
            Assert.True(play.Saw(localWon ? "[text] HostScore: 1" : "[text] ClientScore: 1"));
        }
    }
}
