/*
 * Boot screen. On wake it spawns the push-notification prefab for the current platform. Start then
 * shows the version, prepares the game database, initializes the data center, loads global data
 * and preferences, makes sure an ads manager exists and finally blinks a touch-to-start prompt.
 * The start button stays non-interactable until that sequence reaches the prompt, and touching
 * loads the start scene. A separate coroutine can ask a server for the newest version and prompt
 * the player to update or quit.
 */
using UnityEngine;

using System.Collections;
using System;
using UnityEngine.UI;

using System.Collections.Generic;
using System.IO;

public class PreStart : MonoBehaviour
{
	private void Awake()
	{
        Application.targetFrameRate = 30;
        m_touch2start.interactable = false;
        m_uiconfirm.Close();

		if(Application.platform == RuntimePlatform.Android)
		{
			GameObject pushnotifier_android = PerfabManager.Load("perfabs/multi/AndroidPushNotification");
			pushnotifier_android.name = "AndroidPushNotification";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			GameObject pushnotifier_ios = PerfabManager.Load("perfabs/multi/IOSPushNotification");
			pushnotifier_ios.name = "IOSPushNotification";
		}
		else{
			
		}

    }

    public bool ForceInitDb = false ;
    public Text m_text_touchtostart, m_text_version;
	
    public ui_confirm m_uiconfirm;

    public Button m_touch2start;

    IEnumerator Start()
    {
        m_text_version.text = ReleaseVersion.GetFullVersion();

        // On Android an empty persistent path is treated as missing file access: the dialog waits
        // for either button, then the app quits.
        if (Application.platform == RuntimePlatform.Android && string.IsNullOrEmpty(GameDB.GetPersistenPath()))
        {
            m_uiconfirm.Show("获取文件读写权限失败.请给予本游戏文件读取权限.");
            while (!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
            {
                yield return 1;
            }

            Application.Quit();
        }

        // ForceInitDb is passed straight through. The database is prepared before the data center
        // is initialized and reads global data.
        GameDB.PrepareForFirstRunning(ForceInitDb);

        Datacenter.Initialize();
        
        // A missing global data file is only logged, so startup goes on.
        try
        {
            Datacenter.Instance.RetrieveGlobal();
        }
        catch (FileNotFoundException e)
        {
            Debug.Log("catch file not found exception:" + e.StackTrace);
        }

        Preference.Retrieve();

        LoadAdsManager();

        // TouchToStart never finishes, so Start never completes; leaving the scene happens through
        // OnTouchScreen.
        yield return StartCoroutine(TouchToStart());
    }

    IEnumerator CheckVersion()
    {
        string url = "http://appswitch.example/version.php?appname=sanlite&store=googleplay";
        Debug.Log("fetching version from server");
        m_text_touchtostart.text = "正在驗證版本...";
        WWW www = new WWW(url);
        while (!www.isDone)
        {
            yield return 1;
        }

        if (www.error != null)
        {
            Debug.Log(www.error);
            yield break;
        }

        if (www.text.Contains("err"))
        {
            Debug.Log(www.text);
            yield break;
        }

        // The reply must be exactly three dot-separated integers, e.g. "1.4.2" becomes Version(1,
        // 4, 2). Any other shape ends the check without a prompt, and Convert.ToInt32 throws on a
        // non-numeric part.
        if (www.text.Contains("."))
        {
            //split
            string[] ss = www.text.Split('.');
            if (ss.Length == 3)
            {
                int v = Convert.ToInt32(ss[0]);
                int r = Convert.ToInt32(ss[1]);
                int c = Convert.ToInt32(ss[2]);
                Version cur_ver = new Version(v, r, c);
                // Only a server version higher than the app's own triggers the prompt: yes opens
                // the store page and no quits.
                if (cur_ver.isHigherThen(ReleaseVersion.Instance.m_appverson))
                {
                    string need_update = String.Format("請更新至最新版本{0}", cur_ver.ToStringShort());
                    m_uiconfirm.Show(need_update);
                    while(!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
                    {
                        yield return 1;
                    }
                    if(m_uiconfirm.YesClicked)
                    {
                        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.sanlite");
                        
                    }

                    if(m_uiconfirm.NoClicked)
                    {
                        Application.Quit();
                    }
                }
            }
        }
    }

    IEnumerator TouchToStart()
    {
        m_touch2start.interactable = true;
        m_text_touchtostart.text = "點擊屏幕繼續";
        while (true)
        {
            // Flips the prompt's visibility once a second, which makes it blink.
            yield return new WaitForSeconds(1.0f);
            m_text_touchtostart.gameObject.SetActive(!m_text_touchtostart.gameObject.activeSelf);
        }
    }
    void OnTouchScreen()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0);
        Misc.LoadScene("startscene", SceneTransStyle.FADE);
    }

    void LoadAdsManager()
    {
        // The ads manager prefab is loaded only when none is already in the scene, so this method
        // never adds a second one.
        AdsManager am = GameObject.FindObjectOfType<AdsManager>();
        if (am == null)
        {
            PerfabManager.Load("perfabs/common/adsmanager");
        }
    }

}
