/*
 * Runs a Unity dialog that builds a JieMengData from the given group by letting the player pick a
 * destination group, amounts for m_jin and m_liang, a m_qixian value and a free hero as m_shizhe.
 * Button listeners only set boolean flags, and the Show coroutine polls them once per frame. When
 * a flag is set, Show opens the shared list or calculator picker from l1_logic, waits on that
 * picker's YesClicked/NoClicked, and copies the chosen value on Yes. After each pass ReFreshUI
 * redraws the fields and shows or hides OK; when the dialog closes, OnYes or OnNo is left set and
 * m_jiemeng holds the collected values. listv2_atom is a small text, width and number record built
 * through its Create overloads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class ui_jiemeng : MonoBehaviour
{
    public Text m_text_dest_group;
    public Text m_text_jin;
    public Text m_text_liang;
    public Text m_text_qixian;
    public Text m_text_shizhe;

    public Button m_btn_ok;
    public Button m_btn_back;
    public Button m_btn_group;
    public Button m_btn_jin;
    public Button m_btn_liang;
    public Button m_btn_qixian;
    public Button m_btn_shizhe;

    public JieMengData m_jiemeng;

    /// <summary>
    /// These two are public and are not cleared by Close, so after Show ends they tell which button
    /// closed the dialog.
    /// </summary>
    public bool OnYes = false;
    public bool OnNo = false;

    /// <summary>
    /// One flag per field button, set by the Awake listeners and cleared at the top of every pass
    /// of the Show loop.
    /// </summary>
    private bool OnGroup = false;
    private bool OnJin = false;
    private bool OnLiang = false;
    private bool OnQixian = false;
    private bool OnShizhe = false;

    // -------------------------------rumtime data -----------------------------------------------
    private String m_text_default = "請選擇";

    /// <summary>
    /// Listeners are added once here and do nothing but raise flags, so all real handling happens
    /// inside the Show coroutine.
    /// </summary>
    public void Awake() 
	{
        m_btn_ok.onClick.AddListener(() => 
			{ 
				OnYes=true; 
			});
        m_btn_back.onClick.AddListener(() => {
            OnNo = true; 
            });
        m_btn_group.onClick.AddListener(() => { OnGroup=true; } );
        m_btn_jin.onClick.AddListener(() => { OnJin=true; });
        m_btn_liang.onClick.AddListener(() => { OnLiang=true; });
        m_btn_qixian.onClick.AddListener(() => { OnQixian=true; });
        m_btn_shizhe.onClick.AddListener(() => { OnShizhe=true; });
	}


    public IEnumerator Show(DataGroup curgroup)
    {
        this.gameObject.SetActive(true);
        m_btn_ok.gameObject.SetActive(false);
        // Starting m_qixian at 6 matches the lowest value the m_qixian calculator below accepts.
        m_jiemeng = new JieMengData(curgroup);
        m_jiemeng.m_qixian = 6;
        ReFreshUI();
        while(true)
        {
            // Clearing every flag here means a click that was already handled, or one made while a
            // picker was open, is not acted on again in the next pass.
            OnYes = false;
            OnNo = false;
            OnGroup = false;
            OnJin = false;
            OnLiang = false;
            OnQixian = false;
            OnShizhe = false;
            while(!OnYes && !OnNo && !OnGroup && !OnJin && !OnLiang && !OnQixian && !OnShizhe)
            {
                yield return 1;
            }
            // Check which event.
            if(OnGroup)
            {
                // Candidate destinations are the groups that are not dead and are not the current
                // group.
                var grouplist = Datacenter.Instance.GetGroupByFilter(
                    new Datacenter.GroupFilter((DataGroup group)=>
                    {
                        if(!group.m_isdead && group.m_id!=curgroup.m_id)
                        {
                            return true;
                        }
                        return false;
                    }));
                var groupcell = listv2_celllist.FromGrouplist(grouplist);
                l1_logic.Instance.m_uilistv2.Show(groupcell, 1, 1, false);
                while(!l1_logic.Instance.m_uilistv2.YesClicked && !l1_logic.Instance.m_uilistv2.NoClicked)
                {
                    yield return 1;
                }
                if(l1_logic.Instance.m_uilistv2.YesClicked)
                {
                    // LastClicked is used directly as an index into grouplist, so this relies on
                    // the list rows being in grouplist order.
                    m_jiemeng.m_dest_group = grouplist[l1_logic.Instance.m_uilistv2.LastClicked];
                }
            }
            if(OnJin)
            {
                // The calculator is bounded to 0–10000, and the fourth argument is the group's
                // m_jin minus the amount already entered, e.g. 500 - 200 = 300.
                l1_logic.Instance.m_ui_calc.Show(m_jiemeng.m_jin, 0, 10000, curgroup.m_jin-m_jiemeng.m_jin ,l1_ui_calc.CALCTYPE.JIN);
                while(!l1_logic.Instance.m_ui_calc.YesClicked && !l1_logic.Instance.m_ui_calc.NoClicked)
                {
                    yield return 1;
                }
                if(l1_logic.Instance.m_ui_calc.YesClicked)
                {
                    m_jiemeng.m_jin = l1_logic.Instance.m_ui_calc.CurValue;
                }
            }
            if(OnLiang)
            {
                l1_logic.Instance.m_ui_calc.Show(m_jiemeng.m_liang, 0, 10000, curgroup.m_liang-m_jiemeng.m_liang, l1_ui_calc.CALCTYPE.LIANG);
                while(!l1_logic.Instance.m_ui_calc.YesClicked && !l1_logic.Instance.m_ui_calc.NoClicked)
                {
                    yield return 1;
                }
                if(l1_logic.Instance.m_ui_calc.YesClicked)
                {
                    m_jiemeng.m_liang = l1_logic.Instance.m_ui_calc.CurValue;
                }            
            }
            if(OnQixian)
            {
                // Here the bounds are 6–60 and the fourth argument is 60 minus the current value,
                // which gives 54 for the starting value of 6.
                l1_logic.Instance.m_ui_calc.Show(m_jiemeng.m_qixian, 6, 60, 60-m_jiemeng.m_qixian, l1_ui_calc.CALCTYPE.YUE);
                while(!l1_logic.Instance.m_ui_calc.YesClicked && !l1_logic.Instance.m_ui_calc.NoClicked)
                {
                    yield return 1;
                }
                if(l1_logic.Instance.m_ui_calc.YesClicked)
                {
                    m_jiemeng.m_qixian = l1_logic.Instance.m_ui_calc.CurValue;
                }                     
            }
            if(OnShizhe)
            {
                // Only heroes that belong to the current group and report isFree() can be picked.
                var shizhelist = Datacenter.Instance.GetHeroByFilter(new Datacenter.HeroFilter(
                    (DataHero hero)=>
                    {
                        if(hero.m_groupid==curgroup.m_id && hero.isFree())
                        {
                            return true;
                        }
                        return false;
                    }));
                var herocell = listv2_celllist.FromHerolist(shizhelist);
                l1_logic.Instance.m_uilistv2.Show(herocell, 1, 1, false);
                while(!l1_logic.Instance.m_uilistv2.YesClicked && !l1_logic.Instance.m_uilistv2.NoClicked)
                {
                    yield return 1;
                }
                if(l1_logic.Instance.m_uilistv2.YesClicked)
                {
                    m_jiemeng.m_shizhe = shizhelist[l1_logic.Instance.m_uilistv2.LastClicked];
                }
            }
            // OK and back both close the dialog in the same way, so only OnYes or OnNo shows which
            // one was used. Field pickers run first if a field flag was set in the same frame.
            if(OnYes)
            {
                Close();
                yield break;
            }
            if(OnNo)
            {
                Close();
                yield break;
            }
            // The UI is redrawn after any picker result, then the loop waits one frame before
            // clearing the flags again.
            ReFreshUI();
            yield return 1;
        }
    }


    /// <summary>
    /// A null selection or a zero amount shows the m_text_default placeholder, so an amount of 0
    /// looks the same as one that was never set.
    /// </summary>
    private void ReFreshUI()
    {
        if(m_jiemeng.m_dest_group!=null)
        {
            m_text_dest_group.text = m_jiemeng.m_dest_group.m_master.m_name_t;
        }
        else
        {
            m_text_dest_group.text = m_text_default;
        }
        if(m_jiemeng.m_jin!=0)
        {
            m_text_jin.text = m_jiemeng.m_jin.ToString();
        }
        else
        {
            m_text_jin.text = m_text_default;
        }
        if(m_jiemeng.m_liang!=0)
        {
            m_text_liang.text = m_jiemeng.m_liang.ToString();
        }
        else
        {
            m_text_liang.text = m_text_default;
        }
        if(m_jiemeng.m_qixian!=0)
        {
            m_text_qixian.text = m_jiemeng.m_qixian.ToString();
        }
        else
        {
            m_text_qixian.text = m_text_default;
        }
        if(m_jiemeng.m_shizhe!=null)
        {
            m_text_shizhe.text = m_jiemeng.m_shizhe.m_name_t;
        }
        else
        {
            m_text_shizhe.text = m_text_default;
        }
        // Enable ui_ok only when all data is ready.
        if(m_jiemeng.m_dest_group!=null && m_jiemeng.m_shizhe!=null)
        {
            m_btn_ok.gameObject.SetActive(true);
        }
        else
        {
            m_btn_ok.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// StopAllCoroutines halts coroutines running on this component, which includes Show when it
    /// was started here. The panel is then hidden.
    /// </summary>
    public void Close()
    {
        StopAllCoroutines();
        this.gameObject.SetActive(false);
    }
}

/// <summary>
/// One display cell with its text, its width and an optional number.
/// </summary>
public class listv2_atom
{
    public string m_text; // Text to display
    public float m_width;
    /// <summary>
    /// Atoms created from text alone keep -1 here unless a number is passed.
    /// </summary>
    public int m_num;

	private listv2_atom(string text, float width, int num)
	{
        m_text = text;
        m_width = width;
        m_num = num;
	}

    public static listv2_atom Create(string text, float width = 32, int num=-1)
    {
        return new listv2_atom(text, width, num);
    }

    /// <summary>
    /// The number is stored both as the text and as m_num, so Create(42) gives text "42", num 42
    /// and width 32.
    /// </summary>
    public static listv2_atom Create(int num, float width = 32)
    {
        return new listv2_atom(num.ToString(), width, num);
    }
}
