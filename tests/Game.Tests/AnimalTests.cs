/*
 * Plays the ordinary mode and checks the caged animals: freeing them, the save data and trail that
 * follow, and how the trail survives a fall, a continue and a new game. Animal finds a live
 * FollowController by its name, and TargetOf reads what it follows out of its private state. Both
 * look at the scene as it is at the moment of the call, which is why the tests call them again
 * after every change instead of keeping the result.
 */
using System.Linq;
using Core.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shipped settings cage the fox on platform 3 and the owl on platform 7.
    /// </summary>
    [Collection("game")]
    public class AnimalTests
    {
        private static FollowController Animal(string name)
        {
            // First throws when no animal of that name is in the scene, as after a new game has
            // removed them.
            return Object.FindObjectsOfType<FollowController>().First(animal => animal.GetName() == name);
        }

        private static object TargetOf(FollowController animal)
        {
            // Reads m_state and then its target, the object this animal walks after: the pawn or
            // another animal.
            return EngineHost.GetField(EngineHost.GetField(animal, "m_state"), "target");
        }

        [Fact]
        public void TwoAnimalsAreFreedAndFollowThroughAFallAndAContinue()
        {
            var play = Play.Run(Play.FIXED_PLATFORMS);
            Assert.True(play.Saw("[text] Freed: 0/2"));
            Assert.True(play.Saw("[text] PlatformsLeft: 1"));
            // Six crossings are enough to pass both the fox's cage on platform 3 and the owl's on
            // platform 7.
            play.Planks(6);
            Assert.True(play.Saw("[event] animal freed: Fox"));
            Assert.True(play.Saw("[event] animal freed: Owl"));
            // Freeing a new animal is saved for good and resets the count of sessions without one
            // to 0.
            Assert.True(SaveDataManager.GetBool("caged_animal_unlock", "player_model_owl"));
            Assert.Equal(2, TrailController.Instance.NumberOfAnimalsInTrail());
            Assert.Equal(0, SaveDataManager.GetInt("sessions_without_new_animal"));
            play.Planks(2);
            Assert.True(Vector3.Distance(Animal("Fox").GetPosition(), Gameplay.Instance.GetPlayerPawn().GetPosition()) < 2.5f);
            // The fox's memento holds where it stood after this last good crossing; a continue is
            // expected to put it back there.
            var foxSavedPosition = (Vector3)EngineHost.GetField(EngineHost.GetField(Animal("Fox"), "m_memento"), "position");

            // A 0.5 s hold fails, and the fox moves off its saved spot.
            play.Plank(0.5f);
            Assert.NotEqual(foxSavedPosition, Animal("Fox").GetPosition());
            // The fox is checked right after the click with no wait, so the restore has to happen
            // within the continue itself.
            play.Game.Click("GameOverScreen.OnContinuePressed");
            Assert.Equal(foxSavedPosition, Animal("Fox").GetPosition());
            // A 1.1 s hold crosses, and the fox keeps up within 2.5 of the pawn.
            play.Plank(1.1f);
            Assert.True(Vector3.Distance(Animal("Fox").GetPosition(), Gameplay.Instance.GetPlayerPawn().GetPosition()) < 2.5f);

            // A second failure, then Play again: the freed count stays at 2/2, while the followers
            // and the notification widget are gone from the new run.
            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnPlayAgainPressed");
            play.Game.Wait(0.1f);
            Assert.True(play.Saw("[text] Freed: 2/2"));
            Assert.Empty(Object.FindObjectsOfType<FollowController>());
            Assert.Null(Object.FindObjectOfType<AnimalNotificationWidget>());
        }

        [Fact]
        public void AFreedAnimalGetsNoCageAndLevelModeCagesOnTheLastPlatform()
        {
            var play = Play.Run(Play.FIXED_PLATFORMS);
            // With the fox marked as freed in the save, platform 3 gets no cage.
            SaveDataManager.SetBool("caged_animal_unlock", "player_model_fox", true);
            play.Planks(2);
            Assert.Null(Object.FindObjectOfType<Cage>());

            // Level mode: no cage on the first four crossings, then after the fifth a cage sits on
            // the last platform, and crossing to it frees the fox.
            play = Play.Run(Play.LEVELS);
            play.Planks(4);
            Assert.Null(Object.FindObjectOfType<Cage>());
            play.Plank(1.1f);
            Assert.NotNull(Object.FindObjectsOfType<Platform>().Last().GetComponentInChildren<Cage>());
            play.Plank(1.1f);
            Assert.True(play.Saw("[event] animal freed: Fox"));
        }

        [Fact]
        public void EachAnimalFollowsTheOneBeforeAndOneFreedOnATooLongFallGoesFirst()
        {
            var play = Play.Run(Play.FIXED_PLATFORMS);
            play.Planks(2);
            // With only one animal freed, the fox follows the pawn itself.
            Assert.Same(Gameplay.Instance.GetPlayerPawn(), TargetOf(Animal("Fox")));
            play.Planks(3);
            // A 1.45 s hold overshoots the tower, yet the owl on it is still freed.
            play.Plank(1.45f);
            Assert.True(play.Saw("[event] animal freed: Owl"));
            play.Game.Click("GameOverScreen.OnContinuePressed");
            play.Game.Wait(0.1f);
            // After the continue the newest animal, the owl, goes first: it follows the pawn and
            // stands exactly where the pawn does, while the fox follows the owl.
            Assert.Same(Gameplay.Instance.GetPlayerPawn(), TargetOf(Animal("Owl")));
            Assert.Same(Animal("Owl"), TargetOf(Animal("Fox")));
            Assert.Equal(Gameplay.Instance.GetPlayerPawn().GetPosition(), Animal("Owl").GetPosition());
        }
    }
}
