/*
 * Shows an interstitial ad through the Android activity over the Java bridge. Awake looks up the
 * current activity, Load and ShowAd call its LoadAd and ShowAd methods, and the string callbacks
 * OnLoaded and OnClosed update the ready and showing flags that isReady and isShowing return.
 */
using UnityEngine;
using SimpleJSON;


public class Ad360: Ads
{
	const string adid = "YOUR_360_AD_ID";
	AndroidJavaClass jc;
	AndroidJavaObject jo;
	bool m_ready;
	bool m_show;

    void Awake()
    {
		Debug.Log ("qihoo ad init");
		// Gives the object a fixed name so that callbacks sent by name can find OnLoaded and
		// OnClosed.
		gameObject.name = "qihoo";
		jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
    }

    public void OnLoaded(string sucess)
    {
		Debug.Log ("unity:onloaded" + sucess);
		// Only the exact string "0" counts as success. Any other value, including null, leaves the
		// ad not ready.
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
		jo.Call ("LoadAd",adid);
	}

    public void OnClosed(string arg)
    {
		Debug.Log ("unity:onclosed");
		m_show = false;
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
