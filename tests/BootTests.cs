using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>A fresh save folder for each test; the host is not thread-safe, so tests run one by one.</summary>
[CollectionDefinition("host", DisableParallelization = true)]
public class HostCollection { }

[Collection("host")]
public abstract class HostTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "sanguo-test-" + Guid.NewGuid().ToString("N"));
    protected readonly Host Game;

    protected HostTest(string platform = null)
    {
        Environment.SetEnvironmentVariable("SANGUO_DATA", Data);
        Game = new Host(platform);
    }

    public void Dispose() => Directory.Delete(Data, true);
}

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
