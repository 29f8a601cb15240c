/*
 * Shows dialogue lines in one or two speech boards. The list overload steps through TalkContent
 * entries and the other overload shows one line. Each advance comes from OnClick or from an
 * AutoPlay invoked after a timeout. When no line is left the panel closes and sets Clicked for the
 * caller to poll. m_index and m_talklist carry the position between advances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_talk : MonoBehaviour
{
	public Text m_talkname1;
	public Text m_talkname2;
	public ui_headimg m_talkhead1;
	public ui_headimg m_talkhead2;
	public Text m_talktext1;
	public Text m_talktext2;
    public GameObject m_talkboard1;
    public GameObject m_talkboard2;
    public ui_anim m_talkclick1;
    public ui_anim m_talkclick2;

	private List<TalkContent> m_talklist;
	private int m_index;
    /// <summary>
    /// Says which board the next line goes to in two-board mode; it alternates with every line, not
    /// with every speaker.
    /// </summary>
    private bool m_bcurtalk1;
    private TALKMODE m_mode;
    /// <summary>
    /// When false, OnClick is ignored and only AutoPlay can advance.
    /// </summary>
    private bool m_hookinput;

    private float m_timeout;

    public bool Clicked;



	/// <summary>
	/// An empty list returns without showing anything, so Clicked is not reset either.
	/// </summary>
	public void Show(List<TalkContent> talklist, float timeout=0)
	{
		if (talklist.Count == 0)
		{
			return;
		}
		gameObject.SetActive (true);

        m_talklist = talklist;
        m_index = 0;
        m_bcurtalk1 = true;
        // Player clicks are always enabled for a list of lines.
        m_hookinput = true;
        m_mode = DetectTalkMode(talklist);

        if (m_mode == TALKMODE.SINGLE)
        {
            m_talkboard1.gameObject.SetActive(true);
            m_talkboard2.gameObject.SetActive(false);

            m_talkclick1.Play();
            m_talkclick2.Stop();
        }
        else
        {
            m_talkboard1.gameObject.SetActive(true);
            m_talkboard2.gameObject.SetActive(true);
            m_talkclick1.Play();
            m_talkclick2.Play();
        }

        Clicked = false;

        m_timeout = timeout;
        PlayTalk();

        if (IsInvoking("AutoPlay"))
        {
            CancelInvoke("AutoPlay");
        }
        // Timeout is in seconds; 0 or less means lines advance only by click.
        if (m_timeout > 0)
        {
            Invoke("AutoPlay", m_timeout);
        }
	}

    /// <summary>
    /// Single line for one speaker, where clickable decides whether clicks can dismiss it. The held
    /// list is emptied so the first advance closes the panel. m_timeout is left as it was; only the
    /// one-off Invoke below uses the timeout.
    /// </summary>
    public void Show(int heroid, string content, float timeout=0, bool clickable = true)
    {
        gameObject.SetActive(true);
        m_hookinput = clickable;

        m_mode = TALKMODE.SINGLE;
        m_talkboard1.gameObject.SetActive(true);
        m_talkclick1.Play();
        if (m_talkboard2 != null)
        {
            m_talkboard2.gameObject.SetActive(false);
            m_talkclick2.Stop();
        }
         
        // An id with no hero record is treated as an NPC id for the name, while the head image
        // gets the raw id either way.
        DataHero hero = Datacenter.Instance.GetDataHero(heroid);
        if (hero != null)
        {
            m_talkname1.text = hero.m_name_t;
        }
        else
        {
            m_talkname1.text = Datacenter.Instance.GetNPCName((NPC)heroid);
        }
        m_talkhead1.HeroId = heroid;
        m_talktext1.text = content;

        if (m_talklist != null)
        {
            m_talklist.Clear();
        }
        m_index = 0;

        Clicked = false;

        if (IsInvoking("AutoPlay"))
        {
            CancelInvoke("AutoPlay");
        }
        if (timeout!=0)
        {
            Invoke("AutoPlay", timeout);
        }
    }

    private void AutoPlay()
    {
        OnClickInternal(true);
    }

    private void PlayTalk()
    {
        if (m_index >= m_talklist.Count)
        {
            return;
        }

        string name = string.Empty;
        DataHero hero = Datacenter.Instance.GetDataHero(m_talklist[m_index].m_heroid);
        if (hero != null)
        {
            name = hero.m_name_t;
        }
        else
        {
            name = Datacenter.Instance.GetNPCName((NPC)m_talklist[m_index].m_heroid);
        }

        if (m_mode == TALKMODE.SINGLE)
        {
            m_talkname1.text = name;
            m_talkhead1.HeroId = m_talklist[m_index].m_heroid;
            m_talktext1.text = m_talklist[m_index].m_text;
        }
        else
        {
            // Lines from speakers A, B and A go to boards 1, 2 and 1, and a run A, A, B also goes
            // 1, 2, 1, since the toggle ignores who speaks.
            if (m_bcurtalk1)
            {
                m_talkname1.text = name;
                m_talkhead1.HeroId = m_talklist[m_index].m_heroid;
                m_talktext1.text = m_talklist[m_index].m_text;
            }
            else
            {
                m_talkname2.text = name;
                m_talkhead2.HeroId = m_talklist[m_index].m_heroid;
                m_talktext2.text = m_talklist[m_index].m_text;
            }
            m_bcurtalk1 = !m_bcurtalk1;
        }
    }

    /// <summary>
    /// Returns MUTILP as soon as a second distinct m_heroid is seen, otherwise SINGLE.
    /// </summary>
    private TALKMODE DetectTalkMode(List<TalkContent> list)
    {
        List<int> workidlist = new List<int>();
        foreach (TalkContent talk in list)
        {
            if (!workidlist.Contains(talk.m_heroid))
            {
                workidlist.Add(talk.m_heroid);
                if (workidlist.Count >= 2)
                {
                    return TALKMODE.MUTILP;
                }
            }
        }
        return TALKMODE.SINGLE;
    }

    public void OnClick()
    {
        OnClickInternal();
    }
    
    private void OnClickInternal(bool auto = false)
    {
        if (!auto && !m_hookinput)
        {
            return;
        }

        SoundManager.instance.PlayEF(EFFECT.BTN);

        // A pending AutoPlay is cancelled so that a click and the timer cannot both advance the
        // same line. It is re-armed after the next line is shown.
        if (IsInvoking("AutoPlay"))
        {
            CancelInvoke("AutoPlay");
        }

        m_index++;

        // After the last line, or with no list, the panel closes and then sets Clicked.
        if (m_talklist != null && m_index < m_talklist.Count)
        {
            PlayTalk();

            if (m_timeout>0)
            {
                Invoke("AutoPlay", m_timeout);
            }
        }
        else
        {
            Close();
            Clicked = true;
        }

    }

    public void Close()
    {
        gameObject.SetActive(false);
        m_talkboard1.gameObject.SetActive(false);
        // The second board and its click marker may be unassigned, so they are checked for null
        // here.
        if (m_talkboard2 != null)
        {
            m_talkboard2.gameObject.SetActive(false);
        }
        m_talkclick1.Stop();
        if (m_talkclick2!=null)
        {
            m_talkclick2.Stop();
        }
    }

}
