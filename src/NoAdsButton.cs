/*
 * Offers the no-ads purchase. The button hides itself once no-ads is owned, and checks again
 * whenever store products are fetched. A press plays a sound and shows a no-connection popup when
 * offline. Otherwise it sends analytics and starts the purchase, and a successful result informs
 * the ads manager, hides the button and raises a game event.
 */
using UnityEngine;
using Application = UnityEngine.Application;
using Core.Utils;
using Evrario.Market;
using Core.Ads;
using Core.Events;

public class NoAdsButton : BaseBehaviour
{
    protected override void Awake()
    {
        gameObject.SetActive(!MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds());
        MarketEvents.ProductsFetched += HandleProductsFetched;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MarketEvents.ProductsFetched -= HandleProductsFetched;
    }

    public void OnNoAdsPressed()
    {
        MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioChannels.CHANNEL_SFX, 1f);

        bool internetConnected = Application.internetReachability != NetworkReachability.NotReachable;

        if (internetConnected == false)
        {
            Core.Utils.PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", null);
            return;
        }

        Core.Analytics.Dispatcher.SendEvent("no_ads_pressed", "location", "home");
        MonoSingleton<ProductManager>.Instance.BuyNoAds(NoAdsFinished);
    }

    private void NoAdsFinished(LanneVik.Product product, ProductManager.PurchaseResult result)
    {
        // Any result other than SUCCESS is ignored, which leaves the button visible for another
        // try.
        if (result == ProductManager.PurchaseResult.SUCCESS)
        {
            MonoSingleton<AdsManager>.Instance.OnPurchasedNoAds();
            gameObject.SetActive(false);
            GameEvents.SendNoAdsBoughtEvent();
        }
    }

    private void HandleProductsFetched()
    {
        gameObject.SetActive(!MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds());
    }
}
