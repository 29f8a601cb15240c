using System.IO;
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
        Assert.Equal("點擊屏幕繼續", UnityEngine.Object.FindObjectOfType<PreStart>().m_text_touchtostart.text);
        Game.Execute("click m_touch2start");
        Assert.Equal("startscene", Game.Scene);
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_btn_newgame [button]"));
    }
}
