/*
 * Singleton that survives scene loads and holds the app version, the store channel and a remote
 * feature switch. Awake sets the instance, sets up the crash reporter with Channel and the dotted
 * version, and turns off multi-touch. On iOS the switch starts from the cached value while the
 * remote one is fetched, and on other platforms it is on. Static helpers turn Application.version
 * into display, dotted and integer forms.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ReleaseVersion : MonoBehaviour
{
    static ReleaseVersion m_inst;
    public Version m_appverson;
    public string Channel;

    bool m_quit_confirm;
    l2_ui_confirm m_ui_confirm;
    bool m_face_switch;
    public static ReleaseVersion Instance
    {
        get
        {
            return m_inst;
        }
    }
    void Awake()
    {
        m_inst = this;
        // This fixed 1.2.0 is separate from Application.version, which the static helpers read.
        m_appverson = new Version(1,2,0);
        if (false == Application.genuine)
        {
            Debug.LogError("Application.genuine:" + Application.genuine);
        }
        QQBuglyInit();
        m_quit_confirm = false;
        DontDestroyOnLoad(gameObject);

        Input.multiTouchEnabled = false;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iOS the switch starts from the value cached by an earlier successful fetch, and
            // is off if none was cached.
            m_face_switch = PlayerPrefs.GetInt("faceswitch", 0) == 1;
            StartCoroutine(GetFaceSwitch());
        }
        else
        {
            m_face_switch = true;
        }


    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android
            && Input.GetKey(KeyCode.Escape))
        {
            m_quit_confirm = !m_quit_confirm;
        }
    }

    void QQBuglyInit()
    {
        // Channel is read here, during Awake, so its inspector value is what gets reported.
        BuglyAgent.ConfigDefault(Channel, GetDotVersion(), "elbeno", 1);
        BuglyAgent.ConfigDebugMode(true);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            BuglyAgent.InitWithAppId("YOUR_BUGLY_IOS_APP_ID");
            BuglyAgent.EnableExceptionHandler();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            BuglyAgent.InitWithAppId("YOUR_BUGLY_ANDROID_APP_ID");
            BuglyAgent.EnableExceptionHandler();
        }
        
    }

    Dictionary<string, string> MyLogCallbackExtrasHandler()
    {
        
        Dictionary<string, string> extras = new Dictionary<string, string>();
        extras.Add("test", "1");
        return extras;
    }

    public bool FaceSwitch
    {
        get
        {
            return m_face_switch; 
        }
    }
    /// <summary>
    /// The switch can only turn on. A reply of exactly "1" turns it on and caches it, while errors
    /// or other replies keep the cached value, so once it is cached as on it stays on.
    /// </summary>
    IEnumerator GetFaceSwitch()
    {
        string url = "http://appswitch.example/sanlite.php?appname=sanlite&store=appstore&vercode=" + ReleaseVersion.GetIntVersion();
        WWW www = new WWW(url);
        yield return www;

        if (www.isDone && www.error == null && www.text == "1")
        {
            m_face_switch = true;
            PlayerPrefs.SetInt("faceswitch", 1);
        }
        yield return 1;
    }

    public static string GetFullVersion()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string[] vv = Application.version.Split('.');
            string ver = "version " + vv[0] + "." + vv[1] + "." + vv[2];

            return ver;
            
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "version " + Application.version[0] + "." + Application.version[1] + "." + Application.version[2];
        }

        return Application.version;
    }

    public static string GetDotVersion()
    {
        Debug.Log("game version=" + Application.version);
        if (Application.platform == RuntimePlatform.Android)
        {
            string[] vv = Application.version.Split('.');
            string ver = vv[0] + "." + vv[1] + "." + vv[2];

            return ver;

        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return Application.version[0] + "." + Application.version[1] + "." + Application.version[2];
        }

        return Application.version;
    }

    public static int GetIntVersion()
    {
        // Dots are removed and the digits parsed, so "1.2.0" gives 120.
        return int.Parse( Application.version.Replace(".",string.Empty));
    }
}
