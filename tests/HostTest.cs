using System;
using System.IO;
using System.Linq;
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

    /// <summary>Boots, loads scenario 2 with one group as the player, lets the setup change the
    /// data and opens the strategy map as storycfg's OK does, then plays to the command bar.</summary>
    protected void OpenMap(int player = 2, Action setup = null)
    {
        Game.Start();
        Datacenter.Instance.Retrieve("2", true);
        foreach (DataGroup g in Datacenter.Instance.Groups) g.m_isplayer = g.m_id == player;
        setup?.Invoke();
        l1_logic.m_interrupt = L1_INTERRUPT.NONE;
        Player.LoadScene("l1map");
        ToCommandBar();
    }

    /// <summary>Plays on as a player would until the command bar is up: answers the advisors'
    /// words, turns down their proposals, closes messages and frees captives.</summary>
    protected void ToCommandBar()
    {
        for (int i = 0; i < 300 && !(l1_logic.Instance != null && l1_logic.Instance.m_ui_l1_cmd.activeSelf); i++)
        {
            l1_logic l = l1_logic.Instance;
            if (l != null && l.m_talkbox.gameObject.activeInHierarchy) Game.Execute("click m_talkbox");
            else if (l != null && l.m_ui_confirm.gameObject.activeInHierarchy) Game.Execute("click m_ui_confirm/m_back");
            else if (l != null && l.m_ui_msgbox.gameObject.activeInHierarchy) Game.Execute("click m_ui_msgbox");
            else if (l != null && l.m_proczhanfu.gameObject.activeInHierarchy) Game.Execute("click m_btnshifang");
            else Game.Run(1);
        }
        Assert.True(l1_logic.Instance.m_ui_l1_cmd.activeSelf, "no command bar: " + string.Join("\n", Host.Screen().Where(s => !s.Contains("/map/"))));
    }
}
