/*
 * Checks how the saved A/B settings choose the tutorial and the starting character. Each test
 * writes a BUCKET_AB_GAME_SETTINGS line through Groups, sometimes followed by a default-bucket
 * line. It then starts the game and follows the tutorial's messages, save flags and analytics. The
 * last test starts with no saved data and checks the group drawn for a new player and where it is
 * stored.
 */
using Core.Utils;
using Xunit;

namespace Game.Tests
{
    [Collection("game")]
    public class TutorialGroupTests
    {
        /// <summary>
        /// Wraps a JSON object as a saved line for the A/B settings bucket.
        /// </summary>
        private static string Groups(string json)
        {
            return "s\tBUCKET_AB_GAME_SETTINGS\t" + json + "\n";
        }

        [Fact]
        public void GroupBPlaysTheSecondTutorialThroughToFreePlay()
        {
            var play = new Play(Play.FIXED_PLATFORMS, Groups("{\"FTUE_AB\":\"B\"}"));
            play.Game.Wait(2);
            Assert.True(play.Saw("[message] Message: Hold to grow the plank"));
            // A 0.5 s hold is too short: the tutorial asks to keep holding, then to try again, and
            // reports no landing.
            play.Game.Hold(0.5f);
            play.Game.Wait(1);
            Assert.True(play.Saw("[message] Message: Keep holding"));
            Assert.True(play.Saw("[message] Message: Too short! Hold again to get it right"));
            Assert.DoesNotContain(play.Lines, line => line.StartsWith("[event] made it"));
            play.Plank(1.5f);
            Assert.True(play.Saw("[message] Message: Let go!"));
            Assert.True(play.Saw("[event] made it: PERFECT, score 4"));
            // One perfect landing is not enough; tutorial_played is set only after the second.
            Assert.False(SaveDataManager.GetBool("tutorial_played"));

            play.Plank(1.5f);
            Assert.True(SaveDataManager.GetBool("tutorial_played"));
            Assert.True(play.Saw("[analytics] tutorial_played method=interactive"));
            // The Meadow theme is shown once the tutorial ends.
            Assert.Contains(play.Lines, line => line.StartsWith("[theme] Meadow shown: Platform _Color RGBA(0.400, 0.800, 0.300, 1.000)"));
            play.Plank(1.1f);
            Assert.True(play.Saw("[event] made it: PERFECT, score 4"));
            // One more perfect plank in free play leaves two platforms.
            Assert.Equal(2, Gameplay.Instance.GetNumPlatforms());
        }

        [Fact]
        public void GroupCPlaysTheFirstTutorialThenTheSecond()
        {
            var play = new Play(Play.FIXED_PLATFORMS, Groups("{\"FTUE_AB\":\"C\"}"));
            // Group C first shows FTUE1, whose button is ready within twelve seconds; the second
            // tutorial follows.
            play.Game.Wait(12);
            Assert.True(play.Game.Click("FTUE1.OnLetsPlayPressed"));
            play.Game.Wait(6);
            Assert.False(SaveDataManager.GetBool("tutorial_played"));
            Assert.True(play.Saw("[message] Message: Hold to grow the plank"));
            play.Plank(1.5f);
            play.Plank(1.5f);
            // method=all records that both tutorials were played.
            Assert.True(play.Saw("[analytics] tutorial_played method=all"));
            Assert.True(SaveDataManager.GetBool("tutorial_played"));
        }

        [Fact]
        public void ASavedGroupIsKeptAndAnUnknownOneGoesToTheStartScreen()
        {
            // The default-bucket line supplies the player id; both lines are read from one string.
            var play = new Play(Play.FIXED_PLATFORMS, Groups("{\"FTUE_AB\":\"Z\",\"AB_GROUP_KEY\":\"D\"}") + "s\tBUCKET_DEFAULT\t{\"player_id\":\"p1\"}\n");
            play.Game.Wait(1);
            // The unknown group Z picks no tutorial but is kept in save data, and the game goes
            // straight to the start screen.
            Assert.Equal(FTUE.FTUE_NULL_ID, FTUEABGameSettings.Instance.GetChosenFTUEID());
            Assert.Equal("Z", SaveDataManager.GetString(BucketABSettings.FTUE_AB_GROUP_KEY));
            Assert.Equal("D", ABGameSettings.Instance.GetCurrentGroupID());
            Assert.True(play.Saw("[screen] StartScreen"));
            Assert.False(FTUE.Instance.GetActive());
            Assert.Equal("p1", PlayerHandler.Instance.GetPlayerID());
        }

        [Fact]
        public void TheABGroupGivesTheCharacterANewPlayerStartsWith()
        {
            new Play(Play.FIXED_PLATFORMS, Groups("{\"FTUE_AB\":\"A\",\"AB_GROUP_KEY\":\"B\"}"));
            // AB group B equips the panda, and the pawn holds an instance of its model, named with
            // Unity's (Clone) suffix.
            Assert.Equal("player_model_panda", InventoryItemThemeManager.Instance.GetCurrentlyEquippedItemFromCategory(PlayerPawn.PLAYER_MODEL_CATEGORY).clientID);
            Assert.Equal("panda(Clone)", Gameplay.Instance.GetPlayerPawn().GetComponentInChildren<PlayerModel>().name);
        }

        [Fact]
        public void ANewPlayerIsCreatedOnThePlayerServerWithItsTutorialGroup()
        {
            // With no saved data, a new player gets a fresh id and a drawn group.
            var play = new Play(Play.FIXED_PLATFORMS);
            string id = PlayerHandler.Instance.GetPlayerID();
            Assert.False(string.IsNullOrEmpty(id));
            // The weighted draw at this seed gives group C.
            Assert.True(play.Saw("[kanga] player created {\"FTUE_ABTEST_ID\":\"C\",\"id\":\"" + id + "\"}"));
            // The drawn group is also written to PlayerPrefs under the bucket's name.
            Assert.Contains("\"FTUE_AB\":\"C\"", UnityEngine.PlayerPrefs.GetString("BUCKET_AB_GAME_SETTINGS"));
        }
    }
}
