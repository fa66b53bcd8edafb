/*
 * Covers the characters: choosing and equipping them on the customise screen, how each cell shows
 * its character's state, the debug panel's buttons, the retention unlock lookup and a few small
 * widgets. Most tests start from a save string of tab-separated lines, each holding s, a bucket
 * name and a JSON object. They then press handlers by their string keys and check log lines or
 * singletons. The cell numbers given to PlankInventoryItemCell.OnPressed count from 1 in the
 * summary's order, so 2 is panda, 5 fox, 6 owl and 9 santa.
 */
using System.Linq;
using Core.Utils;
using LanneVik;
using PlankServerObjects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The example's characters, in this order: worker, panda, duck, kid (the A/B groups' defaults),
    /// fox, owl, trex, triceratops, and santa (the retention giveaway).
    /// </summary>
    [Collection("game")]
    public class CharacterTests
    {
        private static string Cell(Play play, string character)
        {
            // Takes the last cell line for the character, so a redrawn cell counts, and drops the
            // seven-character prefix: "[cell] Locked: owl" becomes "Locked: owl". Last throws if
            // no line matches.
            return play.Lines.Last(line => line.StartsWith("[cell] ") && line.EndsWith(": " + character)).Substring(7);
        }

        [Fact]
        public void ACharacterIsChosenOnTheCustomiseScreenAndItsSoundsFollow()
        {
            // The save gives one fox, so the fox starts unlocked while the owl stays locked.
            var play = Play.Run(Play.FIXED_PLATFORMS, "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true,\"inventory_quantity_player_model_fox\":1}\n");
            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnPlayAgainPressed");
            Assert.True(play.Game.Click("StartScreen.OnCustomisePressed"));
            play.Game.Wait(1);
            Assert.True(play.Saw("[screen] CustomiseScreen"));
            // Ten cell lines: one for each of the nine characters plus one more.
            Assert.Equal(9, play.Lines.Count(line => line.StartsWith("[cell] ")) - 1);

            // Cell 6 is the owl; being locked, it is only previewed on the pawn and not equipped.
            Assert.True(play.Game.Click("PlankInventoryItemCell.OnPressed", "6"));
            Assert.True(play.Saw("[event] selected: owl (locked)"));
            var owl = Gameplay.Instance.GetPlayerPawn().GetComponentsInChildren<PlayerModel>().Single(model => model.name == "owl(Clone)");
            // Reading materials gives the renderer its own copies, so this reads the preview's
            // colour on the second material without touching the shared one.
            Assert.Equal(Color.black, owl.GetComponentInChildren<SkinnedMeshRenderer>().materials[1].GetColor("_ColorTop"));
            Assert.True(play.Game.Click("PlankInventoryItemCell.OnPressed", "5"));
            Assert.True(play.Saw("[event] equipped: fox"));
            Assert.True(play.Saw("[sound] INVENTORY_ITEM_SELECTED"));
            // The pawn's model changes to the fox only after time passes, so the check comes after
            // a short wait.
            play.Game.Wait(0.1f);
            Assert.Equal("fox(Clone)", Gameplay.Instance.GetPlayerPawn().GetComponentInChildren<PlayerModel>().name);

            Assert.True(play.Game.Click("PlankScreenManager.PopScreen"));
            Assert.True(play.Game.Click("StartScreen.OnPlayPressed"));
            play.Game.Wait(1);
            play.Plank(0.5f);
            // Failing now plays the fox's own fall sound.
            Assert.True(play.Saw("[sound] FOX_FALL"));
        }

        [Fact]
        public void TheDebugPanelsButtonsWorkBeforeTheFirstFrame()
        {
            // The final false keeps the game from running, so every debug button below is pressed
            // before the first frame.
            var play = new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE + "s\tBUCKET_AB_GAME_SETTINGS\t{\"AB_GROUP_KEY\":\"A\",\"FTUE_AB\":\"A\"}\n", false);
            Assert.True(play.Game.Click("DebuggingGUI.ToggleState", "true"));
            Assert.True(play.Game.Click("DebuggingGUI.GiveXP"));
            Assert.True(play.Game.Click("DebuggingGUI.OnLevelInputFieldChanged", "25"));
            Assert.True(play.Game.Click("DebuggingGUI.OnThemeInputFieldChanged", "2"));
            Assert.True(play.Game.Click("DebuggingGUI.UnlockAllButOneItem"));
            Assert.True(play.Game.Click("DebuggingGUI.TriggerRateUsPopup"));
            Assert.True(play.Game.Click("DebuggingGUI.ShowDebugIMGUI"));
            Assert.True(play.Game.Click("DebuggingGUI.GetPerfect"));
            // Level 25 sets both the platform count and the score to 25 at once, with no frame in
            // between.
            Assert.Equal(25, Gameplay.Instance.GetNumPlatforms());
            Assert.Equal(25, ScoreManager.Instance.Score);
            Assert.Equal("Snow", ThemeManager.Instance.current.name);
            play.Game.Wait(1);
            Assert.True(play.Saw("[text] ABGroup: ABGroup: A"));
            Assert.True(play.Saw("[text] ToggleText: A"));
            Assert.True(play.Saw("[rate] rate-us prompt shown"));
            Assert.True(play.Saw("IMGUI debugger on"));
            Assert.Equal(100, Core.XP.XPManager.Instance.GetXP());
            // After "unlock all but one", the triceratops is owned while santa, the retention
            // giveaway, is left as the one still locked.
            Assert.Equal(1, InventoryItemManager.Instance.GetPlayerInventoryQuantityOfInventoryItem(InventoryItemManager.Instance.GetInventoryItemWithClientID("player_model_triceratops")));
            Assert.Equal(0, InventoryItemManager.Instance.GetPlayerInventoryQuantityOfInventoryItem(InventoryItemManager.Instance.GetInventoryItemWithClientID("player_model_santa")));
            Assert.False(play.Game.Click("DebuggingGUI.GiveXP"));
            Assert.True((bool)EngineHost.GetField(Gameplay.Instance, "m_ftueMouseDown"));
        }

        [Fact]
        public void ACellShowsItsCharacterUnlockedLockedOrFreeToComeBackFor()
        {
            var play = new Play(Play.FIXED_PLATFORMS, "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true,\"inventory_quantity_player_model_fox\":1}\n");
            play.Game.Click("StartScreen.OnCustomisePressed");
            play.Game.Wait(1);
            Assert.Equal("Unlocked: worker", Cell(play, "worker"));
            Assert.Equal("Unlocked: fox", Cell(play, "fox"));
            Assert.Equal("Locked: owl", Cell(play, "owl"));
            // Santa, the retention item, shows as a silhouette; pressing its cell, 9, opens the
            // locked retention popup instead of selecting it.
            Assert.Equal("Silhouette: santa", Cell(play, "santa"));
            Assert.True(play.Game.Click("PlankInventoryItemCell.OnPressed", "9"));
            Assert.True(play.Saw("[popup] RetentionItemLockedPopup"));
        }

        [Fact]
        public void TheEquippedCharacterIsKeptForItsCategory()
        {
            var play = new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            play.Game.Click("StartScreen.OnCustomisePressed");
            play.Game.Wait(1);
            // Cell 2 is the panda; once play starts it is the item equipped for the player model
            // category and the model on the pawn.
            play.Game.Click("PlankInventoryItemCell.OnPressed", "2");
            play.Start();
            Assert.Equal("player_model_panda", InventoryItemThemeManager.Instance.GetCurrentlyEquippedItemFromCategory(PlayerPawn.PLAYER_MODEL_CATEGORY).clientID);
            Assert.Equal("panda(Clone)", Gameplay.Instance.GetPlayerPawn().GetComponentInChildren<PlayerModel>().name);
        }

        [Fact]
        public void TheRetentionLookupFindsAnItemsUnlockTime()
        {
            var settings = new PlankGameSettings.InventorySettings
            {
                retentionItemUnlocks = new[] { new PlankGameSettings.InventorySettings.RetentionUnlockItem { inventoryItemCode = "player_model_santa", timeToUnlock = 5000 } }
            };
            long duration = 7;
            // The code is matched case by case: "player_model_Santa" misses and leaves duration at
            // 7, while the exact code sets it to 5000.
            Assert.False(settings.GetTimeForRetentionUnlockInventoryItem("player_model_Santa", ref duration));
            Assert.Equal(7, duration);
            Assert.True(settings.GetTimeForRetentionUnlockInventoryItem("player_model_santa", ref duration));
            Assert.Equal(5000, duration);
            // Called on a null settings object, it returns false instead of throwing, which only
            // an extension method that checks for null can do.
            Assert.False(((PlankGameSettings.InventorySettings)null).GetTimeForRetentionUnlockInventoryItem("player_model_santa", ref duration));
        }

        [Fact]
        public void TheSmallWidgetsShowTheirValues()
        {
            new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            var game = new Example.Game();
            var multiplier = new GameObject("Multiplier");
            Text label = new GameObject("Label").AddComponent<Text>();
            // The widget's private text and lifespan are set by hand, since no prefab supplies
            // them here.
            EngineHost.SetField(multiplier.AddComponent<MultiplierText>(), "m_text", label);
            EngineHost.SetField(multiplier.GetComponent<MultiplierText>(), "m_lifeSpan", 0.5f);
            multiplier.GetComponent<MultiplierText>().SetMultiplier(1.5f);
            // 1.5 is shown as x1.5 and 2 as x2, with no trailing .0.
            Assert.Equal("x1.5", label.text);
            multiplier.GetComponent<MultiplierText>().SetMultiplier(2f);
            Assert.Equal("x2", label.text);
            game.Wait(0.6f);
            // After 0.6 s, past the 0.5 s lifespan, the widget has destroyed its object.
            Assert.True(multiplier == null);

            Core.XP.XPManager.Instance.GiveXP(150);
            game.Wait(0.1f);
            var xp = Object.FindObjectOfType<PlankXpBar>();
            // After 150 XP the bar shows 150 in one text and 200 in the other.
            Assert.Equal("150", ((Text)EngineHost.GetField(xp, "m_XPText")).text);
            Assert.Equal("200", ((Text)EngineHost.GetField(xp, "m_xpBarText")).text);

            var option = new GameObject("Option").AddComponent<ABTestOptionItem>();
            EngineHost.SetField(option, "m_background", option.gameObject.AddComponent<Image>());
            EngineHost.SetField(option, "m_text", new GameObject("Code").AddComponent<Text>());
            string chosen = null;
            // Selecting the option hands its code to the callback and turns its background green.
            option.Initialise("B", code => chosen = code);
            option.OnSelected();
            Assert.Equal("B", chosen);
            Assert.Equal(Color.green, option.GetComponent<Image>().color);

            // The placement's text joins its three parts with " : ".
            Assert.Equal("free_prize : playermodel : 1", new Core.Ads.AdPlacement("free_prize", "playermodel", 1).ToString());
        }
    }
}
