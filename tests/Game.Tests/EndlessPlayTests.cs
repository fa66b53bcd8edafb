/*
 * Plays endless-mode runs through the Play helper, holding the press for a set time per plank,
 * then checks the logged lines, the score and the scene's platforms, bridge and player. Each test
 * starts its own run and reads shared singletons such as ScoreManager.Instance and
 * Gameplay.Instance. The class sits in the "game" collection, and xUnit never runs tests of one
 * collection in parallel with each other.
 */
using System.Linq;
using Core.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Platforms 5.66 apart (centre to centre), 2.4 wide; the plank starts 0.75 from the centre and
    /// grows 4.5 a second: a 1.1 s hold is perfect, 0.95 s good, 0.85 s okay, 0.5 s too short.
    /// </summary>
    [Collection("game")]
    public class EndlessPlayTests
    {
        [Fact]
        public void ARunOfPlanksAFallAContinueAndPlayingAgain()
        {
            var play = Play.Run();
            // 1.1 s reaches 0.75 + 4.95 = 5.70, which is 0.04 past the next centre. 0.95 s reaches
            // 5.025, 0.635 short. 0.85 s reaches 4.575, 1.085 short but still inside the half
            // width of 1.2.
            play.Plank(1.1f);
            play.Plank(0.95f);
            play.Plank(0.85f);
            Assert.True(play.Saw("[event] made it: PERFECT, score 4"));
            Assert.True(play.Saw("[event] made it: GOOD, score 2"));
            Assert.True(play.Saw("[event] made it: OKAY, score 1"));
            // 4 + 2 + 1 from the three grades.
            Assert.Equal(7, ScoreManager.Instance.Score);

            // This miss opens the game over screen. After Continue, a 1.45 s plank misses too, so
            // two failures are logged in all.
            play.Plank(0.5f);
            Assert.True(play.Saw("[screen] GameOverScreen"));
            Assert.True(play.Game.Click("GameOverScreen.OnContinuePressed"));
            play.Game.Wait(1);
            play.Plank(1.45f);
            Assert.Equal(2, play.Lines.Count(line => line.StartsWith("[event] failed")));

            // Play Again resets the run, so after Play the next perfect scores 4 from zero.
            Assert.True(play.Game.Click("GameOverScreen.OnPlayAgainPressed"));
            Assert.True(play.Game.Click("StartScreen.OnPlayPressed"));
            play.Game.Wait(1);
            play.Plank(1.1f);
            Assert.Equal(4, ScoreManager.Instance.Score);
            Assert.Equal(2, Gameplay.Instance.GetNumPlatforms());
        }

        [Fact]
        public void PerfectsInARowScoreFourPlusTheStreakUntilAnotherGradeBreaksIt()
        {
            var play = Play.Run();
            play.Plank(1.1f);
            play.Plank(1.1f);
            play.Plank(1.1f);
            play.Plank(0.95f);
            play.Plank(1.1f);
            // Each perfect after the first adds its streak to the base 4, and the GOOD landing
            // resets the streak. Substring(17) drops the 17-character "[event] made it: " prefix.
            Assert.Equal(new[] { "PERFECT, score 4", "PERFECT, score 5, perfect streak 1", "PERFECT, score 6, perfect streak 2", "GOOD, score 2", "PERFECT, score 4" },
                play.Lines.Where(line => line.StartsWith("[event] made it: ")).Select(line => line.Substring(17)));
            Assert.True(play.Saw("[sound] INGAME_PERFECT_COMBO_2"));
        }

        [Fact]
        public void APlatformGradesByItsNarrowestMarkerThatHoldsTheDistance()
        {
            var play = Play.Run();
            // Grades are read straight from a platform: 0.1 fits the perfect marker, and 1.1 fits
            // only the okay one.
            Platform platform = Object.FindObjectsOfType<Platform>().Last();
            Assert.Equal(ScoreMarker.Grade.PERFECT, platform.GetGrade(0.1f));
            Assert.Equal(ScoreMarker.Grade.GREAT, platform.GetGrade(0.3f));
            Assert.Equal(ScoreMarker.Grade.GOOD, platform.GetGrade(0.6f));
            Assert.Equal(ScoreMarker.Grade.OKAY, platform.GetGrade(1.1f));
        }

        [Fact]
        public void ATooShortPlankFallsAndThePlayerWalksOffItsEnd()
        {
            var play = Play.Run();
            Vector3 start = Gameplay.Instance.GetPlayerPawn().transform.position;
            play.Plank(0.5f);
            // 3.0 - 5.66 = -2.66, which is beyond the half width of 1.2 on the near side.
            Assert.True(play.Saw("[event] failed: plank off by -2.66, platform width 2.4"));
            Assert.True(Gameplay.Instance.GetPlayerPawn().IsFalling());
            Assert.False(Gameplay.Instance.GetPlayerPawn().CheckForGroundBelowMe());
            // The plank grew 4.5 × 0.5 = 2.25, so moving further than that means the player walked
            // off its end. A body that is no longer kinematic means physics now drops the plank.
            Assert.True(Vector3.Distance(start, Gameplay.Instance.GetPlayerPawn().transform.position) > 2.25f);
            Assert.False(Object.FindObjectOfType<Bridge>().GetComponent<Rigidbody>().isKinematic);
        }

        [Fact]
        public void ATooLongPlankThrowsThePlayerOnPastThePlatform()
        {
            var play = Play.Run();
            play.Plank(1.45f);
            // 0.75 + 4.5 × 1.45 = 7.275, which is 1.615 past the centre and beyond 1.2 on the far
            // side.
            Assert.True(play.Saw("[event] failed: plank off by 1.62, platform width 2.4"));
            Assert.DoesNotContain(play.Lines, line => line.StartsWith("[event] made it"));
            Assert.True(Gameplay.Instance.WasTooLong());
            Assert.False(Gameplay.Instance.GetPlayerPawn().CheckForGroundBelowMe());
        }

        [Fact]
        public void ATinyPlankIsThrownAwayAndTheNextPressGrowsANewOne()
        {
            var play = Play.Run();
            // A 0.05 s hold grows just 0.225. The plank is removed without a failure, and the next
            // hold plays as the first.
            play.Plank(0.05f);
            Assert.True(play.Saw("[event] tiny plank"));
            Assert.Null(Object.FindObjectOfType<Bridge>());
            play.Plank(1.1f);
            Assert.True(play.Saw("[event] made it: PERFECT, score 4"));
        }

        [Fact]
        public void APlankHeldPastTheOvershootDropsByItself()
        {
            var play = Play.Run();
            // Down alone keeps the plank growing. A logged 2.07 past the centre is a plank of
            // 7.73, about 1.55 s of growth, so it drops by itself well within the 5 s wait.
            play.Game.Down();
            play.Game.Wait(5);
            Assert.True(play.Saw("[event] failed: plank off by 2.07, platform width 2.4"));
            play.Game.Up();
        }

        [Fact]
        public void ContinuePutsThePlayerBackOnThePlatformToPlayOn()
        {
            var play = Play.Run();
            play.Plank(1.1f);
            // Taken after the first landing, so Continue must return the player to this spot
            // rather than to the start.
            Vector3 positionOnPlatform = Gameplay.Instance.GetPlayerPawn().transform.position;
            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnContinuePressed");
            play.Game.Wait(1);
            Assert.Equal(positionOnPlatform, Gameplay.Instance.GetPlayerPawn().transform.position);
            Assert.False(Gameplay.Instance.GetPlayerPawn().IsFalling());
            Assert.IsType<LevelsScreenWrapper>(UI.ScreenManager.Instance.GetCurrentScreen());
            play.Plank(1.1f);
            // The score survives Continue: 4 before the fall plus 4 for the new perfect.
            Assert.Equal(8, ScoreManager.Instance.Score);
        }

        [Fact]
        public void PlatformSizesAreDrawnByTheirWeights()
        {
            // Small's weight goes from 0 to 1. Over six planks, small and medium must both appear
            // and large never.
            var play = Play.Run(Play.FIXED_PLATFORMS.Replace("\"smallPlatformProb\": 0", "\"smallPlatformProb\": 1"));
            play.Planks(6);
            var names = Object.FindObjectsOfType<Platform>().Select(platform => platform.name).ToList();
            Assert.Contains("PlatformSMALL(Clone)", names);
            Assert.Contains("PlatformMEDIUM(Clone)", names);
            Assert.DoesNotContain("PlatformLARGE(Clone)", names);
        }

        [Fact]
        public void PlayingAgainClearsTheRunAndTheNextStartsFromTheFirstPlatform()
        {
            var play = Play.Run();
            // Sixteen landings leave sixteen platforms. Play Again must clear all but one, remove
            // the bridge, zero the score and put the player at the origin.
            play.Planks(16);
            Assert.Equal(16, Object.FindObjectsOfType<Platform>().Length);
            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnPlayAgainPressed");
            play.Game.Wait(1);
            Assert.Single(Object.FindObjectsOfType<Platform>());
            Assert.Null(Object.FindObjectOfType<Bridge>());
            Assert.Equal(0, ScoreManager.Instance.Score);
            Assert.Equal(Vector3.zero, Gameplay.Instance.GetPlayerPawn().transform.position);
            Assert.True(play.Game.Click("StartScreen.OnPlayPressed"));
            play.Game.Wait(1);
            Assert.Equal(1, Gameplay.Instance.GetNumPlatforms());
        }
    
        [Fact]
        public void TheHelperLinePopupOpensAtItsDistanceAndItsCloseShowsTheTapeMeasure()
        {
            // A tutorial distance of 2 instead of 100 opens the helper line popup after the first
            // plank.
            var play = Play.Run(Play.FIXED_PLATFORMS.Replace("\"tutorialDistance\": 100", "\"tutorialDistance\": 2"));
            play.Plank(1.1f);
            Assert.True(play.Saw("[popup] PopupHelperLineTutorial"));
            // A press while the popup is open lands nothing, so only one "made it" line exists.
            play.Plank(1.1f);
            Assert.Single(play.Lines, line => line.StartsWith("[event] made it"));
            Assert.True(play.Game.Click("PopupHelperLineTutorial.OnClosePressed"));
            // The helper line grows the plank at 0.6 of 4.5 a second, so a 0.5 s hold measures
            // 1.35, shown as 1.4m.
            play.Game.Hold(0.5f);
            Assert.True(play.Saw("[text] Length: 1.4m"));
            Assert.True(SaveDataManager.GetBool("helper_line_tutorial_complete"));
        }

        [Fact]
        public void PausingCountsASessionWithoutANewAnimalAndTheSoundButtonMutesAcrossAStart()
        {
            var play = new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            play.Game.Execute("pause");
            play.Game.Execute("resume");
            play.Game.Execute("pause");
            // Each pause counts a session and, with no new animal, a session without one: two
            // pauses give 2 of each.
            Assert.Equal(2, SaveDataManager.GetInt("sessions_played"));
            Assert.Equal(2, SaveDataManager.GetInt("sessions_without_new_animal"));
            play.Game.Execute("resume");
            Assert.True(play.Game.Click("Gameplay.ToggleAudio"));
            Assert.Equal(0f, AudioListener.volume);
            // The mute outlives a restart, and unmuting stores 0 in the "mute" pref.
            play.Start();
            Assert.Equal(0f, AudioListener.volume);
            Assert.True(play.Game.Click("Gameplay.ToggleAudio"));
            Assert.Equal(1f, AudioListener.volume);
            Assert.Equal(0, PlayerPrefs.GetInt("mute"));
        }
    }
}
