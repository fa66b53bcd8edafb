using System;

namespace Core.Events
{
    public class AdEvents
    {
        /// <summary>
        /// Raised with whether a rewarded video can be shown.
        /// </summary>
        public static event Action<bool> RewardAdAvailability;
        public static void SendRewardAdAvailability(bool available)
        {
            if (RewardAdAvailability != null)
            {
                RewardAdAvailability(available);
            }
        }

        /// <summary>
        /// Raised with whether ads are on (off once no-ads is owned).
        /// </summary>
        public static event Action<bool> AdsAvailability;
        public static void SendAdsAvailability(bool available)
        {
            if (AdsAvailability != null)
            {
                AdsAvailability(available);
            }
        }
    }
}
