/*
 * Drives an interstitial ad through the current Android activity, passing an app id and a position
 * id to its LoadAd method. The callbacks OnLoaded and OnClosed, on the object renamed "bdad", keep
 * the ready and showing flags up to date. Closing an ad starts the next load.
 */
using UnityEngine;
using SimpleJSON;


public class AdBaidu: Ads
{
	const string appid = "YOUR_BAIDU_APP_ID";
	const string posid = "YOUR_BAIDU_POS_ID";
	AndroidJavaClass jc;
	AndroidJavaObject jo;
	bool m_ready;
	bool m_show;

	void Awake()
	{
		Debug.Log ("AdBaidu init");
		gameObject.name = "bdad";
		jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
	}

	public void OnLoaded(string sucess)
	{
		Debug.Log ("unity:onloaded" + sucess);
		if (sucess == "0") {
			m_ready = true;
		} else {
			m_ready = false;
		}
	}

	void Load()
	{
		m_ready = false;
		m_show = false;
		jo.Call ("LoadAd",appid,posid);
	}

	public void OnClosed(string arg)
	{
		Debug.Log ("unity:onclosed");
		m_show = false;
		// Reloads straight away, so isReady becomes true again once the next OnLoaded("0")
		// arrives.
		Load ();
	}


	public override bool isEnable()
	{
		return true;
	}

	public override void LoadAd()
	{
		Load();
	}

	public override void ShowAd()
	{
		m_show = true;
		m_ready = false;
		jo.Call ("ShowAd");
	}


	public override bool isReady()
	{
		return this.m_ready;
	}

	public override bool isShowing()
	{
		return this.m_show;
	}
}
