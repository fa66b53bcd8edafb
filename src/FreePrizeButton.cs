/*
 * Drives a timed free-prize button. A countdown persists in save data as a start timestamp and a
 * length, both in milliseconds. Init reloads that state on Start, on settings updates, when an XP
 * reward closes and when the app resumes. Update ticks the countdown down until FinishCountdown
 * marks the prize active. A press, routed through the XP bar if one is set, may require a finished
 * rewarded ad. It then opens the reward screen, and closing that screen restarts the countdown via
 * RewardScreenCallback.
 */
using Core.Ads;
using Core.Audio;
using Core.Localisation;
using Core.Utils;
using Core.XP;
using System;
using UI;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.UI;
using Core.Events;
using Evrario.Utils;
using Evrario.Market;
using PlankServerObjects;

public class FreePrizeButton : BaseBehaviour
{
    private const string ANIM_FREEPRIZEINACTIVE = "FreePrizeInactive";
    private const string ANIM_FREEPRIZEACTIVE = "FreePrizeActive";
    private const string ANIM_EMPTY = "Empty";

    [SerializeField]
    private UIAnimator m_anim;

    [SerializeField]
    private string m_category;

    [SerializeField]
    private Text m_timerText;

    [SerializeField]
    private Text m_timerTextPrehistoric;

    [SerializeField]
    private XPBar m_xpBar;

    [SerializeField]
    private GameObject m_videoIcon;

    [SerializeField]
    private bool m_shortenTimerText = false;

    /// <summary>
    /// The start timestamp is in epoch milliseconds; remaining time is the countdown length minus
    /// the elapsed time, and it is clamped to 0 once the prize is active.
    /// </summary>
    private long m_startedTimeStamp = 0;
    private long m_remainingTime = 0;
    private long m_timerLength = 0;
    /// <summary>
    /// While this is false, Update keeps counting down and presses are ignored; once it is true,
    /// the countdown stops.
    /// </summary>
    private bool m_isActive;
    private bool m_requiresAdView;

    protected override void Start()
    {
        base.Start();

        Init();
    }

    protected override void Awake()
    {
        base.Awake();

        UIEvents.XPRewardClosed += Init;

        EvrarioEvents.GameSettingsUpdated += Init;

        AdEvents.RewardAdAvailability += HandleAdAvailability;

        GameEvents.NoAdsBought += NoAdsBought;

        GameEvents.SwappedWorlds += SetCorrectTextColour;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIEvents.XPRewardClosed -= Init;

        EvrarioEvents.GameSettingsUpdated -= Init;

        AdEvents.RewardAdAvailability -= HandleAdAvailability;

        GameEvents.NoAdsBought -= NoAdsBought;

        GameEvents.SwappedWorlds -= SetCorrectTextColour;
    }

    /// <summary>
    /// Only the ready state changes look with ad availability, and only while the prize needs an ad;
    /// an inactive button keeps its countdown animation.
    /// </summary>
    private void HandleAdAvailability(bool available = true)
    {
        if (m_isActive)
        {
            var canShow = !m_requiresAdView || (available && AdsManager.Instance.CanShowUserRequestedAd("reward_free_prize"));
            m_anim.PlayAnimation(!canShow ? ANIM_EMPTY : ANIM_FREEPRIZEACTIVE);
        }
    }

    protected override void Update()
    {
        base.Update();

        // The text is refreshed before the remaining time is recalculated, so it shows last
        // frame's value.
        SetTimerText();

        if (!m_isActive)
        {
            // For example, a length of 3,600,000 and 1,000,000 elapsed leaves 2,600,000 ms, or 43
            // min 20 s. At zero or below, FinishCountdown clamps the time and activates the prize.
            m_remainingTime = m_timerLength - (Date.GetEpochTimeMills() - m_startedTimeStamp);
            if (m_remainingTime <= 0)
            {
                FinishCountdown();
            }
        }
    }

    private void SetCorrectTextColour()
    {
        // Without a prehistoric label, the normal one is always visible; otherwise exactly one
        // label shows, the prehistoric one only in the Jurassic world.
        if (m_timerTextPrehistoric == null)
        {
            m_timerText.gameObject.SetActive(true);
        }
        else
        {
            var isJurassic = WorldManager.Instance.GetWorldType() == WorldManager.World.JURASSIC;
            m_timerText.gameObject.SetActive(!isJurassic);
            m_timerTextPrehistoric.gameObject.SetActive(isJurassic);
        }
    }

    private void SetTimerText()
    {
        TimeSpan timeInms = TimeSpan.FromMilliseconds(m_remainingTime);

        var hrs = TextManager.Get("Time.H");
        var min = TextManager.Get("Time.M");
        var sec = TextManager.Get("Time.S");

        // The short form drops the largest unit that is zero or the smallest one that is not
        // needed. For example, 2,600,000 ms shows minutes and seconds (43, 20); 5,400,000 ms shows
        // hours and minutes (01, 30); 45,000 ms shows only seconds (45).
        if (m_shortenTimerText)
        {
            if (timeInms.TotalHours < 1)
            {
                if (timeInms.TotalMinutes < 1)
                {
                    m_timerText.text = string.Format("{0:D2}<size=40>{1}</size>", timeInms.Seconds, sec);
                }
                else
                {
                    m_timerText.text = string.Format("{0:D2}<size=40>{1}</size> {2:D2}<size=40>{3}</size>", timeInms.Minutes, min, timeInms.Seconds, sec);
                }
            }
            else
            {
                m_timerText.text = string.Format("{0:D2}<size=40>{1}</size> {2:D2}<size=40>{3}</size>", timeInms.Hours, hrs, timeInms.Minutes, min);
            }
        }
        else
        {
            // The long form always shows hours, minutes and seconds, each zero-padded to two
            // digits, with the localised unit in smaller rich-text size.
            m_timerText.text = string.Format("{0:D2}<size=40>{1}</size>:{2:D2}<size=40>{3}</size>:{4:D2}<size=40>{5}</size>", timeInms.Hours, hrs, timeInms.Minutes, min, timeInms.Seconds, sec);
        }

        if (m_timerTextPrehistoric != null)
        {
            // The prehistoric label always mirrors the normal label's text; only their visibility
            // differs.
            m_timerTextPrehistoric.text = m_timerText.text;
        }
    }

