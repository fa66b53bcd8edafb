/*
 * A component that other widgets attach beside themselves to run a cross-promotion video spot.
 * Callers call Initialize with a location name and optional visual dependencies, then PlayAd with
 * optional played and error callbacks, and send taps to PressedAd. The location settings, video
 * and audio players, texture and callbacks are fields shared by its private playback steps. Awake
 * and OnDestroy defer to RequestBaseBehaviour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.Collections.Generic;
using Core.Analytics;
using Core.Audio;
using UI;
using Core.Utils;
using Core.Ads;
using UnityEngine.Events;

public class CrossPromotion : RequestBaseBehaviour
{

    /// <summary>
    /// Pairs a GameObject with a show flag; a list of these is the optional second argument to
    /// Initialize.
    /// </summary>
    public struct VisualDependency
    {
        public bool show;
        public GameObject gameObject;

        public VisualDependency(bool show, GameObject gameObject)
        {
            this.show = show;
            this.gameObject = gameObject;
        }
    }

    [SerializeField]
    private RawImage m_image;

    [SerializeField]
    private GameObject m_visualContainer;

    [SerializeField]
    private LoadingSpinnerWidget m_loadingSpinner;

    private const string AUDIO_SFX_CONFIRM = "AUDIO_SFX_CONFIRM";
    private const float FADE_TIME = 0.5f;

    private VideoPlayer m_videoPlayer;
    private VideoSource m_videoSource;
    private int m_currentLoopCounter;
    private AudioSource m_audioSource;
    private Evrario.CrossPromotionLocation m_adLocation;
    private bool m_continuedPlay;
    /// <summary>
    /// Held from PlayAd so later playback steps can report success or error to the caller.
    /// </summary>
    private Action m_videoPlayedCallback;
    private Action m_videoErrorCallback;

    private Texture2D m_texture;
    private bool m_imageLoading;

    private List<VisualDependency> m_visualDependencies;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void Initialize(string location, List<VisualDependency> visualDependencies = null)
    {
    }

    /// <summary>
    /// Dereferences m_adLocation and its current ad, so a location must be set before this runs;
    /// both click handlers call it right after PressedAd.
    /// </summary>
    public string GetCurrentAdAnalyticName()
    {
        return m_adLocation.GetAd().name;
    }

    public bool HasVideosToShow()
    {
        return false;
    }

    /// <summary>
    /// continuedPlay defaults to true; the banner passes false and the ambient widget passes true.
    /// </summary>
    public void PlayAd(Action videoPlayedCallback = null, Action videoErrorCallback = null, bool continuedPlay = true)
    {
    }

    private void HandleAdStartedShow()
    {
    }

    private void HandleAdShown(string location)
    {
    }

    private void Mute(bool mute)
    {
    }

    private void CheckWhatPlayNext()
    {
    }

    private void TryCacheNextVideo()
    {
    }

    private void PlayAdInternal(bool replay = false)
    {
    }

    private void AfterPlayActions()
    {
    }

    private void StartWaitCoroutine()
    {
    }

    public void Fade()
    {
    }

    public void Hide()
    {
    }

    public void Show()
    {
    }

    public void PressedAd()
    {
    }

    protected override void OnDisable()
    {
    }
}
