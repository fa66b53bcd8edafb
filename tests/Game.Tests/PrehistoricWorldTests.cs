/*
 * Tests the prehistoric world: the key that unlocks it, when that key spawns, the new world
 * button's states and swapping worlds. Settings builds game settings with fixed medium platforms 4
 * apart in both worlds and the world's own settings spliced in. Saved builds a saved-data line
 * with the tutorial done. KeyOnFirstPlatform and ButtonState each start a fresh game from these
 * and read back one result.
 */
using System;
using System.Linq;
using Core.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("game")]
    public class PrehistoricWorldTests
    {
        /// <summary>
        /// Fixed platforms in both worlds, no animals unless given; the key's conditions as given.
        /// </summary>
        private static string Settings(string prehistoric, string levels = "", string animals = "\"usePlatformAnimals\": false")
        {
            // levels is inserted as it stands before gameplaySettings, so callers must end it with
            // a comma.
            return "{ " + levels + "\"gameplaySettings\": { " + animals + ", \"helperLineSettings\": { \"tutorialDistance\": 100 }, \"prehistoricWorldSettings\": { " + prehistoric + " }, "
                + "\"platformSettings\": [ { \"platformStart\": 0, \"minDistance\": 4, \"maxDistance\": 4, \"smallPlatformProb\": 0, \"mediumPlatformProb\": 1, \"largePlatformProb\": 0 } ], "
                + "\"platformSettingsPrehistoric\": [ { \"platformStart\": 0, \"minDistance\": 4, \"maxDistance\": 4, \"smallPlatformProb\": 0, \"mediumPlatformProb\": 1, \"largePlatformProb\": 0 } ] } }";
        }

        private static string Saved(string json)
        {
            return "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true" + json + "}\n";
        }

        /// <summary>
        /// Whether the key is on the first platform of a run started with these settings.
        /// </summary>
        private static bool KeyOnFirstPlatform(string settings, string saved = "", Action before = null)
        {
            // before runs on the start screen ahead of Play, so it can change state that is read
            // when the run begins.
            var play = new Play(settings, Saved(saved));
            play.Game.Wait(1);
            if (before != null)
                before();
            play.Game.Click("StartScreen.OnPlayPressed");
            play.Game.Wait(1);
            // Any Key object in the scene right after Play counts as a yes.
            return UnityEngine.Object.FindObjectOfType<Key>() != null;
        }

        private static string ButtonState(string settings, string saved = "")
        {
            new Play(settings, Saved(saved)).Game.Wait(1);
            var button = UnityEngine.Object.FindObjectOfType<NewWorldButton>();
            // The button's active child decides visibility. When it is shown, the result is the
            // Animator state name.
            GameObject active = (GameObject)EngineHost.GetField(button, "m_activeObject");
            return active.activeSelf ? EngineHost.GetAnimatorState(button.GetComponent<Animator>()) : "hidden";
        }

        [Fact]
        public void TheKeyUnlocksThePrehistoricWorldAndTheButtonSwapsWorlds()
        {
            // Animals caged beyond the platforms played, one in the default world and two in the prehistoric one.
            var play = Play.Run(Settings("\"keyPlinthNumber\": 3, \"requiredNumOfPets\": 0", "", "\"usePlatformAnimals\": true, \"platformAnimalSettings\": { "
                + "\"locations\": [ { \"animalID\": \"player_model_fox\", \"platformNumber\": 50 } ], "
                + "\"locationsPrehistoric\": [ { \"animalID\": \"player_model_trex\", \"platformNumber\": 50 }, { \"animalID\": \"player_model_triceratops\", \"platformNumber\": 51 } ] }"));
            // Only the default world's single caged animal is counted.
            Assert.Equal("[text] Freed: 0/1", Freed(play));
            play.Plank(1.1f);
            // With plinth number 3, the key is collected on the second landing.
            play.Plank(1.1f);
            Assert.True(play.Saw("[event] key collected"));
            Assert.True(play.Saw("[analytics] key_collected"));
            Assert.True(SaveDataManager.GetBool("prehistoric_key_has_been_collected"));
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "KeyOverHead(Clone)");
            // The key is carried overhead during the run, and the world unlocks only when the run
            // ends.
            Assert.False(SaveDataManager.GetBool("prehistoric_world_is_unlocked"));

            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnPlayAgainPressed");
            play.Game.Wait(1);
            Assert.True(play.Saw("[event] new world unlocked"));
            Assert.True(SaveDataManager.GetBool("prehistoric_world_is_unlocked"));
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "KeyOverHead(Clone)");
            Assert.True(play.Saw("[button] NewWorld: PrehistoricWorldUnlocked"));

            Assert.True(play.Game.Click("WorldManager.SwapWorld"));
            play.Game.Wait(1);
            Assert.Equal(WorldManager.World.JURASSIC, WorldManager.Instance.GetWorldType());
            Assert.True(play.Saw("[theme] Jungle"));
            Assert.True(play.Saw("[button] NewWorld: OldWorld"));
            Assert.Equal("[text] Freed: 0/2", Freed(play));
            Assert.Equal("PrehistoricPlatformSTART(Clone)", UnityEngine.Object.FindObjectOfType<Platform>().name);
            Assert.True(play.Game.Click("StartScreen.OnPlayPressed"));
            play.Game.Wait(1);
            play.Plank(1.1f);
            // Only the first landing of a run scores a plain 4. The second perfect of the first
            // run scored 5 on a streak, so two such lines exist in all.
            Assert.Equal(2, play.Lines.Count(line => line == "[event] made it: PERFECT, score 4"));
            // The prehistoric world spawns its own platform prefabs.
            Assert.Equal("PrehistoricPlatformMEDIUM(Clone)", UnityEngine.Object.FindObjectsOfType<Platform>().Last().name);

            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnPlayAgainPressed");
            Assert.True(play.Game.Click("WorldManager.SwapWorld"));
            play.Game.Wait(1);
            Assert.Equal(WorldManager.World.DEFAULT, WorldManager.Instance.GetWorldType());
            Assert.True(play.Saw("[button] NewWorld: PrehistoricWorldButton"));
            // Swapping back restores the default world's animal count and the plain world button.
            Assert.Equal("[text] Freed: 0/1", Freed(play));
        }

        private static string Freed(Play play)
        {
            // Takes the latest shown count, since earlier ones stay in the log.
            return play.Lines.Last(line => line.StartsWith("[text] Freed: "));
        }

        [Fact]
        public void TheKeySpawnsOnlyWhenItsConditionsHold()
        {
            string xp = "\"keyPlinthNumber\": 2, \"xpLevelUsedForPrehistoricUnlock\": true, \"requiredXPLevel\": 2";
            // The XP rule needs level 2, and 100 XP given before Play meets it.
            Assert.False(KeyOnFirstPlatform(Settings(xp)));
            Assert.True(KeyOnFirstPlatform(Settings(xp), "", () => Core.XP.XPManager.Instance.GiveXP(100)));

            string sessions = "\"keyPlinthNumber\": 2, \"requiredPlaySessions\": 1, \"requiredAttemptsWithNoNewPet\": 1, \"requiredNumOfPets\": 0";
            // Both session counts must reach 1, so zero sessions without a new animal blocks the
            // key.
            Assert.True(KeyOnFirstPlatform(Settings(sessions), ",\"sessions_played\":1,\"sessions_without_new_animal\":1"));
            Assert.False(KeyOnFirstPlatform(Settings(sessions), ",\"sessions_played\":1,\"sessions_without_new_animal\":0"));
            // Each of these prevents the key: a pet requirement with no pets, a plinth on the
            // third platform, or a world already unlocked.
            Assert.False(KeyOnFirstPlatform(Settings("\"keyPlinthNumber\": 2, \"requiredNumOfPets\": 1")));
            Assert.False(KeyOnFirstPlatform(Settings("\"keyPlinthNumber\": 3, \"requiredNumOfPets\": 0")));
            Assert.False(KeyOnFirstPlatform(Settings("\"keyPlinthNumber\": 2, \"requiredNumOfPets\": 0"), ",\"prehistoric_world_is_unlocked\":true"));

            string levels = "\"levelSettings\": { \"enabled\": true, \"levelPrehistoricKey\": 2, \"levelData\": [ { \"levelStart\": 0, \"numberPlatforms\": 1 } ] }, ";
            // With levels enabled, levelPrehistoricKey decides: no key at level 1, and the key
            // spawns at saved level 2.
            Assert.False(KeyOnFirstPlatform(Settings("", levels)));
            Assert.True(KeyOnFirstPlatform(Settings("", levels), ",\"level_number\":2"));
        }

        [Fact]
        public void TheNewWorldButtonShowsEachState()
        {
            Assert.Equal("hidden", ButtonState(Settings("\"showNewWorldButtonBeforeAvailable\": false")));
            Assert.Equal("hidden", ButtonState(Settings("\"prehistoricWorldMasterSwitch\": false"), ",\"prehistoric_world_is_unlocked\":true"));
            Assert.Equal("PrehistoricWorldLocked", ButtonState(Settings("")));
            // Reads the required-level text from the button left by the call above, so this line
            // must stay right after it.
            Assert.Equal("Level 3", ((UnityEngine.UI.Text)EngineHost.GetField(UnityEngine.Object.FindObjectOfType<NewWorldButton>(), "m_requiredLevelText")).text);
            Assert.Equal("PrehistoricWorldUnlocked", ButtonState(Settings(""), ",\"prehistoric_world_is_unlocked\":true"));
            // An unlocked world keeps the unlock state until has_seen_new_world is set.
            // current_world 1 shows the way back.
            Assert.Equal("PrehistoricWorldButton", ButtonState(Settings(""), ",\"prehistoric_world_is_unlocked\":true,\"has_seen_new_world\":true"));
            Assert.Equal("OldWorld", ButtonState(Settings(""), ",\"prehistoric_world_is_unlocked\":true,\"current_world\":1"));
        }
    }
}