    private void Init()
    {
        var gs = PlankGameSettingsManager.Instance.GetGameSettings();

        // Unity's Destroy takes effect at the end of the frame, so the rest of Init still runs on
        // this object.
        if (XPManager.Instance.HasUnlockedAllItems())
            Destroy(gameObject);

        gameObject.SetActive(gs.gameplaySettings.showFreePrizeButton);

        SetupAdViewRequirement();

        // A zero timestamp means no countdown has started yet, so one starts now and is saved;
        // after that, the saved value carries over restarts.
        m_startedTimeStamp = SaveDataManager.GetLong("countdown_started_timestamp", 0);
        if (m_startedTimeStamp == 0)
        {
            m_startedTimeStamp = Date.GetEpochTimeMills();
            SaveDataManager.SetLong("countdown_started_timestamp", m_startedTimeStamp);
        }

        // A saved length takes precedence over the settings value, so a settings change only takes
        // effect when RewardScreenCallback stores a fresh length.
        m_timerLength = SaveDataManager.GetLong("countdown_current_timer", 0);
        if (m_timerLength == 0)
        {
            m_timerLength = gs.gameplaySettings.freePrizeTimer;
            SaveDataManager.SetLong("countdown_current_timer", m_timerLength);
        }

        CalculateRemainingTimeMills();

        // The clamp keeps negative time out of the timer text after a long absence.
        if (m_remainingTime <= 0)
            m_remainingTime = 0;

        m_isActive = m_remainingTime <= 0;

        if (m_anim != null)
        {
            m_anim.PlayAnimation(!m_isActive ? ANIM_FREEPRIZEINACTIVE : ANIM_FREEPRIZEACTIVE);
            // After the base animation is chosen, the ad check may switch an active button to the
            // empty state when an ad is needed but not ready.
            HandleAdAvailability(true);
        }

        SetCorrectTextColour();
    }

    private void NoAdsBought()
    {
        SetupAdViewRequirement();
    }

    private void SetupAdViewRequirement()
    {
        var gs = PlankGameSettingsManager.Instance.GetGameSettings();

        m_requiresAdView = !(ProductManager.Instance.HasPurchasedNoAds() && gs.noAdsSettings.openTimedPrize);
        m_videoIcon.SetActive(m_requiresAdView);
    }

    private void CalculateRemainingTimeMills()
    {
        long timePassed = Date.GetEpochTimeMills() - m_startedTimeStamp;
        m_remainingTime = m_timerLength - timePassed;
    }

    /// <summary>
    /// On resume, Init reloads the saved timestamps and recomputes the remaining time against the
    /// current clock.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (!paused)
            Init();
    }

    private void FinishCountdown()
    {
        m_isActive = true;
        m_remainingTime = 0;

        if (m_anim != null)
        {
            // m_isActive was just set to true, so this always plays the active animation.
            m_anim.PlayAnimation(!m_isActive ? ANIM_FREEPRIZEINACTIVE : ANIM_FREEPRIZEACTIVE);
            HandleAdAvailability(true);
        }
    }

    public void Configure(XPBar bar)
    {
        m_xpBar = bar;
    }

    public void OnActivePressed()
    {
        if (m_xpBar == null)
        {
            ActivePressed();
        }
        else
        {
            // With an XP bar present, ActivePressed is passed to the bar's InterruptBar instead of
            // being called directly.
            m_xpBar.InterruptBar(ActivePressed, draggable: true);
        }
    }

    public void ActivePressed()
    {
        // Presses during the countdown do nothing; offline presses that need an ad show the
        // no-connection popup, and an unfinished ad grants nothing.
        if (m_isActive)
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
                    AdsManager.Instance.ShowUserRequestedAd((result) => 
                    {
                        if(result == AdsManager.VideoResult.Finished)
                        {
                            GiveReward();
                        }
                    }, category: "reward_free_prize");
                }
            }
        }
    }

    /// <summary>
    /// The countdown is not reset here; that happens in RewardScreenCallback when the reward screen
    /// closes.
    /// </summary>
    private void GiveReward()
    {
        var rewardScreen = PlankScreenManager.PushScreen(ScreenID.XP_REWARD_SCREEN);
        XPRewardScreen xpRewardScreen = rewardScreen.gameObject.GetComponent<XPRewardScreen>();
        xpRewardScreen.SetBoxColour(XPRewardScreen.BoxColours.YELLOW);
        xpRewardScreen.Config(RewardScreenCallback);

    }

    /// <summary>
    /// Closing the reward screen restarts the countdown from now with the current settings length.
    /// Both values are saved, and Init then computes a full remaining time, which makes the button
    /// inactive.
    /// </summary>
    private void RewardScreenCallback()
    {
        ScreenManager.Instance.PopScreen();

        m_startedTimeStamp = Date.GetEpochTimeMills();
        SaveDataManager.SetLong("countdown_started_timestamp", m_startedTimeStamp);

        var gs = PlankGameSettingsManager.Instance.GetGameSettings();
        m_timerLength = gs.gameplaySettings.freePrizeTimer;
        SaveDataManager.SetLong("countdown_current_timer", m_timerLength);

        Init();
    }
}
