/*
 * Connects a cross-promotion banner to the ads manager and keeps at most one banner instance.
 * ConfigureCrossPromotionBannerAds stores the banner location in a static field and registers
 * three static methods as the manager's show, can-show and destroy delegates. Showing destroys any
 * previous banner, instantiates the prefab under the screen canvas and keeps it in s_banner. The
 * instance's Start then plays the ad or fails at once, and either outcome runs the caller's
 * callback and destroys the instance.
 */
using Core.Ads;
using Core.Analytics;
using Core.Utils;
using Evrario;
using Evrario.Market;
using System.Collections.Generic;

using UI;
using UnityEngine;
using Application = UnityEngine.Application;

public class CrossPromotionBanner : BaseBehaviour
{

    public static void ConfigureCrossPromotionBannerAds(string bannerLocation)
    {
        // Start and CanShowCrossPromotionBanner both read this static location, so it has to be
        // set before any banner is shown.
        s_bannerLocation = bannerLocation;

        Core.Ads.AdsManager.ShowCrossPromotionBanner showBanner = new Core.Ads.AdsManager.ShowCrossPromotionBanner(ShowCrossPromotionBanner);
        Core.Ads.AdsManager.CanShowCrossPromotionBanner canShowBanner = new Core.Ads.AdsManager.CanShowCrossPromotionBanner(CanShowCrossPromotionBanner);
        Core.Ads.AdsManager.DestroyCrossPromotionBanner destroyBanner = new Core.Ads.AdsManager.DestroyCrossPromotionBanner(BannerDestroy);

        Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.SetCrossPromotionBannerDelegates(showBanner, canShowBanner, destroyBanner);
    }

    public const string PREFAB_NAME = "Prefabs/Widgets/CrossPromotionBanner";

    private CrossPromotion m_crossPromotion;
    private static string s_bannerLocation;
    private System.Action m_playedCallback;
    private System.Action m_failCallback;

    private static GameObject s_banner;

    protected override void Awake()
    {
        base.Awake();
        // Removed again in OnDestroy, so a destroyed banner gets no further availability events.
        Core.Events.AdEvents.AdsAvailability += HandleAdsAvailability;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Core.Events.AdEvents.AdsAvailability -= HandleAdsAvailability;
    }

    /// <summary>
    /// ShowCrossPromotionBanner calls this right after Instantiate, which runs Awake but not Start,
    /// so both callbacks are set before Start can use them.
    /// </summary>
    public void Init(System.Action callback, System.Action failCallback)
    {
        m_playedCallback = callback;
        m_failCallback = failCallback;
    }

    protected override void Start()
    {
        base.Start();
        // Check to see if we can show the promotion
        if (MonoSingleton<CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(s_bannerLocation))
        {
            m_crossPromotion = GetComponent<CrossPromotion>();
            m_crossPromotion.Initialize(s_bannerLocation);
            m_crossPromotion.PlayAd(PlayedCallback, FailCallback, false);
        }
        else
        {
            // FailCallback invokes the caller's fail action and then destroys this banner.
            FailCallback();
        }
    }

    private void HandleAdsAvailability(bool available)
    {
        if (!available)
        {
            // Destroys the static banner without calling either callback.
            BannerDestroy();
        }
    }

    private void PlayedCallback()
    {
        m_playedCallback();
        Destroy(gameObject);
    }

    private void FailCallback()
    {
        m_failCallback();
        Destroy(gameObject);
    }

    public void PressedButton()
    {
        m_crossPromotion.PressedAd();
        string name = m_crossPromotion.GetCurrentAdAnalyticName();
        var analyticsParams = new List<Dispatcher.Param>();
        analyticsParams.Add(new Dispatcher.Param("name", name));
        Dispatcher.SendEvent("ellavio_banner_clicked", analyticsParams.ToArray());
    }

    public static void BannerDestroy()
    {
        if (s_banner != null)
        {
            Object.Destroy(s_banner);
            s_banner = null;
        }
    }

    public static bool CanShowCrossPromotionBanner()
    {
        bool connectedToInternet = Application.internetReachability != NetworkReachability.NotReachable;

        // Buying no-ads or having free ad time blocks the banner the same way as being offline.
        bool locked = Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() || Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.DoesUserHaveFreeAdTime();
        if (!connectedToInternet || locked)
        {
            return false;
        }

        CrossPromotionLocation location = Core.Utils.MonoSingleton<Evrario.CrossPromotionManager>.Instance.GetLocationSettings(s_bannerLocation);
        bool canShow = location != null && location.CanShow() && location.CanShow_AdsBetween();
        // Only a refusal from an existing location advances its ads-between counter; an offline or
        // blocked user, or a missing location, returns false without touching it.
        if (!canShow && location != null)
        {
            location.IncreaseAdsBetweenCounter();
        }

        return canShow;
    }

    public static void ShowCrossPromotionBanner(System.Action callback, System.Action failCallback)
    {
        // Clears any earlier banner first, so at most one stays referenced in s_banner.
        BannerDestroy();
        var prefab = Resources.Load(PREFAB_NAME) as GameObject;
        s_banner = Object.Instantiate<GameObject>(prefab, Core.Utils.MonoSingleton<ScreenManager>.Instance.GetCanvas().transform);
        s_banner.GetComponent<CrossPromotionBanner>().Init(callback, failCallback);
    }

}
