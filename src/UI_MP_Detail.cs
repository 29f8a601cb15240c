/*
 * Shows a summary panel listing up to four players by seat: nickname, online status, current and
 * wounded soldier counts, plus whose turn it is. Show blanks every slot first and then fills one
 * slot per player through SetPlayerInfo, so seats with no player stay blank.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ui_mp_detail : MonoBehaviour {
    public Button m_btn_ok;
    public Text[] m_text_nickname;
    public Text[] m_text_shibing;
    public Text[] m_text_shangbing;
    public Text[] m_text_status;
    public Text m_cur_player;

    void Awake()
    {
        m_btn_ok.onClick.AddListener(() =>
        {
            Close();
        });
    }

    public void Show(List<DataPlayer> players, string cur_nickname)
    {
        gameObject.SetActive(true);
        foreach (Text txt in m_text_nickname)
            txt.text = string.Empty;
        foreach (Text txt in m_text_shibing)
            txt.text = string.Empty;
        foreach (Text txt in m_text_shangbing)
            txt.text = string.Empty;
        foreach (Text txt in m_text_status)
            txt.text = string.Empty;
        foreach (var player in players)
            SetPlayerInfo(player.m_pos, player);
        
        m_cur_player.text = "当前回合:" + cur_nickname;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void SetPlayerInfo(int pos, DataPlayer player)
    {
        // Seats are 1-based: pos 1 maps to index 0 and pos 4 to index 3; positions above four are
        // ignored.
        if (pos > 4) return;
        pos--;
        m_text_nickname[pos].text = player.m_nickname;
        m_text_status[pos].text = player.m_online ? "在线" : "离线";
        int shibing = player.GetShibing(true);
        int curshibing = player.GetShibing(false);
        // Wounded is GetShibing(true) minus GetShibing(false); e.g. 500 and 420 show 420 current
        // and 80 wounded.
        int shangbing = shibing - curshibing;
        m_text_shibing[pos].text = curshibing.ToString();
        m_text_shangbing[pos].text = shangbing.ToString();
    }

    public void SetCurPlayer(int pos)
    {

    }
}
