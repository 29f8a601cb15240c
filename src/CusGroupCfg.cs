/*
 * Runs the custom-group setup screen as one coroutine. It collects the cities with group id 0 and
 * all custom heroes, fills the master and city dropdowns, and writes every choice straight into
 * Datacenter.Instance.m_storycfg. It then polls, once per frame, the flags set by the button
 * listeners. The hero button opens a multi-select list, while OK stores the chosen hero ids plus
 * the master and loads "selectgroup". Cancel stops the coroutine and returns to "selectstory".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CusGroupCfg : MonoBehaviour {
    public Button m_btn_ok;
    public Button m_btn_cancel;
    public Dropdown m_dp_master;
    public Dropdown m_dp_city;
    public Button m_btn_heros;
    public ui_listv2 m_uilistv2;
	// Use this for initialization
	void Awake () {
        // The hero list stays hidden until the hero button is pressed.
        m_uilistv2.Close();
        m_btn_cancel.onClick.AddListener(()=>
        {
            // Stopping the coroutine first keeps the polling loop from acting while the scene
            // changes.
            StopAllCoroutines();
            Misc.LoadScene("selectstory",SceneTransStyle.FADE);
        });
        StartCoroutine(GroupCfg());
	}

    IEnumerator GroupCfg()
    {
        DataHero CusMaster = null;
        DataCity CusCity = null;
        // The click listeners only set these captured flags, and the loop below consumes them on
        // its next pass.
        bool OnSelectHero = false;
        bool OnOk = false;
        m_btn_heros.onClick.AddListener(() => { OnSelectHero = true; });
        m_btn_ok.onClick.AddListener(() => { OnOk = true; });

        List<DataCity> citylist = Datacenter.Instance.GetCityByFilter(new Datacenter.CityFilter((DataCity city) =>
        {
            return city.m_groupid == 0;
        }));

        List<DataHero> herolist = new List<DataHero>(Datacenter.Instance.m_custom_dataheros.Values);

        // 输入过滤:来自模板获取的空城，和自定义的英雄表
        if(citylist.Count == 0)
        {
            Debug.LogError("no empty city");
            yield break;
        }
        if(herolist.Count == 0)
        {
            Debug.LogError("no custom heros");
            yield break;
        }


        // All custom heroes start selected, and the caption shows their count followed by a suffix
        // character, for example "12員".
        List<DataHero> select_herolist = new List<DataHero>(herolist);
        m_btn_heros.GetComponentInChildren<Text>().text = select_herolist.Count.ToString()+"員";


        // 加载到UI
        m_dp_master.options.Clear();
        foreach(var hero in herolist)
        {
            m_dp_master.options.Add(new Dropdown.OptionData(hero.m_name_t));
        }
        m_dp_master.onValueChanged.AddListener((arg0) => {
            CusMaster = herolist[arg0];
            Datacenter.Instance.m_storycfg.m_masterid = CusMaster.m_id;
        });
        // The first entries are applied by hand because setting value to 0 on a dropdown already
        // at 0 does not raise onValueChanged.
        m_dp_master.value = 0;
        m_dp_master.captionText.text = herolist[0].m_name_t;
        CusMaster = herolist[0];
        Datacenter.Instance.m_storycfg.m_masterid = herolist[0].m_id;


        m_dp_city.options.Clear();
        foreach (var city in citylist)
        {
            m_dp_city.options.Add(new Dropdown.OptionData(city.m_name));
        }
        m_dp_city.onValueChanged.AddListener((arg0) => {
            CusCity = citylist[arg0];
            Datacenter.Instance.m_storycfg.m_start_city = CusCity.m_id;
        });
        m_dp_city.value = 0;
        m_dp_city.captionText.text = citylist[0].m_name;
        CusCity = citylist[0];
        Datacenter.Instance.m_storycfg.m_start_city = citylist[0].m_id;

        while (true)
        {
            if(OnSelectHero)
            {
                OnSelectHero = false;

                // The list is built from a copy of herolist, so the returned cell indices map
                // directly onto hero_prepare.
                List<DataHero> hero_prepare = new List<DataHero>(herolist);
                listv2_celllist hl = listv2_celllist.FromEditHerolist(hero_prepare);
                m_uilistv2.Show(hl, 0, hero_prepare.Count,false);

                // Heroes already in the selection are pre-marked by their index in hero_prepare.
                List<int> selected_idx = new List<int>();
                for(var i = 0; i < hero_prepare.Count;++i)
                {
                    if(select_herolist.Contains(hero_prepare[i]))
                    {
                        selected_idx.Add(i);
                    }
                }
                m_uilistv2.SetSelectedCell(selected_idx);

                while(!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                {
                    // Waits frame by frame until the list reports Yes or No.
                    yield return 1;
                }

                // Yes replaces the selection with the marked cells, while No leaves the previous
                // selection as it was.
                if(m_uilistv2.YesClicked)
                {
                    select_herolist.Clear();
                    foreach(var idx in m_uilistv2.SelectedCell)
                    {
                        select_herolist.Add(hero_prepare[idx]);
                    }
                    m_btn_heros.GetComponentInChildren<Text>().text = select_herolist.Count.ToString() + "員";
                }
                else if(m_uilistv2.NoClicked)
                {
                }
            }
            else if(OnOk)
            {
                foreach(var hero in select_herolist)
                {
                    // Ids are appended to m_cusheroid without clearing it first.
                    Datacenter.Instance.m_storycfg.m_cusheroid.Add(hero.m_id);
                }
                // The master is added only if it was not among the selected heroes, so it appears
                // once.
                if(!Datacenter.Instance.m_storycfg.m_cusheroid.Contains(CusMaster.m_id))
                {
                    Datacenter.Instance.m_storycfg.m_cusheroid.Add(CusMaster.m_id);
                }

                Misc.LoadScene("selectgroup", SceneTransStyle.FADE);
                yield break;
            }
            yield return 1;
        }
    }
}
