using UnityEngine;
using Xunit;

public class AdsTests : HostTest
{
    [Fact]
    public void LoadedGameGoesOnWithoutAnAd()
    {
        Game.Start();
        AdsManager ads = AdsManager.Instance;
        Assert.NotNull(ads.GetComponent<Admob>());
        Assert.NotNull(ads.GetComponent<UnityAds>());
        Assert.NotNull(ads.GetComponent<AdChartboost>());
        Game.Clicks("m_touch2start", "m_btn_newgame", "m_btn_random", "m_btn_ok", "btn_sys", "m_dynmenu/3", "m_cells[0]",
            "btn_sys", "m_dynmenu/2", "m_cells[0]", "m_confirm/m_ok", "btn_sys");
        Assert.Equal("l1map", Game.Scene);
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_dynmenu/1/Text: 本月結束"));
        Assert.False(ads.isReady());
        Assert.NotEqual("廣告之後,馬上回來...", l1_logic.Instance.m_uisysinfo.m_text.text);
        Assert.Equal(999, PlayerPrefs.GetInt("ad_daily_max", 0));   // the ad switch "1,999" fetched from the web stand-in
    }
}

public class AndroidPushTests : HostTest
{
    public AndroidPushTests() : base("Android") { }

    [Fact]
    public void PushRegistersAndKeepsTheId()
    {
        AndroidJavaObject.Calls.Clear();
        Game.Start();
        Game.Run(5);
        Assert.Contains("com.example.sinapushbridge.Bridge.StartPush", AndroidJavaObject.Calls);
        GameObject.Find("AndroidPushNotification").SendMessage("OnAid", "aid-7");   // the Java side answers by object name
        Assert.Equal("aid-7", AndroidPushNotification.Instance.Aid);
        Assert.Equal("YOUR_BUGLY_ANDROID_APP_ID", BuglyAgent.AppId);
        new Host("Android").Start();
        Assert.Equal("aid-7", AndroidPushNotification.Instance.Aid);
    }
}

public class IPhonePushTests : HostTest
{
    public IPhonePushTests() : base("IPhonePlayer") { }

    [Fact]
    public void PushKeepsTheTokenWithoutSpaces()
    {
        Game.Start();
        Game.Run(5);
        GameObject.Find("IOSPushNotification").SendMessage("OnPushID", "0a1b 2c3d");
        Assert.Equal("0a1b2c3d", IOSPushNotification.Instance.Aid);
        Assert.Equal("YOUR_BUGLY_IOS_APP_ID", BuglyAgent.AppId);
        Assert.True(ReleaseVersion.Instance.FaceSwitch);   // sanlite.php of the web stand-in answered "1"
    }
}
