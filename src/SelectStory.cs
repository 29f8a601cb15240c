/*
 * Story picker. Awake sorts the stories by year and wires the OK button, the back button and the
 * custom-group toggle. Start splits the stories into pages of four and selects the first one. Each
 * selection stores the story index in Misc.m_story_idx, shows the story text, reloads that story's
 * data and resets the custom-group option. OK goes to custom group setup when that option is on,
 * and to group selection otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System;

public class SelectStory : MonoBehaviour
{
    public Button m_btn_ok, m_btn_back;
    public Text m_text_storycontent;

    public GameObject[] m_panal_main_junzhu;

    public Button m_btn_left, m_btn_right;
    public Button[] m_btn_story;
    public Text m_text_pages;
    public ScrollRect m_sr;
    public Toggle m_tg_cusGroupEn;
    public ui_sysinfo m_uisysinfo;
    public Image m_groupinfo;
    int m_page;
    int m_maxpage;
    private List<MetaStory> m_mstorylist;
    // Use this for initialization

    void Awake()
    {
        Application.targetFrameRate = 30;

        // A fresh story config is created every time the scene wakes, so the custom-group flag
        // starts off.
        Datacenter.Instance.m_storycfg = new StoryConfig();

        m_uisysinfo.CloseSysInfo();
        m_btn_ok.gameObject.SetActive(true);
        m_btn_back.gameObject.SetActive(true);
        m_btn_ok.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            
            bool custom_group_cfg_en = Datacenter.Instance.m_storycfg.m_cusgroup_enable;
                if(custom_group_cfg_en)
                {
                    Misc.LoadScene("CustomGroupCfg", SceneTransStyle.FADE);
                }
                else
                {
                    Misc.LoadScene("selectgroup", SceneTransStyle.FADE);
                }
        });

        m_btn_back.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            Misc.LoadScene("startscene", SceneTransStyle.FADE);
        });

        m_mstorylist = new List<MetaStory>();
        foreach (MetaStory m in Datacenter.Instance.m_storylist.Values)
        {
            m_mstorylist.Add(m);
        }

        // Sorts by ascending year. List.Sort is not stable, so stories from the same year can come
        // out in any order.
        m_mstorylist.Sort((MetaStory x, MetaStory y) =>
            {
                if (x.Year > y.Year)
                {
                    return 1;
                }
                else if (x.Year < y.Year)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            });

        //bind UIs
        bool has_custom_hero = !(Datacenter.Instance.m_custom_dataheros.Count == 0);
        m_tg_cusGroupEn.onValueChanged.AddListener((bool arg0) =>
        {
             // Counts cities with group id 0, i.e. cities without an owner, in the story that
             // SetDefaultSelect loaded last.
             bool has_empty_city = !(Datacenter.Instance.GetCityByFilter(new Datacenter.CityFilter((city)=>
                {
                    return (city.m_groupid == 0);
                } )).Count == 0);

            // The toggle is refused when there is no free city or no custom hero: a message
            // appears and the toggle is switched back off. Only when both exist is the value
            // written to the config.
            if(!has_empty_city)
            {
                m_uisysinfo.ShowSysInfo("本劇本沒有可用的空城",2);
                m_tg_cusGroupEn.isOn = false;
                
            }
            else
            if (! has_custom_hero)
            {
                m_uisysinfo.ShowSysInfo("沒有自定武將",2);
                m_tg_cusGroupEn.isOn = false;
            }
            else
            {
                Datacenter.Instance.m_storycfg.m_cusgroup_enable = arg0;
            }
            
        });

        m_groupinfo.gameObject.SetActive(false);
    }

    void Start()
    {
        // The page count rounds up: 9 stories give 9 / 4 = 2 with remainder 1, so 3 pages.
        int mod = m_mstorylist.Count % 4;
        m_maxpage = m_mstorylist.Count / 4;
        if (mod > 0)
        {
            m_maxpage++;
        }

        m_page = 1;
        LoadStoryList(m_page);

        m_btn_ok.gameObject.SetActive(false);

        // Cleared here and set again right away by SetDefaultSelect(0).
        Misc.m_story_idx = string.Empty;
        SetDefaultSelect(0);
    }



    void LoadStoryList(int page)
    {
        m_text_pages.text = String.Format("{0} / {1}", page, m_maxpage);

        for (int i = 0; i < 4; i++)
        {

            // Maps button i on a page to the sorted list, e.g. page 3, button 1 gives 9. Slots
            // past the end show placeholder text and have their button disabled.
            int idx = (page - 1) * 4 + i;
            Text txt = m_btn_story[i].GetComponentInChildren<Text>();
            if (idx < m_mstorylist.Count)
            {
                m_btn_story[i].enabled = true;
                MetaStory m = m_mstorylist[idx];
                txt.text = String.Format("{0,3}年 {1,2}月 {2,-4}",m.Year,m.Month, m.Title);
            }
           
            else
            {
                txt.text = String.Format("???年 ??月 ?????");
                m_btn_story[i].enabled = false;
            }
            
        }

    }
    public void OnBtnLeft()
    {
        if (m_page > 1)
        {
            m_page--;
            LoadStoryList(m_page);
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            SetDefaultSelect(0);
        }
    }
    public void OnBtnRight()
    {
        if (m_page < m_maxpage)
        {
            m_page++;
            LoadStoryList(m_page);
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            SetDefaultSelect(0);
        }
    }
    public void OnBtnStory(int idx)
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0);
        SetDefaultSelect(idx);

    }

    void SetDefaultSelect(int idx)
    {
        int gidx = (m_page - 1) * 4 + idx;
        // An index past the end is clamped to the last story.
        if (gidx >= m_mstorylist.Count)
        {
            gidx = m_mstorylist.Count - 1;
        }
        
        foreach (Button b in m_btn_story)
        {
            b.GetComponentInChildren<ui_text_gradient>().enabled = false;
        }

        Misc.m_story_idx = m_mstorylist[gidx].Index;

        m_btn_story[idx].GetComponentInChildren<ui_text_gradient>().enabled = true;
        m_btn_ok.gameObject.SetActive(true);
        MetaStory story = m_mstorylist[gidx];
        m_text_storycontent.text = story.Content;
        // The text is resized to its preferred height so the scroll rect can reach all of it, then
        // the view jumps to the top.
        m_text_storycontent.rectTransform.sizeDelta = new Vector2(m_text_storycontent.rectTransform.sizeDelta.x, m_text_storycontent.preferredHeight);
        m_sr.verticalNormalizedPosition = 1.0f;

        // Picking another story drops any custom-group choice and reloads that story's data, which
        // the toggle's empty-city check reads.
        Datacenter.Instance.m_storycfg.m_cusgroup_enable = false;
        Datacenter.Instance.Retrieve(Misc.m_story_idx, true);

        m_tg_cusGroupEn.isOn = false;
    }

}
