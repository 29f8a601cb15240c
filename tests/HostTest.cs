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

    /// <summary>Boots, loads scenario 2 with one group as the player, opens the strategy map and
    /// plays until the command bar is up, turning down the advisors' proposals.</summary>
    protected void OpenMap(int player = 2)
    {
        Game.Start();
        Datacenter.Instance.Retrieve("2", true);
        foreach (DataGroup g in Datacenter.Instance.Groups) g.m_isplayer = g.m_id == player;
        l1_logic.m_interrupt = L1_INTERRUPT.NONE;
        Player.LoadScene("l1map");
        for (int i = 0; i < 120 && !(l1_logic.Instance != null && l1_logic.Instance.m_ui_l1_cmd.activeSelf); i++)
        {
            l1_logic l = l1_logic.Instance;
            if (l != null && l.m_talkbox.gameObject.activeInHierarchy) Game.Execute("click m_talkbox");
            else if (l != null && l.m_ui_confirm.gameObject.activeInHierarchy) Game.Execute("click m_ui_confirm/m_back");
            else if (l != null && l.m_ui_msgbox.gameObject.activeInHierarchy) Game.Execute("click m_ui_msgbox");
            else Game.Run(1);
        }
    }
}
