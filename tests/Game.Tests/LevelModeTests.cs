/*
 * Plays level mode from the LEVELS settings. It covers completing levels, the reward and Continue
 * flow, the saved level number, which level data applies, per-world level counters and the finish
 * platform.
 */
using System.Linq;
using Core.Utils;
using Xunit;

namespace Game.Tests
{
    [Collection("game")]
    public class LevelModeTests
    {
        [Fact]
        public void TwoLevelsArePlayedThroughAndTheLevelIsKept()
        {
            var play = Play.Run(Play.LEVELS);
            Assert.True(play.Saw("[text] Number: 1"));
            Assert.True(play.Saw("[text] LevelTo: 2"));
            // Level 1 needs six platforms, so the bar shows 50% at three and the level completes
            // on the sixth. level_number is saved as 2 at once.
            play.Planks(6);
            Assert.True(play.Saw("[bar] level bar 50%"));
            Assert.True(play.Saw("[event] level complete"));
            Assert.True(play.Saw("[screen] LevelCompleteScreen"));
            Assert.Equal(2, SaveDataManager.GetInt("level_number"));

            // The first Continue only opens the reward screen, with no reset. After the box and
            // close, the second Continue shows the interstitial and resets to level 2.
            Assert.True(play.Game.Click("LevelCompleteScreen.OnContinuePressed"));
            Assert.False(play.Saw("[event] reset"));
            play.Game.Wait(2);
            Assert.True(play.Saw("[screen] RewardScreen"));

            Assert.True(play.Game.Click("XPRewardScreen.OnBoxPressed"));
            Assert.True(play.Game.Click("XPRewardScreen.OnClosePressed"));
            Assert.True(play.Game.Click("LevelCompleteScreen.OnContinuePressed"));
            play.Game.Wait(1);
            Assert.True(play.Saw("[ads] interstitial shown placement=level_complete"));
            Assert.True(play.Saw("[event] reset"));
            Assert.True(play.Saw("[text] Number: 2"));

            Assert.True(play.Game.Click("StartScreen.OnPlayPressed"));
            play.Game.Wait(1);
            // Level 2 opens the helper line: its plank grows at 0.6 of the speed.
            Assert.True(play.Game.Click("PopupHelperLineTutorial.OnClosePressed"));
            // 1.83 s at 0.6 speed grows 1.83 × 2.7 ≈ 4.94, close to the 4.95 of 1.1 s at full
            // speed. Five more planks complete the level again.
            play.Plank(1.83f);
            play.Planks(5);
            Assert.Equal(2, play.Lines.Count(line => line == "[event] level complete"));
            play.Game.Wait(3);
            // The reward screen appeared only after the first level.
            Assert.Single(play.Lines, line => line == "[screen] RewardScreen");
            Assert.True(play.Game.Click("LevelCompleteScreen.OnContinuePressed"));

            play.Lines.Clear();
            // The restart reads level 3 back from saved data.
            play.Start();
            Assert.Equal(3, LevelManager.Instance.levelNumber);
            Assert.True(play.Saw("[text] Number: 3"));
        }

        [Fact]
        public void ALevelTakesTheLastEntryThatStartsBelowIt()
        {
            new Play(Play.LEVELS);
            // Each pair is a saved level and its expected platform count. Levels 3 and 4 read
            // different entries.
            foreach (var level in new[] { new[] { 1, 6 }, new[] { 3, 6 }, new[] { 4, 8 }, new[] { 7, 10 } })
            {
                SaveDataManager.SetInt("level_number", level[0]);
                Assert.Equal(level[1], LevelManager.Instance.GetLevelData().numberPlatforms);
            }
        }

        [Fact]
        public void CompletingALevelRaisesOnlyTheCurrentWorldsNumber()
        {
            new Play(Play.LEVELS);
            // In the default world only level_number rises. After the swap, two completions take
            // dino_level_number from 1 to 3, and levelNumber follows the current world.
            LevelManager.Instance.SetLevelComplete();
            Assert.Equal(2, SaveDataManager.GetInt("level_number"));
            Assert.Equal(1, SaveDataManager.GetInt("dino_level_number"));
            WorldManager.Instance.SwapWorld();
            LevelManager.Instance.SetLevelComplete();
            LevelManager.Instance.SetLevelComplete();
            Assert.Equal(2, SaveDataManager.GetInt("level_number"));
            Assert.Equal(3, SaveDataManager.GetInt("dino_level_number"));
            Assert.Equal(3, LevelManager.Instance.levelNumber);
        }

        [Fact]
        public void TheFinishPlatformGradesAnyLandingPerfectAndRaisesItsFlags()
        {
            var play = Play.Run(Play.LEVELS.Replace("\"enabled\": true", "\"enabled\": true, \"levelData\": [ { \"levelStart\": 0, \"numberPlatforms\": 1 } ]"));
            // A 0.85 s hold is OKAY on a normal platform, but on the finish, the only platform
            // here, it scores PERFECT.
            play.Plank(0.85f);
            Assert.True(play.Saw("[event] made it: PERFECT, score 4"));
            Assert.True(play.Saw("[event] level complete"));
            var finish = UnityEngine.Object.FindObjectsOfType<Platform>().Last();
            Assert.Equal("Intro", finish.GetComponentInChildren<UI.UIAnimator>().GetCurrentAnim());
            // Completing the level saves the current theme's index.
            Assert.Equal(ThemeManager.Instance.themes.IndexOf(ThemeManager.Instance.current), SaveDataManager.GetInt("current_theme_index", -1));
        }

        [Fact]
        public void ASavedThemeIndexOutsideTheListKeepsTheCurrentTheme()
        {
            // A saved index of -1 must neither throw nor change the starting Meadow theme.
            var play = new Play(Play.LEVELS, "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true,\"current_theme_index\":-1}\n");
            play.Game.Wait(1);
            Assert.DoesNotContain(play.Lines, line => line.StartsWith("Exception"));
            Assert.Contains(play.Lines, line => line.StartsWith("[theme] Meadow shown: "));
        }
    }
}
