/*
 * Runs Unity Ads and reads an on/off switch and a daily cap from a remote text config. Awake
 * enables ads and starts FetchConfig. A reply of the form "enable,max" overwrites the static
 * settings and saves them in PlayerPrefs. LoadAd initializes the SDK for the current platform, and
 * ShowAd plays an ad only once the SDK reports it is supported, initialized and ready.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

using UnityEngine.Advertisements;

public class UnityAds: Ads
{
	static int m_enable = 0;
	static int m_daily_max;
	static int m_cur_day_count;

	/// <summary>
	/// Enabled on every start; FetchConfig, started here, can override the flag.
	/// </summary>
	void Awake()
	{
		m_enable = 1;
		StartCoroutine (FetchConfig ());
	}

	void HandleShowResult(ShowResult result) {
		switch (result) {
		case ShowResult.Finished:
			Debug.Log ("Video completed. ");
			break;
		case ShowResult.Skipped:
			Debug.LogWarning ("Video was skipped.");
			break;
		case ShowResult.Failed:
			Debug.LogError ("Video failed to show.");
			break;
		}
	}

	IEnumerator FetchConfig()
	{
		string url = GetUrl ();
		//fetch from internet
		Debug.Log ("fetch cfg from server");
		var www = new WWW (url);
		while (!www.isDone) {
			yield return 1;
		}
		if (www.error != null) {
			Debug.Log (www.error);
			yield break; // Exit if there is an error
		}
		// Any reply containing "err" anywhere is rejected before parsing.
		if (www.text.Contains ("err")) {
			Debug.Log (www.text);
			yield break; // Exit if there is an error
		}
		if (www.text.Contains (",")) {
			// Example: the reply "1,5" sets m_enable to 1 and m_daily_max to 5. Fields after the
			// second are ignored.
			string[] ss = www.text.Split (new char[]{ ',' });
			try {
				// If the second field fails to parse, m_enable already holds the new value, but
				// nothing is saved to PlayerPrefs.
				m_enable = Convert.ToInt32 (ss[0]);
				m_daily_max = Convert.ToInt32 (ss[1]);
				PlayerPrefs.SetInt ("ad_enable", m_enable);
				PlayerPrefs.SetInt ("ad_daily_max", m_daily_max);
				PlayerPrefs.SetInt ("ad_cfg_lastday", DateTime.Now.Day);
				Debug.Log (string.Format ("rsp:e={0},c={1},m={2}", m_enable, m_cur_day_count, m_daily_max));
			} catch (Exception ex) {
				Debug.Log ("err www rsp:" + www.text + ",ex=" + ex.ToString ());
			}
		}
	}

	public override bool isEnable()
	{
		// Only exactly 1 enables ads. The value 0, or any other number from the server, disables
		// them.
		return m_enable == 1;
	}

	public override void LoadAd()
	{
		// On any other platform no initialization happens, so ShowAd later returns without showing
		// anything.
		if (Application.platform == RuntimePlatform.Android) {
			Advertisement.Initialize ("UNITY_ADS_ANDROID_GAME_ID");
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			Advertisement.Initialize ("UNITY_ADS_IOS_GAME_ID");
		} else if (Application.platform == RuntimePlatform.OSXEditor) {
			Advertisement.Initialize ("UNITY_ADS_IOS_GAME_ID");
		}
	}

	public override void ShowAd()
	{
		Debug.Log (string.Format ("e={0},c={1},m={2}", m_enable, m_cur_day_count, m_daily_max));
		if (!Advertisement.isSupported) {
			return;
		}

		if (!Advertisement.isInitialized) {
			return;
		}

		// If no ad is ready the call returns quietly. Callers learn nothing unless they check
		// isReady first.
		if (Advertisement.IsReady ()) {
			Advertisement.Show ();
		}
	}

	public override bool isShowing()
	{
		return Advertisement.isShowing;
	}

	public override bool isReady()
	{
		return Advertisement.IsReady ();
	}

	public override bool isLoading()
	{
		// Always returns true, whatever state the SDK is in.
		return true;
	}
}
