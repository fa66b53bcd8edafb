/*
 * Shows a bonus prize button that is active only while the saved flag "bonus_prize_available" is
 * set. Awake subscribes to the XP reward, ad availability and no-ads events, and OnDestroy removes
 * the same handlers. Pressing the button either grants the reward directly or first requires a
 * finished rewarded ad. Granting pushes the reward screen, clears the flag, records the time in
 * milliseconds and refreshes the button. The object removes itself once every XP item is unlocked.
 */
using Core.Utils;
using UnityEngine;
using Application = UnityEngine.Application;
using Core.XP;
using UI;
using Core.Audio;
using Core.Ads;
using Core.Events;
using Evrario.Market;
using PlankServerObjects;

public class BonusPrize : BaseBehaviour
{
    [SerializeField]
    private UI.Screen m_rewardScreen;

    [SerializeField]
    private string m_category;

    [SerializeField]
    private GameObject m_videoIcon;

    [SerializeField]
    private GameObject m_activeObject;

    private bool m_requiresAdView;

    protected override void Start()
    {
        base.Start();

        // The three setup calls in Start set the button's visibility, the self-removal check and
        // the video icon.
        UpdateButtonState();
        HandleUnlockedModel();
        SetupAdViewRequirement();
    }

    private void NoAdsBought()
    {
        SetupAdViewRequirement();
    }

    private void SetupAdViewRequirement()
    {
        var gs = PlankGameSettingsManager.Instance.GetGameSettings();

        // An ad is skipped only when the no-ads purchase exists and the settings also allow it for
        // this prize; either alone still requires the ad.
        m_requiresAdView = !(ProductManager.Instance.HasPurchasedNoAds() && gs.noAdsSettings.openSpecialPrize);
        m_videoIcon.SetActive(m_requiresAdView);
    }

    protected override void Awake()
    {
        base.Awake();

        UIEvents.XPRewardClosed += HandleUnlockedModel;
        AdEvents.RewardAdAvailability += UpdateButtonState;
        GameEvents.NoAdsBought += NoAdsBought;
    }

    private void HandleUnlockedModel()
    {
        // This runs at Start and again whenever an XP reward screen closes, since that reward may
        // have unlocked the last item.
        if (XPManager.Instance.HasUnlockedAllItems())
            Destroy(gameObject);
    }

    private void UpdateButtonState(bool available = true)
    {
        // An ad-unavailable event hides the button outright, even if the prize flag is set.
        if (!available)
        {
            m_activeObject.SetActive(false);
            return;
        }
        
        // When the device is offline the button can still be shown, so a press reaches the
        // no-connection popup instead of silently doing nothing.
        var adReadyOrOffline = AdsManager.Instance.CanShowUserRequestedAd("reward_bonus_prize") || Application.internetReachability == NetworkReachability.NotReachable;
        var isActive = SaveDataManager.GetBool("bonus_prize_available", false) && adReadyOrOffline;
        m_activeObject.SetActive(isActive);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIEvents.XPRewardClosed -= HandleUnlockedModel;
        AdEvents.RewardAdAvailability -= UpdateButtonState;

        GameEvents.NoAdsBought -= NoAdsBought;
    }

    public void OnActivePressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, SFXMixerType.UI, 1f);
        if (!m_requiresAdView)
        {
            GiveReward();
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            }
            else
            {
                // The reward is granted only when the ad reports Finished; a skipped or failed ad
                // leaves the flag set so the button stays available.
                AdsManager.Instance.ShowUserRequestedAd((result) =>
                {
                    if (result == AdsManager.VideoResult.Finished)
                    {
                        GiveReward();
                    }
                }, category: "reward_bonus_prize");
            }
        }
    }

    private void GiveReward()
    {
        var rewardScreen = ScreenManager.Instance.PushScreen(m_rewardScreen);
        XPRewardScreen xpRewardScreen = rewardScreen.gameObject.GetComponent<XPRewardScreen>();
        xpRewardScreen.SetBoxColour(XPRewardScreen.BoxColours.PINK);
        xpRewardScreen.Config(() =>
        {
            ScreenManager.Instance.PopScreen();
        });

        // Clearing the flag before UpdateButtonState is what hides the button; the timestamp is
        // stored as epoch milliseconds.
        SaveDataManager.SetBool("bonus_prize_available", false);
        SaveDataManager.SetLong("time_since_last_prize", Core.Utils.Date.GetEpochTimeMills());
        UpdateButtonState();
    }
}
