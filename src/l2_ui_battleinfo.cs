/*
 * Drives the battle screen's info panel: city name, days left, weather and wind icons, the
 * selected army's hero and formation stats, the terrain of a grid, and an animated start-of-battle
 * banner. Hero and formation data come from Datacenter.Instance, and terrain comes from
 * l2_battle_map.Instance. Every three seconds a repeating timer swaps the soldier and grain texts
 * with the side images. ShowArmyInfo keeps the hero it shows so that OnClick can open the hero
 * detail panel. CloseStartBattle relies on the outline that ShowStartBattle caches, so
 * ShowStartBattle must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class l2_ui_battleinfo : MonoBehaviour
{
    /// <summary>
    /// Set only by ShowArmyInfo. It is null when no army is shown, and then OnClick does nothing.
    /// </summary>
    DataHero m_hero;
    public Text m_cityname;
    public Text m_remain_time;
    public Image m_weather;
    public Image m_winddir;

    public Image m_image_attacker;
    public Image m_image_defender;
    public Text m_text_attacker_shibing;
    public Text m_text_defender_shibing;

    public ui_headimg m_heroimage;
    public Text m_heroname;
    public Text m_shibing;
    public Text m_wu;
    public Text m_xunlian;
    public Text m_shiqi;
    public Text m_zhenxing;
    public Text m_gongji;
    public Text m_fangyu;
    public Text m_gonggong;
    public Text m_gongfang;
    public Text m_jidong;
    public Text m_shecheng;
    public Image m_hasweapon;
    
    public Image m_terrianimage;
    /// <summary>
    /// Indexed by the L2Terrian value cast to int, so the array order must follow the enum order.
    /// </summary>
    public Sprite[] m_terriansprites;
    public Text m_terrian;
    
    public Image m_weatherimage;
    /// <summary>
    /// Indexed by the WEATHER value minus one, so a weather of 1 reads element 0.
    /// </summary>
    public Sprite[] m_weathersprites;
    public Image m_windimage;
    /// <summary>
    /// Indexed by the WIND_DIR value cast to int, with no offset.
    /// </summary>
    public Sprite[] m_windsprites;


    public l1_ui_heroinfo m_uiherolifo;

    public Image m_uistartbattle;
    public Image m_uisysinfo;

    public Color ColorDisable;
    public Color ColorEnable;

    /// <summary>
    /// Both are filled by ShowStartBattle and then read by the tween callback and by
    /// CloseStartBattle.
    /// </summary>
    Text m_startbattle_txt;
    Outline m_startbattle_ol;

    void Start()
    {
        // The first call flips the display at once. The repeating call then flips it again after
        // one second and every three seconds after that.
        OnShibingInfoTimeout();
        // Invoke finds the method by its name string, so renaming OnShibingInfoTimeout breaks this
        // call and the CancelInvoke in OnDestroy.
        InvokeRepeating("OnShibingInfoTimeout", 1.0f, 3.0f);
    }

    void OnDestroy()
    {
        CancelInvoke("OnShibingInfoTimeout");
    }

    void OnShibingInfoTimeout()
    {
        // The attacker text alone decides the state, and all four objects are then set to the
        // opposite.
        if (m_text_attacker_shibing.IsActive())
        {
            m_text_attacker_shibing.gameObject.SetActive(false);
            m_text_defender_shibing.gameObject.SetActive(false);
            m_image_attacker.gameObject.SetActive(true);
            m_image_defender.gameObject.SetActive(true);
        }
        else
        {
            m_text_attacker_shibing.gameObject.SetActive(true);
            m_text_defender_shibing.gameObject.SetActive(true);
            m_image_attacker.gameObject.SetActive(false);
            m_image_defender.gameObject.SetActive(false);
        }
    }
    public void OnClick()
    {
        if (m_hero != null)
        {
            m_uiherolifo.Show(m_hero);
        }
    }

    public void ShowTitleInfo(DataBattle databattle)
    {
        m_cityname.text = Datacenter.Instance.GetDataCity(databattle.m_defend_city.m_id).m_name;
    }

    /// <summary>
    /// A null army clears every field, blacks out the head image and shows hero id -1.
    /// </summary>
    public void ShowArmyInfo(l2_ui_army army)
    {
        if (army == null)
        {
            m_heroimage.enabled = true;
            m_heroimage.HeroId = -1;
            m_heroimage.Head.color = Color.black;

            m_heroname.text = string.Empty;
            m_shibing.text = string.Empty;
            m_wu.text = string.Empty;
            m_xunlian.text = string.Empty;
            m_shiqi.text = string.Empty;
            m_zhenxing.text = string.Empty;

            m_gongji.text = string.Empty;
            m_fangyu.text = string.Empty;
            m_gonggong.text = string.Empty;
            m_gongfang.text = string.Empty;
            m_jidong.text = string.Empty;
            m_shecheng.text = string.Empty;
            m_hasweapon.gameObject.SetActive(false);

            m_hero = null;
        }
        else
        {
            m_hero = army.m_dataarmy.m_hero;
            m_heroimage.HeroId = army.m_dataarmy.m_hero.m_id;
            m_heroimage.Head.color = Color.white;

            m_heroname.text = army.m_dataarmy.m_hero.m_name_t;
            m_shibing.text = army.m_dataarmy.m_hero.m_shibing.ToString();
            m_wu.text = army.m_dataarmy.m_hero.WU_UI;
            m_xunlian.text = army.m_dataarmy.m_hero.m_xunlian.ToString();
            m_shiqi.text = army.m_dataarmy.m_hero.m_shiqi.ToString();
            
            ZhenxingInfo zhenxingInfo = Datacenter.Instance.GetZhenxingInfo(army.m_dataarmy.m_hero.m_zhenxing);
            // Shows the formation name followed by its type in brackets.
            m_zhenxing.text = string.Format("{0}({1})", Datacenter.Instance.GetZhenxingString(zhenxingInfo.m_zhenxing), Datacenter.Instance.GetZhenxingTypeString(zhenxingInfo.m_type));

            // The six attack, defence, mobility and range strings depend on the army's Group as
            // well as on the formation.
            m_gongji.text = zhenxingInfo.UIGongji(army.Group);
            m_fangyu.text = zhenxingInfo.UIFangyu(army.Group);
            m_gonggong.text = zhenxingInfo.UIGonggong(army.Group);
            m_gongfang.text = zhenxingInfo.UIGongfang(army.Group);
            m_jidong.text = zhenxingInfo.UIJidong(army.Group);
            m_shecheng.text = zhenxingInfo.UIShecheng(army.Group);

            // The weapon icon is shown only when the formation needs a tech item. Its colour tells
            // whether the hero's group already has that tech.
            if (zhenxingInfo.m_need_weapon != TECH_ITEM.NONE)
            {
                m_hasweapon.gameObject.SetActive(true);
                if (m_hero.m_datagroup.HasTech(zhenxingInfo.m_need_weapon))
                {
                    m_hasweapon.color = ColorEnable;
                }
                else
                {
                    m_hasweapon.color = ColorDisable;
                }
            }
            else
            {
                m_hasweapon.gameObject.SetActive(false);
            }

            ShowTerrianInfo(l2_battle_map.Instance.GetTerrian(army.GridXY));
        }

        // Runs in both branches, so a detail panel opened for the previous hero is dismissed.
        m_uiherolifo.Close();
    }

    public void ShowTerrian(GRIDXY xy)
    {
        ShowTerrianInfo(l2_battle_map.Instance.GetTerrian(xy));
    }

    private void ShowTerrianInfo(L2Terrian l2terrian)
    {
        m_terrian.text = Datacenter.Instance.GetTerrianName(l2terrian);
        m_terrianimage.sprite = m_terriansprites[(int)l2terrian];
    }

    public void ShowDaysRemain(int days)
    {
        m_remain_time.text = string.Format("剩餘{0}日", days);
    }

    public void UpdateWeatherInfo(WEATHER weather, WIND_DIR wind_dir)
    {
        // Weather values start at one here, so a weather of 1 uses m_weathersprites[0].
        m_weatherimage.sprite = m_weathersprites[(int)weather - 1];
        m_windimage.sprite = m_windsprites[(int)wind_dir];
    }

    public void ShowStartBattle(string content)
    {
        m_uistartbattle.gameObject.SetActive(true);
        // The Text and its Outline are looked up again on every call and cached for the update
        // callback.
        m_startbattle_txt = m_uistartbattle.GetComponentInChildren<Text>();
        m_startbattle_txt.text = content;
        m_startbattle_ol = m_startbattle_txt.GetComponent<Outline>();

        // iTween moves a value from 250 to 1 over 0.8 seconds with easeOutBack. It calls
        // onShowStartBattleUpdate by name on each step, so the outline's horizontal offset shrinks
        // from 250 to 1.
        Dictionary<object, object> args = new Dictionary<object, object>();
        args.Add("from", 250);
        args.Add("to", 1);
        args.Add("time", 0.8f);
        args.Add("easetype", iTween.EaseType.easeOutBack);
        args.Add("onupdate", "onShowStartBattleUpdate");
        iTween.ValueTo(this.gameObject, args);
    }

    void onShowStartBattleUpdate(float t)
    {
        // Only the x offset is animated, and y stays at -1.
        m_startbattle_ol.effectDistance = new Vector2(t, -1);
    }

    public void CloseStartBattle()
    {
        m_uistartbattle.gameObject.SetActive(false);
        // Uses m_startbattle_ol, which is set only by ShowStartBattle.
        iTween.Stop(m_startbattle_ol.gameObject);
    }

    public void SetShibingInfo(bool attacker, int shibing, bool shibing_backup, int bingliang)
    {
        // For example, 1200 soldiers with backup and 300 grain gives "兵:1200+" on the first line
        // and "糧:300" on the second. Without backup, the "+" is left out.
        string content = string.Format("兵:{0}{1}\n糧:{2}", shibing, shibing_backup?"+":string.Empty, bingliang);
        if (attacker)
        {
            m_text_attacker_shibing.text = content;
        }
        else
        {
            m_text_defender_shibing.text = content;
        }
    }

    /// <summary>
    /// Sets a fixed state instead of flipping: true shows the texts and hides the images, and false
    /// does the reverse.
    /// </summary>
    void ShowShibing(bool b)
    {
        if (b)
        {
            m_image_attacker.gameObject.SetActive(false);
            m_image_defender.gameObject.SetActive(false);
            m_text_attacker_shibing.gameObject.SetActive(true);
            m_text_defender_shibing.gameObject.SetActive(true);
        }
        else
        {
            m_image_attacker.gameObject.SetActive(true);
            m_image_defender.gameObject.SetActive(true);
            m_text_attacker_shibing.gameObject.SetActive(false);
            m_text_defender_shibing.gameObject.SetActive(false);
        }
    }
}
