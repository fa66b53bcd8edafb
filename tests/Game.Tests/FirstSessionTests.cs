/*
 * Plays a new player's first session in tutorial group A, from the intro through one plank. It
 * then restarts to check that the tutorial is skipped from then on.
 */
using Core.Utils;
using Xunit;

namespace Game.Tests
{
    [Collection("game")]
    public class FirstSessionTests
    {
        [Fact]
        public void NewPlayerPlaysTheFirstTutorialThenTheGameSkipsIt()
        {
            // A new player in tutorial group A.
            var play = new Play(Play.FIXED_PLATFORMS, "s\tBUCKET_AB_GAME_SETTINGS\t{\"FTUE_AB\":\"A\"}\n");
            // The saved line sets the A/B group, so the group key reads back non-empty.
            Assert.NotEqual("", SaveDataManager.GetString(BucketABSettings.AB_GROUP_KEY));
            Assert.True(play.Saw("[screen] GameplayScreen"));

            play.Game.Wait(12);
            Assert.True(play.Saw("[button] LetsPlayButton enabled"));
            Assert.True(play.Game.Click("FTUE1.OnLetsPlayPressed"));
            play.Game.Wait(6);
            Assert.True(SaveDataManager.GetBool("tutorial_played"));
            Assert.True(play.Saw("[analytics] tutorial_played method=video"));
            Assert.Contains(play.Lines, line => line.StartsWith("[theme] Meadow shown: Platform _Color RGBA(0.400, 0.800, 0.300, 1.000)"));

            play.Game.Hold(1.1f);
            play.Game.Wait(4);
            Assert.True(play.Saw("[event] made it: OKAY, score 1"));

            play.Lines.Clear();
            // Lines are cleared first so that Saw checks only the second start's output.
            play.Start();
            play.Game.Wait(1);
            Assert.True(play.Saw("[screen] StartScreen"));
            Assert.False(FTUE.Instance.GetActive());
        }
    }
}
