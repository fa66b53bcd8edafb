/*
 * An AdPlacement ties a placement name to a reward name and amount. The fields are set only by the
 * constructor and are read through getters.
 */
namespace Core.Ads {
    public class AdPlacement {
        private string rewardName;
        private int rewardAmount;
        private string placementName;

        /// <summary>
        /// The arguments come in the order placement, reward name, amount, and ToString keeps that
        /// order.
        /// </summary>
        public AdPlacement (string placementName, string rewardName, int rewardAmount) {
            this.placementName = placementName;
            this.rewardName = rewardName;
            this.rewardAmount = rewardAmount;
        }

        public string getRewardName()
        {
            return rewardName;
        }

        public int getRewardAmount()
        {
            return rewardAmount;
        }

        public string getPlacementName()
        {
            return placementName;
        }

        /// <summary>
        /// For example, placement "p", reward "coin" and amount 5 give "p : coin : 5".
        /// </summary>
        override public string ToString()
        {
            return placementName + " : " + rewardName + " : " + rewardAmount;
        }
    }

}
