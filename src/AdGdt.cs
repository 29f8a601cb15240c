/*
 * Runs interstitial ads through the current Android activity, using app and position ids. Load
 * clears both flags and asks the native side to load. OnLoaded("0") marks the ad as ready, ShowAd
 * clears that ready flag, and OnClosed ends the showing state and reloads at once. Together these
 * calls form a repeating load, show and close cycle.
 */
using UnityEngine;
using SimpleJSON;

public class AdGdt: Ads
{
	const string appid = "YOUR_GDT_APP_ID";
	const string posid = "YOUR_GDT_POS_ID";

	AndroidJavaClass jc;
	AndroidJavaObject jo;
	bool m_ready;
	bool m_show;

	void Awake()
	{
		Debug.Log ("gdt ad init");
		gameObject.name = "gdt";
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
		Debug.Log ("unity:load ad");
		m_ready = false;
		m_show = false;
		jo.Call ("LoadAd",appid,posid);
	}

	public void OnClosed(string arg)
	{
		Debug.Log ("unity:onclosed");
		m_show = false;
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
		Debug.Log ("unity:show ad");
		m_show = true;
		// Ready is cleared before the native call, so isReady stays false until OnClosed triggers
		// a reload and a successful OnLoaded.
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
