/*
 * Singleton that survives scene loads and holds the device push token. Awake calls
 * CleanNotification, and so does every return of focus. OnPushID logs the token it gets and stores
 * it with all spaces removed, so "ab cd" becomes "abcd", which Aid then returns.
 */
using System;
using UnityEngine;

public class IOSPushNotification : MonoBehaviour
{
    public Action<bool> PushEnable;

    static IOSPushNotification _instance;
    string m_aid = string.Empty;

    public static IOSPushNotification Instance { get { return _instance; } }

    void Awake()
    {
        _instance = this;
        Debug.Log("IOSPush awake");
        CleanNotification();
        CheckNotificationEnabled();

        DontDestroyOnLoad(gameObject);
    }

	void Start () {
        
    }


    public void CheckNotificationEnabled()
    {
        
    }

    void OnApplicationFocus(bool onfocus)
    {
        if (onfocus)
        {
            CleanNotification();
        }
        
    }
    void CleanNotification()
    {
        
    }


    public void OnPushID(string tokenid)
    {
        Debug.Log("====recieve token=====:" + tokenid);
        m_aid = tokenid.Replace(" ",string.Empty);
    }

    public string Aid
    {
        get
        {
            return m_aid;
        }
    }

    
}
