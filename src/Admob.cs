using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class Admob: Ads
{
	static int m_enable = 0;
	static int m_daily_max;
	static int m_cur_day_count;

	private static InterstitialAd interstitial = null;

	void Awake()
	{
#if !UNITY_EDITOR
		Debug.Log("admob init");
		m_enable = PlayerPrefs.GetInt ("ad_enable", 0);
		m_daily_max = PlayerPrefs.GetInt ("ad_daily_max", 0);
		int lastday = PlayerPrefs.GetInt ("ad_cfg_lastday", 0);
		if (DateTime.Now.Day != lastday) {
			m_cur_day_count = 0;
		}
		StartCoroutine (FetchConfig ());
#endif
	}

	IEnumerator FetchConfig()
	{
		string url = GetUrl ();
		//fetch from internet
		Debug.Log ("fetch cfg from server:" + url);
		var www = new WWW (url);
		while (!www.isDone) {
			yield return 1;
		}
		if (www.error != null) {
			Debug.Log (www.error);
			yield break; // Exit if there is an error
		}
		if (www.text.Contains ("err")) {
			Debug.Log (www.text);
			yield break; // Exit if there is an error
		}
		if (www.text.Contains (",")) {
			try {
				m_enable = 1;
				m_daily_max = 999;
				PlayerPrefs.SetInt ("ad_enable", m_enable);
				PlayerPrefs.SetInt ("ad_daily_max", m_daily_max);
				PlayerPrefs.SetInt ("ad_cfg_lastday", DateTime.Now.Day);
				Debug.Log (string.Format ("rsp:e={0},c={1},m={2}", m_enable, m_cur_day_count, m_daily_max));
			} catch (Exception ex) {
				Debug.Log ("err www rsp:" + www.text + ",ex=" + ex.ToString ());
			}
		}
	}

	private AdRequest createAdRequest()
	{
		return new AdRequest.Builder()
			.Build();
	}

	private void RequestInterstitial()
	{
		string adUnitId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
		// Initialize an InterstitialAd.
		interstitial = new InterstitialAd(adUnitId);

		// Register for ad events.
		interstitial.AdLoaded += HandleInterstitialLoaded;
		interstitial.AdFailedToLoad += HandleInterstitialFailedToLoad;
		interstitial.AdClosed += HandleAdClosed;

		Debug.Log ("ad load :" + adUnitId);
		// Load an interstitial ad.
		interstitial.LoadAd(createAdRequest());
	}

	public override bool isEnable()
	{
		return true;
	}

	public override void LoadAd()
	{
#if !UNITY_EDITOR
		RequestInterstitial ();
#endif
	}

	public override void ShowAd()
	{
		if (interstitial != null && interstitial.IsLoaded ()) {
			interstitial.Show ();
		}
	}

	public override bool isShowing()
	{
		return false;
	}

	public override bool isLoading()
	{
		if (interstitial != null && !interstitial.IsLoaded()) {
			return true;
		}
		return false;
	}


	public override bool isReady()
	{
		if (interstitial != null && interstitial.IsLoaded()) {
			return true;
		} 
		return false;
	}


	#region Interstitial callback handlers
	private void HandleInterstitialLoaded(object sender, EventArgs args)
	{
		Debug.Log("ad loaded");
		if (this.OnReady != null) {
			this.OnReady ();
		}
	}

	private void HandleAdClosed(object sender, EventArgs args)
	{
		Debug.Log("ad closed");
		if (interstitial != null) {
			interstitial.Destroy ();
			interstitial = null;
		}
		if (this.OnClose != null) {
			this.OnClose ();
		}
	}

	private void HandleInterstitialFailedToLoad(object sender, EventArgs args)
	{
		Debug.Log("load ad faild");
		if (interstitial != null) {
			interstitial.Destroy ();
			interstitial = null;
		}
	}
	#endregion
}
