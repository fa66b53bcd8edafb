// Stand-in for the cross-promotion service (Evrario's campaigns of videos promoting other games).
// No campaign server is reached, so no location has settings and nothing is ever promoted.
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace Evrario
{
    public class CrossPromotionManager : MonoSingleton<CrossPromotionManager>
    {
        // Location name to its settings, filled from the campaigns; there are none.
        private readonly Dictionary<string, CrossPromotionLocation> m_locations = new Dictionary<string, CrossPromotionLocation>();

        protected override void Init()
        {
        }

        public CrossPromotionLocation GetLocationSettings(string location)
        {
            CrossPromotionLocation settings;
            m_locations.TryGetValue(location ?? "", out settings);
            return settings;
        }

        public bool CanShowCrossPromotionAtLocation(string location)
        {
            CrossPromotionLocation settings = GetLocationSettings(location);
            return settings != null && settings.CanShow();
        }
    }

    /// <summary>
    /// One promoted game's video.
    /// </summary>
    public class CrossPromotionAd
    {
        public string name;
    }

    /// <summary>
    /// A location's campaign rules: its ads, how many boots must pass between shows, how long the
    /// session must run first, and how many ad requests must pass between shows.
    /// </summary>
    public class CrossPromotionLocation
    {
        private readonly List<CrossPromotionAd> m_ads;
        private readonly int m_bootsBetween;
        private readonly float m_timeBefore;
        private readonly int m_adsBetween;
        private readonly int m_bootNumber;
        private int m_adsBetweenCounter;

        public CrossPromotionLocation(List<CrossPromotionAd> ads, int bootsBetween, float timeBefore, int adsBetween, int bootNumber)
        {
            m_ads = ads;
            m_bootsBetween = bootsBetween;
            m_timeBefore = timeBefore;
            m_adsBetween = adsBetween;
            m_bootNumber = bootNumber;
        }

        public bool CanShow()
        {
            return GetAd() != null;
        }

        public bool CanShow_BootsBetween()
        {
            return m_bootNumber % (m_bootsBetween + 1) == 0;
        }

        public bool CanShow_TimeBefore()
        {
            return Time.time >= m_timeBefore;
        }

        public bool CanShow_AdsBetween()
        {
            return m_adsBetweenCounter >= m_adsBetween;
        }

        public void IncreaseAdsBetweenCounter()
        {
            m_adsBetweenCounter++;
        }

        public CrossPromotionAd GetAd()
        {
            return m_ads.Count > 0 ? m_ads[0] : null;
        }
    }
}
