/*
 * Runs the prize features end to end through the Play harness. Each test builds a game from the
 * PRIZES settings and a saved-data line, advances time and clicks handlers by name. It then checks
 * logged lines, saved flags and which objects are shown. Platform prizes, the bonus prize they
 * leave behind, the timed free prize and the no-ads button are tested together because each one
 * changes what the others show. The class is in the "game" collection, so it runs one test at a
 * time with the other classes there, which matters because they all share the managers'
 * singletons.
 */
using System.Linq;
using Core.Utils;
using Evrario.Market;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("game")]
    public class PrizeTests
    {
        /// <summary>
        /// No minimum times and a spawn chance of 1 let a platform prize appear on the first gap,
        /// and the single layout gives medium platforms 4 apart; the tests below read
        /// freePrizeTimer 3000 as a three-second countdown.
        /// </summary>
        private const string PRIZES = "{ \"gameplaySettings\": { \"freePrizeTimer\": 3000, \"usePlatformAnimals\": false, \"helperLineSettings\": { \"tutorialDistance\": 100 }, "
            + "\"platformPrizeSettings\": { \"minTimeSinceLastReward\": 0, \"minTimePlaying\": 0, \"spawnChance\": 1 }, "
            + "\"platformSettings\": [ { \"platformStart\": 0, \"minDistance\": 4, \"maxDistance\": 4, \"smallPlatformProb\": 0, \"mediumPlatformProb\": 1, \"largePlatformProb\": 0 } ] } }";

        /// <summary>
        /// Saved data for the default bucket with the tutorial played and an end-of-tutorial time
        /// set; json is spliced in before the closing brace, so it must be empty or start with a
        /// comma, as in ",\"bonus_prize_available\":true".
        /// </summary>
        private static string Saved(string json)
        {
            return "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true,\"end_of_ftue_time\":1" + json + "}\n";
        }

        /// <summary>
        /// Unity's search leaves out inactive objects, so a hidden button counts as not shown.
        /// </summary>
        private static bool Shown(string name)
        {
            return Object.FindObjectsOfType<Transform>().Any(t => t.name == name);
        }

        [Fact]
        public void APrizeIsCollectedAndTheFreePrizeComesWithItsTimer()
        {
            var play = new Play(PRIZES, Saved(""));
            play.Game.Wait(1);
            // One second into a three-second timer the display reads 02.
            Assert.True(play.Saw("[text] Timer: 00<size=40>h</size>:00<size=40>m</size>:02<size=40>s</size>"));
            play.Game.Click("StartScreen.OnPlayPressed");
            play.Game.Wait(1);
            // The 1.1 s plank picks up the platform prize, which leaves a bonus prize waiting in
            // save data.
            play.Plank(1.1f);
            Assert.True(play.Saw("[event] bonus collected"));
            Assert.True(SaveDataManager.GetBool("bonus_prize_available"));
            play.Plank(0.5f);
            play.Game.Click("GameOverScreen.OnPlayAgainPressed");
            play.Game.Wait(1);

            // Watching the rewarded video gives the pink box; opening and closing it spends the
            // waiting bonus, so a short while later the button no longer answers.
            Assert.True(play.Game.Click("BonusPrize.OnActivePressed"));
            Assert.True(play.Saw("[ads] rewarded video shown category=reward_bonus_prize result=Finished"));
            Assert.True(Shown("PinkBox"));
            Assert.True(play.Game.Click("XPRewardScreen.OnBoxPressed"));
            Assert.True(play.Game.Click("XPRewardScreen.OnClosePressed"));
            Assert.False(SaveDataManager.GetBool("bonus_prize_available"));
            Assert.True(play.Saw("[event] reward closed"));
            play.Game.Wait(0.1f);
            Assert.False(play.Game.Click("BonusPrize.OnActivePressed"));

            // More than three seconds have passed by now, so the free prize is ready and gives the
            // yellow box under its own ad category.
            Assert.True(play.Game.Click("FreePrizeButton.OnActivePressed"));
            Assert.True(play.Saw("[ads] rewarded video shown category=reward_free_prize result=Finished"));
            Assert.True(Shown("YellowBox"));
            Assert.True(play.Game.Click("XPRewardScreen.OnBoxPressed"));
            Assert.True(play.Game.Click("XPRewardScreen.OnClosePressed"));
            Assert.Equal(2, play.Lines.Count(line => line == "[event] reward opened"));

            // With no store the purchase fails and the no-ads button stays visible.
            Assert.True(play.Game.Click("NoAdsButton.OnNoAdsPressed"));
            play.Game.Wait(0.1f);
            Assert.True(play.Saw("[store] purchase failed: no store"));
            Assert.True(Shown("NoAds"));
        }

        [Fact]
        public void OfflineBothPrizeButtonsAndTheNoAdsButtonSaySo()
        {
            var play = new Play(PRIZES, Saved(",\"bonus_prize_available\":true"));
            EngineHost.InternetReachability = NetworkReachability.NotReachable;
            // Four seconds outlast the free prize timer, so both prize buttons are live when the
            // connection is cut.
            play.Game.Wait(4);
            Assert.True(play.Game.Click("BonusPrize.OnActivePressed"));
            Assert.True(play.Game.Click("PopupNoConnection.OnOkPressed"));
            Assert.True(play.Game.Click("FreePrizeButton.OnActivePressed"));
            Assert.True(play.Game.Click("PopupNoConnection.OnOkPressed"));
            // This popup is left open; it is the third one counted below.
            Assert.True(play.Game.Click("NoAdsButton.OnNoAdsPressed"));
            play.Game.Wait(0.1f);
            Assert.Equal(3, play.Lines.Count(line => line == "[popup] PopUpNoConnection"));
            Assert.DoesNotContain(play.Lines, line => line.StartsWith("[ads] rewarded") || line.StartsWith("[analytics] no_ads"));
        }

        [Fact]
        public void APlatformPrizeNeedsTheTimesTheChanceAndNoWaitingBonus()
        {
            // Each Play.Run starts again with one condition changed; only the first, which meets
            // every condition, may leave a Prize in the scene.
            Play.Run(PRIZES, Saved(""));
            Assert.NotNull(Object.FindObjectOfType<Prize>());
            Play.Run(PRIZES, Saved(",\"bonus_prize_available\":true"));
            Assert.Null(Object.FindObjectOfType<Prize>());
            // Without end_of_ftue_time no prize appears, even though the tutorial is marked
            // played.
            Play.Run(PRIZES, "s\tBUCKET_DEFAULT\t{\"tutorial_played\":true}\n");
            Assert.Null(Object.FindObjectOfType<Prize>());
            // A last prize stamped now, against a required gap of 600000, blocks the spawn;
            // Replace needs the exact spacing in PRIZES, or it changes nothing and the prize would
            // spawn.
            Play.Run(PRIZES.Replace("\"minTimeSinceLastReward\": 0", "\"minTimeSinceLastReward\": 600000"), Saved(",\"time_since_last_prize\":" + Date.GetEpochTimeMills()));
            Assert.Null(Object.FindObjectOfType<Prize>());
            Play.Run(PRIZES.Replace("\"spawnChance\": 1", "\"spawnChance\": 0"), Saved(""));
            Assert.Null(Object.FindObjectOfType<Prize>());
        }

        [Fact]
        public void TheFreePrizeTimerCountsDownAndRestartsAfterItsReward()
        {
            var play = new Play(PRIZES, Saved(""));
            play.Game.Wait(1.5f);
            // At 1.5 s the countdown is still running; && skips Saw when Click already returned
            // false.
            Assert.False(play.Game.Click("FreePrizeButton.OnActivePressed") && play.Saw("[screen] RewardScreen"));
            play.Game.Wait(2);
            Assert.True(play.Game.Click("FreePrizeButton.OnActivePressed"));
            Assert.True(play.Game.Click("XPRewardScreen.OnClosePressed"));
            // Closing the reward restarts the countdown from the current time, within 50 ms.
            Assert.InRange(Date.GetEpochTimeMills() - SaveDataManager.GetLong("countdown_started_timestamp"), 0, 50);
            // The first countdown also showed 01 at 1.5 s, so old lines are cleared before the
            // restarted timer is read.
            play.Lines.Clear();
            play.Game.Wait(1.1f);
            // 3 s minus 1.1 s leaves 1.9 s, shown as 01 because the fraction is dropped.
            Assert.True(play.Saw("[text] Timer: 00<size=40>h</size>:00<size=40>m</size>:01<size=40>s</size>"));
        }

        [Fact]
        public void TheRewardGrantsAnUnownedCharacterUntilAllAreOwned()
        {
            var play = new Play(PRIZES, Saved(",\"bonus_prize_available\":true"));
            // Every item but the owl is granted, leaving one unowned item for the reward to pick.
            foreach (var accessor in InventoryItemThemeManager.Instance.GetAllAccessors().Where(accessor => accessor.clientID != "player_model_owl"))
                MutationHistoryManager.Instance.DoInventoryTransaction(accessor.clientID, 1);
            Assert.False(Core.XP.XPManager.Instance.HasUnlockedAllItems());
            play.Game.Wait(1);
            play.Game.Click("BonusPrize.OnActivePressed");
            play.Game.Click("XPRewardScreen.OnBoxPressed");
            Assert.True(play.Saw("[event] reward opened"));
            play.Game.Wait(0.1f);
            Assert.True(play.Saw("[text] ItemName: Owl"));
            play.Game.Click("XPRewardScreen.OnClosePressed");
            play.Game.Wait(0.1f);
            // With the owl granted everything is owned, and both prize buttons are hidden.
            Assert.True(Core.XP.XPManager.Instance.HasUnlockedAllItems());
            Assert.False(Shown("BonusPrize"));
            Assert.False(Shown("FreePrize"));
        }

        [Fact]
        public void ANoAdsPurchaseThatSucceedsHidesTheButtonTurnsAdsOffAndTheFreePrizeNeedsNoAd()
        {
            var play = new Play(PRIZES, Saved(""));
            play.Game.Wait(1);
            Assert.True(play.Game.Click("NoAdsButton.OnNoAdsPressed"));
            // Marks the product owned without a store, which completes the purchase the click
            // began.
            ProductManager.Instance.SetNoAdsOwnedForTest();
            play.Game.Wait(0.1f);
            Assert.True(play.Saw("[event] no ads bought"));
            Assert.False(Shown("NoAds"));
            // With ads off, even a direct interstitial request logs nothing.
            Core.Ads.AdsManager.Instance.TryToShowInterstitial("level_complete");
            Assert.DoesNotContain(play.Lines, line => line.StartsWith("[ads] interstitial"));

            // Once the timer is over, the ad is reported unavailable, yet the free prize button
            // keeps its active animation because no video is needed; m_anim is private and is read
            // through EngineHost.GetField.
            play.Game.Wait(3);
            Core.Events.AdEvents.SendRewardAdAvailability(false);
            Assert.Equal("FreePrizeActive", ((UI.UIAnimator)EngineHost.GetField(Object.FindObjectOfType<FreePrizeButton>(), "m_anim")).GetCurrentAnim());
        }
    }
}
