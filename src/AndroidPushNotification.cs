/*
 * Drives a native push bridge class and keeps the push id it reports. Awake restores the last id
 * from PlayerPrefs. Start sets up the bridge, starts the push service after five seconds, logs
 * every five seconds whether it runs and refreshes it every sixty. OnAid saves each new id so the
 * next launch restores it.
 */
using UnityEngine;

public class AndroidPushNotification : MonoBehaviour
{
    static AndroidPushNotification _instance;
    AndroidJavaClass sina;
    AndroidJavaClass ali;
    string m_aid = string.Empty;

    public static AndroidPushNotification Instance { get { return _instance; } }

    public string Aid
    {
        get
        {
            return m_aid;
        }
    }
    void Awake()
    {
        _instance = this;

        m_aid = PlayerPrefs.GetString("pushaid_sina",string.Empty);
    }
    

	// Use this for initialization
	void Start () {
	    sina = new AndroidJavaClass("com.example.sinapushbridge.Bridge");
        sina.CallStatic("InitPush");

        Debug.Log("aid=" + m_aid);

        // Invoke and InvokeRepeating find methods by their name as a string, so renaming
        // DelayStart, ServiceRunningTimer or RefreshConnection stops these calls with no error.
        Invoke("DelayStart", 5);

        InvokeRepeating("ServiceRunningTimer", 2, 5);
        InvokeRepeating("RefreshConnection", 2, 60);
    }

    void OnApplicationFocus(bool onfocus)
    {

        
    }

    public void OnGDID(string gdid)
    {
        Debug.Log("on gdid:" + gdid);
    }

    public void OnPush(string push)
    {
        Debug.Log("on push:" + push);
    }

    public void OnResult(string rs)
    {
        Debug.Log("on result:" + rs);
    }
    
	public void OnAid(string aid) {
		Debug.Log("on aid:" + aid);
        m_aid = aid;
        PlayerPrefs.SetString("pushaid_sina", m_aid);
    }
    void DelayStart()
    {
        sina.CallStatic("StartPush");
        
    }
    void ServiceRunningTimer()
    {
        bool runing = sina.CallStatic<bool>("isPushRunning");
        Debug.Log("sinapush running:" + runing.ToString());

    }
    
    void RefreshConnection()
    {
        sina.CallStatic("RefreshPush");
    }
}
