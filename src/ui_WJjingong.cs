/*
 * Runs a dialog in which the player picks a target group, amounts of jin and liang, and a free
 * hero of their own group as shizhe, and keeps the result in a JingongData. Awake wires each
 * button to set a flag. Show, run as a coroutine, clears the flags, waits frame by frame until one
 * is set, opens the shared l1_logic list or calculator panel for that field, and then redraws
 * through ReFreshUI. OK or back closes the panel and ends Show, and m_jingong keeps the choices
 * for the caller to read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Holds the choices of one dialog session. Null and zero mean not chosen yet, and ReFreshUI shows
/// the default text for them.
/// </summary>
public class JingongData
{
    public DataGroup m_dest_group;
    public int m_jin;
    public int m_liang;
    public DataHero m_shizhe;
    public JingongData()
    {
        m_dest_group = null;
        m_jin = 0;
        m_liang = 0;
        m_shizhe = null;
    }
}

public class ui_WJjingong : MonoBehaviour {
    public Text m_text_dest_group;
    public Text m_text_jin;
    public Text m_text_liang;
    public Text m_text_shizhe;
    public Button m_btn_ok;
    public Button m_btn_back;
    public Button m_btn_group;
    public Button m_btn_jin;
    public Button m_btn_liang;
    public Button m_btn_shizhe;
    public JingongData m_jingong;
    /// <summary>
    /// Public flags set by the OK and back buttons; Show clears them at the start of each pass and
    /// they stay set after the panel closes.
    /// </summary>
    public bool OnYes = false;
    public bool OnNo = false;

    private bool OnGroup = false;
    private bool OnJin = false;
    private bool OnLiang = false;
    private bool OnShizhe = false;
    /// <summary>
    /// Shown in place of any field that is still null or zero.
    /// </summary>
    private string m_text_default = "請選擇";

    public void Awake()
    {
        m_btn_ok.onClick.AddListener(() =>
        {
            OnYes = true;
        });

        m_btn_back.onClick.AddListener(() =>
        {
            OnNo = true;
        });

        m_btn_group.onClick.AddListener(() =>
        {
            OnGroup = true;
        });
        m_btn_jin.onClick.AddListener(() =>
        {
            OnJin = true;
        });

        m_btn_liang.onClick.AddListener(()=>
        {
            OnLiang = true;
        });
        m_btn_shizhe.onClick.AddListener(() =>
        {
            OnShizhe = true;
        });
    }

    /// <summary>
    /// Each Show starts with a fresh JingongData, so choices from an earlier showing are lost. The
    /// OK button stays hidden until ReFreshUI finds both a group and a shizhe.
    /// </summary>
    public IEnumerator Show(DataGroup curgroup )
    {
        gameObject.SetActive(true);
        m_btn_ok.gameObject.SetActive(false);
        m_jingong = new JingongData();
        ReFreshUI();
        while (true)
        {
            // All flags are cleared before waiting, so a click handled in the last pass is not
            // seen again. If several flags are set in the same frame, they are handled in the
            // order group, jin, liang, shizhe, then OK or back.
            OnYes = OnNo = OnGroup = OnJin = OnLiang = OnShizhe = false;
            while (!OnYes && !OnNo && !OnGroup && !OnJin && !OnLiang && !OnShizhe)
            {
                yield return 1;
            }

            if (OnGroup)
            {
                // Candidates are the groups that are not dead and are not curgroup; the list
                // panel's LastClicked is used as an index into this same list.
                var grouplist = Datacenter.Instance.GetGroupByFilter((group =>
                {
                    if (!group.m_isdead && group.m_id != curgroup.m_id)
                    {
                        return true;
                    }
                    return false;
                }));
                var groupcell = listv2_celllist.FromGrouplist(grouplist);
                l1_logic.Instance.m_uilistv2.Show(groupcell, 1, 1, false);
                while (!l1_logic.Instance.m_uilistv2.YesClicked && !l1_logic.Instance.m_uilistv2.NoClicked)
                {
                    yield return 1;
                }

                if (l1_logic.Instance.m_uilistv2.YesClicked)
                {
                    m_jingong.m_dest_group = grouplist[l1_logic.Instance.m_uilistv2.LastClicked];
                }
            }

            if (OnJin)
            {
                // The calculator gets the group's jin minus the amount already chosen: with 500
                // jin and 200 chosen, 300 is passed. Cancelling keeps the earlier value.
                l1_logic.Instance.m_ui_calc.Show(m_jingong.m_jin, 0, 10000, curgroup.m_jin - m_jingong.m_jin, l1_ui_calc.CALCTYPE.JIN);
                while (!l1_logic.Instance.m_ui_calc.YesClicked && !l1_logic.Instance.m_ui_calc.NoClicked)
                {
                    yield return 1;
                }

                if (l1_logic.Instance.m_ui_calc.YesClicked)
                {
                    m_jingong.m_jin = l1_logic.Instance.m_ui_calc.CurValue;
                }
            }

            if (OnLiang)
            {
                l1_logic.Instance.m_ui_calc.Show(m_jingong.m_liang, 0, 10000, curgroup.m_liang - m_jingong.m_liang, l1_ui_calc.CALCTYPE.LIANG);
                while (!l1_logic.Instance.m_ui_calc.YesClicked && !l1_logic.Instance.m_ui_calc.NoClicked)
                {
                    yield return 1;
                }

                if (l1_logic.Instance.m_ui_calc.YesClicked)
                {
                    m_jingong.m_liang = l1_logic.Instance.m_ui_calc.CurValue;
                }
            }

            if (OnShizhe)
            {
                // Only heroes of curgroup for which isFree returns true are offered.
                var shizhelist = Datacenter.Instance.GetHeroByFilter((hero =>
                {
                    if (hero.m_groupid == curgroup.m_id && hero.isFree())
                    {
                        return true;
                    }
                    return false;
                }));
                var herocell = listv2_celllist.FromHerolist(shizhelist);
                l1_logic.Instance.m_uilistv2.Show(herocell, 1, 1, false);
                while (!l1_logic.Instance.m_uilistv2.YesClicked && !l1_logic.Instance.m_uilistv2.NoClicked)
                {
                    yield return 1;
                }

                if (l1_logic.Instance.m_uilistv2.YesClicked)
                {
                    m_jingong.m_shizhe = shizhelist[l1_logic.Instance.m_uilistv2.LastClicked];
                }
            }

            // OK and back close the panel the same way. The choices stay in m_jingong, and the
            // caller tells the two apart by OnYes and OnNo.
            if (OnYes)
            {
                Close();
                yield break;
            }

            if (OnNo)
            {
                Close();
                yield break;
            }

            ReFreshUI();
            yield return 1;
        }
    }

    private void ReFreshUI()
    {
        if (m_jingong.m_dest_group != null)
        {
            // Shows the name of the target group's m_master.
            m_text_dest_group.text = (m_jingong.m_dest_group).m_master.m_name_t;
        }
        else
        {
            m_text_dest_group.text = m_text_default;
        }

        if (m_jingong.m_jin != 0)
        {
            m_text_jin.text = m_jingong.m_jin.ToString();
        }
        else
        {
            m_text_jin.text = m_text_default;
        }

        if (m_jingong.m_liang != 0)
        {
            m_text_liang.text = m_jingong.m_liang.ToString();
        }
        else
        {
            m_text_liang.text = m_text_default;
        }

        if (m_jingong.m_shizhe != null )
        {
            m_text_shizhe.text = m_jingong.m_shizhe.m_name_t;
        }
        else
        {
            m_text_shizhe.text = m_text_default;
        }

        // jin and liang may stay at zero; only the target group and the shizhe are needed to
        // enable OK.
        if (m_jingong.m_dest_group !=null && m_jingong.m_shizhe !=null)
        {
            m_btn_ok.gameObject.SetActive(true);
        }
        else
        {
            m_btn_ok.gameObject.SetActive(false);
        }
    }
  
    public void Close()
    {
        // Stops every coroutine started on this component before hiding it.
        StopAllCoroutines();
        gameObject.SetActive(false);
    }
}
