/*
 * Wraps the Chartboost interstitial at the default location. Awake loads a prefab and subscribes
 * to SDK events: initialization triggers the first cache, and finishing a cache or closing an ad
 * fires OnReady or OnClose. Readiness is read from the SDK each time it is asked, while isShowing
 * and isLoading always report false.
 */
using UnityEngine;
using SimpleJSON;
using ChartboostSDK;

public class AdChartboost: Ads
{
	
    void Awake()
    {
		PerfabManager.Load ("perfabs/tmp/Chartboost");
		// With auto caching off, a new interstitial is cached only when LoadAd is called.
		Chartboost.setAutoCacheAds (false);
		Chartboost.didInitialize += (param) => {
			Debug.Log("chartboost inited");
			LoadAd();
		};
		Chartboost.didFailToLoadInterstitial += (arg1, arg2) => {
			Debug.Log("chartboost load faild");
		};
		Chartboost.didDismissInterstitial +=  (obj) =>
		{
		};
		Chartboost.didCloseInterstitial += (obj) =>
		{
			if (this.OnClose != null) {
				this.OnClose();
			}
			//已经关闭
		};
		Chartboost.didClickInterstitial += (obj) =>
		{
		};

		Chartboost.didCacheInterstitial += (CBLocation obj) => {
			if (this.OnReady != null) {
				this.OnReady();
			}
		};
    }

    public override bool isEnable()
	{
        return true;
    }

    public override void LoadAd()
	{
		// Calls made before the SDK has initialized do nothing. The didInitialize handler calls
		// LoadAd again later.
		if (Chartboost.isInitialized ()) {
			Chartboost.cacheInterstitial (CBLocation.Default);

		}
    }

    public override void ShowAd()
	{
		if (Chartboost.isInitialized ()) {
			Chartboost.showInterstitial (CBLocation.Default);
		}
    }

    public override bool isShowing()
	{
        return false;
    }

    public override bool isLoading()
	{
       return false;
    }

    public override bool isReady()
	{
		return Chartboost.hasInterstitial(CBLocation.Default);
    }
}
