// Stand-in for the store (in-app purchases). The game is unpaid: no store is reached, the product
// list is reported fetched at start, and a purchase never succeeds. Only a test may mark no-ads
// owned, through SetNoAdsOwnedForTest.
using System;
using Core.Events;
using Core.Utils;
using UnityEngine;

namespace Evrario.Market
{
    public class ProductManager : MonoSingleton<ProductManager>
    {
        public enum PurchaseResult
        {
            SUCCESS,
            FAILED,
            CANCELLED,
        }

        private bool m_noAdsOwned;
        private LanneVik.Product m_noAdsProduct;
        // The store answers a purchase later: on the next frame, with a failure.
        private Action<LanneVik.Product, PurchaseResult> m_pendingPurchase;

        protected override void Init()
        {
            m_noAdsProduct = new LanneVik.Product();
        }

        protected override void Start()
        {
            base.Start();
            MarketEvents.SendProductsFetched();
        }

        protected override void Update()
        {
            base.Update();
            if (m_pendingPurchase != null)
            {
                Debug.Log("[store] purchase failed: no store");
                AnswerPurchase(PurchaseResult.FAILED);
            }
        }

        public bool HasPurchasedNoAds()
        {
            return m_noAdsOwned;
        }

        public void BuyNoAds(Action<LanneVik.Product, PurchaseResult> callback)
        {
            Debug.Log("[store] buy no_ads");
            m_pendingPurchase = callback;
        }

        /// <summary>
        /// Only tests call this: marks no-ads owned and answers a pending purchase with SUCCESS.
        /// </summary>
        public void SetNoAdsOwnedForTest()
        {
            m_noAdsOwned = true;
            if (m_pendingPurchase != null)
            {
                AnswerPurchase(PurchaseResult.SUCCESS);
            }
        }

        private void AnswerPurchase(PurchaseResult result)
        {
            var callback = m_pendingPurchase;
            m_pendingPurchase = null;
            callback(m_noAdsProduct, result);
        }
    }
}
