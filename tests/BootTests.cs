/*
 * Drives the game host through boot and the title screen. Starting must copy the text data files
 * into the test's data folder and build the data center, and a click on the touch prompt must
 * switch to the start scene with the title music. Escape must raise a quit confirmation: Back
 * cancels it and OK sets the quit flag. A phone-platform host must open the news panel by itself
 * on the first launch only.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests : HostTest
{
    [Fact]
    public void BootCopiesTheDataAndTouchOpensTheTitle()
    {
        Game.Start();
        Assert.True(File.Exists(Path.Combine(Data, "1_story.txt")));
        Assert.True(File.Exists(Path.Combine(Data, "sansys.txt")));
        Assert.NotNull(Datacenter.Instance);
        Assert.Equal("點擊屏幕繼續", Object.FindObjectOfType<PreStart>().m_text_touchtostart.text);
        Game.Execute("click m_touch2start");
        Assert.Equal("startscene", Game.Scene);
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_btn_newgame [button]"));
        Assert.True(SoundManager.instance.m_bg.isPlaying);
        Assert.Same(SoundManager.instance.ui_bgm[(int)BGM.TITLE], SoundManager.instance.m_bg.clip);
    }

    [Fact]
    public void EscapeAsksBeforeQuitting()
    {
        Game.Start();
        Game.Execute("click m_touch2start");
        Game.Execute("key Escape");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_content: 確定要離開遊戲嗎?"));
        Game.Execute("click m_back");
        Assert.False(Game.Quit);
        Game.Execute("key Escape");
        Game.Execute("click m_ok");
        Assert.True(Game.Quit);
    }
}

public class PhoneTitleTests : HostTest
{
    /// <summary>
    /// Passing the platform name to the base constructor makes the shared Game host run as that
    /// platform.
    /// </summary>
    public PhoneTitleTests() : base("Android") { }

    [Fact]
    public void NewsOpensByItselfOncePerVersion()
    {
        Game.Start();
        Game.Execute("click m_touch2start");
        Assert.True(Object.FindObjectOfType<StartScene>().m_image_news.gameObject.activeSelf);
        // The second host reads the same data folder, which the base constructor set in the
        // environment, so it acts as a later launch on the same device and the news panel stays
        // shut.
        var again = new Host("Android");
        again.Start();
        again.Execute("click m_touch2start");
        Assert.False(Object.FindObjectOfType<StartScene>().m_image_news.gameObject.activeSelf);
    }
}
