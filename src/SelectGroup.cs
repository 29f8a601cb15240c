using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Lets the player pick one or more ruling factions, up to m_max_select_group, for the current
/// scenario, showing each faction's cities on the map.
/// </summary>
public class SelectGroup : MonoBehaviour {

    public Button m_btn_ok,m_btn_back;
    public GridLayoutGroup m_grid;
    public Button m_group_cell;
    public ScrollRect m_map_scroll;
    public l1_ui_map m_l1_map;
    public ui_groupinfo m_groupinfo;

    private int m_max_select_group = 4;
    List<int> m_selectedgroup;
    void Awake()
    {

        Application.targetFrameRate = 30;
        m_btn_ok.gameObject.SetActive(true);
        m_btn_back.gameObject.SetActive(true);

        m_btn_ok.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            l1_logic.m_interrupt = L1_INTERRUPT.NONE;
            // The first group selected becomes the main PlayerGroup; OK is only interactable after
            // a selection, so the list is not empty here.
            Datacenter.Instance.PlayerGroups = m_selectedgroup;

            foreach(int groupid in m_selectedgroup)
            {
                DataGroup group = Datacenter.Instance.GetDataGroup(groupid);
                group.m_isplayer = true;
            }

            Datacenter.Instance.PlayerGroup = m_selectedgroup[0];

            Misc.LoadScene("storycfg",SceneTransStyle.FADE);
            
        });

        m_btn_back.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            Datacenter.Instance.PlayerGroup = 0;
            Misc.LoadScene("selectstory",SceneTransStyle.FADE);
        });

        m_selectedgroup = new List<int>();
    }

	// Use this for initialization
	void Start () 
    {
        // The story is retrieved before the groups are listed, since the list and map read it.
        Datacenter.Instance.Retrieve(Misc.m_story_idx, true);
        
        LoadGroupList();

        m_l1_map.Scrolling(new Vector2(0.6f, 0.7f));
	}

    void LoadGroupList()
    {
        GameObject defaultselect = null;

        // Clears the colour and master name of every city first, so cities owned by no group do
        // not keep markings from before.
        foreach (DataCity city in Datacenter.Instance.GetCityByFilter(null))
        {
            m_l1_map.SetCityColor(city.m_id, Color.white);
            m_l1_map.SetCityMastername(city.m_id, string.Empty);
        }


        foreach (MetaGroup group in Datacenter.Instance.m_metagroup.Values)
        {
            GameObject go = PerfabManager.Load("perfabs/common/Button_group_cell");
            // The group id is kept in the object's name and read back with int.Parse in
            // OnGroupSelected.
            go.name = group.m_groupid.ToString();
            if (defaultselect == null)
            {
                defaultselect = go;
            }
            Text masterName = go.GetComponentInChildren<Text>();
            masterName.text = Datacenter.Instance.GetDataHero(group.m_masterid).m_name_t;
            go.GetComponentInChildren<Image>().color = group.m_color;
            go.transform.SetParent(m_grid.transform, true);
            go.transform.localScale = Vector3.one;
            Button btn = go.GetComponent<Button>();
            
            btn.onClick.AddListener(() =>
            {
                OnGroupSelected(go);
            });

            DataHero master = Datacenter.Instance.GetDataHero(group.m_masterid);

            foreach (DataCity city in group.m_cities)
            {
                m_l1_map.SetCityColor(city.m_id, group.m_color);
                // The city shows only the first character of the ruler's name, so the name must
                // not be empty.
                m_l1_map.SetCityMastername(city.m_id, master.m_name_t.Substring(0, 1));
                m_l1_map.SetCityShibing(city.m_id, city.GetShibing(true));
            }

        }
        m_grid.CalculateLayoutInputVertical();
        RectTransform grt = (RectTransform)m_grid.transform;
        // Sets the grid height to one cell per group, e.g. 12 groups with a cell height of 80 give
        // 960.
        grt.sizeDelta = new Vector2(grt.rect.size.x, Datacenter.Instance.m_metagroup.Values.Count * m_grid.cellSize.y);

        m_btn_ok.interactable = false;
    }
    void SetDefaultSelected(GameObject sender)
    {
        OnGroupSelected(sender);
    }
    /// <summary>
    /// Toggles a group in or out of the selection. The last selected group cannot be removed, so at
    /// least one group always stays selected.
    /// </summary>
    public void OnGroupSelected(GameObject sender)
    {
        m_btn_ok.interactable = true;
        SoundManager.instance.PlayEF(EFFECT.BTN, 0);
        int groupid = int.Parse(sender.name);
        if (m_selectedgroup.Contains(groupid))
        {
            if (m_selectedgroup.Count > 1)
            {
                //selected, so reverse it
                Text someone = sender.GetComponentInChildren<Text>();
                someone.color = Color.white;
                m_selectedgroup.Remove(groupid);

                // After a removal the info panel shows the first remaining group instead of the
                // one removed.
                groupid = m_selectedgroup[0];

                sender.GetComponentInChildren<Toggle>().isOn = false;
            }

        }
        else
        {
            // With a limit above one, clicks add groups until the limit is reached and further
            // clicks do nothing; with a limit of one, the new click replaces the current choice.
            if (m_max_select_group > 1)
            {
                if (m_selectedgroup.Count < m_max_select_group)
                {
                    Text someone = sender.GetComponentInChildren<Text>();
                    someone.color = Color.red;
                    m_selectedgroup.Add(groupid);
                    sender.GetComponentInChildren<Toggle>().isOn = true;
                }
                else
                {
                }
            }
            else
            {
                  //clear all
                Text[] groupcells = m_grid.GetComponentsInChildren<Text>();

                foreach (Text anothercell in groupcells)
                {
                    anothercell.color = Color.white;
                }

                Toggle[] toggles = m_grid.GetComponentsInChildren<Toggle>();

                foreach (Toggle to in toggles)
                {
                     to.isOn = false;  
                }

                Text tx = sender.GetComponentInChildren<Text>();
                tx.color = Color.red;
                sender.GetComponentInChildren<Toggle>().isOn = true;
                
                m_selectedgroup.Clear();
                m_selectedgroup.Add(groupid);
            }
        }
        Datacenter.Instance.PlayerGroup = 0;
        
        //refresh the info
        MetaGroup mgroup = Datacenter.Instance.m_metagroup[groupid];

        m_groupinfo.m_head.HeroId = mgroup.m_masterid;

        DataHero master = Datacenter.Instance.GetDataHero(mgroup.m_masterid);
        m_groupinfo.m_groupname.text = master.m_name_t;
        m_groupinfo.m_chanmou.text = string.Empty ;
        if(mgroup.m_junshi!= -1)
        m_groupinfo.m_chanmou.text = Datacenter.Instance.GetDataHero(mgroup.m_junshi).m_name_t;
        m_groupinfo.m_mingsheng.text = mgroup.m_shengwang.ToString();
        m_groupinfo.m_jin.text = mgroup.m_jin.ToString();
        m_groupinfo.m_mi.text = mgroup.m_liang.ToString();
        m_groupinfo.m_shibing.text = mgroup.m_shibing.ToString();
        m_groupinfo.m_heronum.text = mgroup.m_heronum.ToString();
        m_groupinfo.m_citynum.text = mgroup.m_cities.Count.ToString();
        
        m_groupinfo.m_flag.color = mgroup.m_color;

        DataCity mastercity = Datacenter.Instance.GetDataCity(master.m_city);

        m_l1_map.ScrollingToCity(mastercity.m_id);

        // Stops the flashing on every group's cities before the selected group's cities start
        // flashing.
        foreach (MetaGroup fg in Datacenter.Instance.m_metagroup.Values)
        {
            foreach (DataCity city in fg.m_cities)
            {
                m_l1_map.SetCityFlash(city.m_id, false);
            }
        }

        foreach (DataCity city in mgroup.m_cities)
        {
            m_l1_map.SetCityFlash(city.m_id, true);
        }


        if (m_selectedgroup.Count > 0)
        {
            m_btn_ok.gameObject.SetActive(true);
        }
        else
        {
            m_btn_ok.gameObject.SetActive(false);
        }
    }
}
