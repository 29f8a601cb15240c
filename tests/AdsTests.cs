/*
 * Plays the game through the host and checks platform services: a game loaded from the system menu
 * hands the turn back with no ad notice and stores the ad switch in PlayerPrefs, while push ids
 * sent by object name are kept, on Android across a second host start and on iPhone with spaces
 * stripped.
 */
using UnityEngine;
using Xunit;

public class AdsTests : HostTest
{
    [Fact]
    public void LoadedGameGoesOnWithoutAnAd()
    {
        Game.Start();
        Game.Clicks("m_touch2start", "m_btn_newgame", "m_btn_random", "m_btn_ok", "btn_sys", "m_dynmenu/3", "m_cells[0]",
            "btn_sys", "m_dynmenu/2", "m_cells[0]", "m_confirm/m_ok");
        Assert.Equal("l1map", Game.Scene);
        Assert.True(l1_logic.Instance.m_ui_l1_cmd.activeSelf);   // the player's turn is back
        Assert.NotEqual("廣告之後,馬上回來...", l1_logic.Instance.m_uisysinfo.m_text.text);
        // The ad switch "1,999" fetched from the web stand-in (Admob/UnityAds FetchConfig).
        Assert.Equal((1, 999), (PlayerPrefs.GetInt("ad_enable", 0), PlayerPrefs.GetInt("ad_daily_max", 0)));
    }
}

public class AndroidPushTests : HostTest
{
    public AndroidPushTests() : base("Android") { }

    [Fact]
    public void PushRegistersAndKeepsTheId()
    {
        Game.Start();
        Game.Run(5);
        GameObject.Find("AndroidPushNotification").SendMessage("OnAid", "aid-7");   // the Java side answers by object name
        Assert.Equal("aid-7", AndroidPushNotification.Instance.Aid);
        // A second host start on the same platform must not lose the id received before it.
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
        // The space inside the token is what the next assertion expects to be gone.
        GameObject.Find("IOSPushNotification").SendMessage("OnPushID", "0a1b 2c3d");
        Assert.Equal("0a1b2c3d", IOSPushNotification.Instance.Aid);
        Assert.True(ReleaseVersion.Instance.FaceSwitch);   // sanlite.php of the web stand-in answered "1"
    }
}
