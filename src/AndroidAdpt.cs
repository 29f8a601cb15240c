/*
 * Reads one string from the app's Android manifest meta-data, going from the current activity to
 * its package manager and then its application info. On failure it returns the exception text
 * after "Exception:" rather than throwing.
 */
using UnityEngine;

public class AndroidAdpt : MonoBehaviour
{
    const string packagename = "com.talsatec.sanlite";
    const string key = "com.google.android.gms.version";

    public static string GetStore()
    {
        try
        {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject ac = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject pm = ac.Call<AndroidJavaObject>("getPackageManager", new object[]{ });
            // 128 is PackageManager.GET_META_DATA, and without it metaData is not filled in.
            AndroidJavaObject ai = pm.Call<AndroidJavaObject>("getApplicationInfo", new object[]{packagename,128});
            AndroidJavaObject meta = ai.Get<AndroidJavaObject>("metaData");
            return meta.Call<string>("getString", key);
        }
        catch (UnityException e)
        {
            return "Exception:" + e.ToString();
        }
    }
}
