// Stand-in for the ad network (rewarded videos, interstitials, banners) and its cross-promotion
// banner hook, which the game configures at its start. No ads are fetched: a rewarded video is
// always ready and reports Finished when shown; interstitials and banners only print.
using System;
using Core.Events;
using Core.Utils;
using UnityEngine;

namespace Core.Ads
{
    public class AdsManager : MonoSingleton<AdsManager>
    {
        public enum VideoResult
        {
            Finished,
            Skipped,
            Failed,
        }

        public delegate void ShowCrossPromotionBanner(Action callback, Action failCallback);
        public delegate bool CanShowCrossPromotionBanner();
        public delegate void DestroyCrossPromotionBanner();

        // Ads are on until no-ads is bought; that switches off interstitials and banners only, so
        // rewarded videos stay available (the no-ads settings decide whether a prize still needs one).
        private bool m_adsOn = true;
        private bool m_bannerAdsEnabled = true;

        private ShowCrossPromotionBanner m_showCrossPromotionBanner;
        private CanShowCrossPromotionBanner m_canShowCrossPromotionBanner;
        private DestroyCrossPromotionBanner m_destroyCrossPromotionBanner;

        protected override void Init()
        {
        }

        protected override void Start()
        {
            base.Start();
            AdEvents.SendRewardAdAvailability(true);
            AdEvents.SendAdsAvailability(m_adsOn);
            if (m_adsOn && m_bannerAdsEnabled)
            {
                ShowBanner();
            }
        }

        public bool CanShowUserRequestedAd(string category)
        {
            return true;
        }

        public void ShowUserRequestedAd(Action<VideoResult> callback, string category = "default")
        {
            Debug.Log("[ads] rewarded video shown category=" + category + " result=" + VideoResult.Finished);
            callback(VideoResult.Finished);
        }

        public void TryToShowInterstitial(string placement, Action callback = null)
        {
            if (m_adsOn)
            {
                Debug.Log("[ads] interstitial shown placement=" + placement);
            }
            if (callback != null)
            {
                callback();
            }
        }

        public void EnableBannerAds(bool enable)
        {
            m_bannerAdsEnabled = enable;
            if (!m_adsOn)
            {
                return;
            }
            if (enable)
            {
                ShowBanner();
            }
            else
            {
                HideBanner();
            }
        }

        public bool AreBannerAdsEnabled()
        {
            return m_bannerAdsEnabled;
        }

        public bool DoesUserHaveFreeAdTime()
        {
            return false;
        }

        public void OnPurchasedNoAds()
        {
            Debug.Log("[ads] no-ads purchased: interstitials and banners off");
            if (m_bannerAdsEnabled)
            {
                HideBanner();
            }
            m_adsOn = false;
            AdEvents.SendAdsAvailability(false);
        }

        public void SetCrossPromotionBannerDelegates(ShowCrossPromotionBanner show, CanShowCrossPromotionBanner canShow, DestroyCrossPromotionBanner destroy)
        {
            m_showCrossPromotionBanner = show;
            m_canShowCrossPromotionBanner = canShow;
            m_destroyCrossPromotionBanner = destroy;
        }

        /// <summary>
        /// The cross-promotion banner takes the slot when it can show; otherwise the network's own
        /// banner does.
        /// </summary>
        private void ShowBanner()
        {
            if (m_canShowCrossPromotionBanner != null && m_canShowCrossPromotionBanner())
            {
                m_showCrossPromotionBanner(HandleCrossPromotionBannerPlayed, ShowNetworkBanner);
            }
            else
            {
                ShowNetworkBanner();
            }
        }

        private void ShowNetworkBanner()
        {
            Debug.Log("[ads] banner shown");
        }

        private void HandleCrossPromotionBannerPlayed()
        {
            if (m_adsOn && m_bannerAdsEnabled)
            {
                ShowNetworkBanner();
            }
        }

        private void HideBanner()
        {
            if (m_destroyCrossPromotionBanner != null)
            {
                m_destroyCrossPromotionBanner();
            }
            Debug.Log("[ads] banner hidden");
        }
    }
}
