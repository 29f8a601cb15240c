/*
 * Runs an interactive hero editor as a coroutine on a clone of the given hero, first randomizing
 * the clone's fields when the hero is new. Awake's listeners write widget changes straight into
 * the clone or raise flags, and Open's loop polls those flags each frame. The loop regenerates the
 * chosen part or waits on the face picker or confirm dialog, then calls Refresh to push the clone
 * back into the widgets. On OK the clone is added to Datacenter's custom hero dictionary or copied
 * into the original, and the dictionary is saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_heroeditor : MonoBehaviour {

    public Button m_btn_headchange;
    public Image m_image_head;
    public InputField m_input_name;
    public InputField m_input_age;
    public Dropdown m_dropdown_life;
    public Dropdown m_dropdown_kind;
    public Dropdown m_dropdown_yiqi;
    public Dropdown m_dropdown_yexin;
    public Dropdown m_dropdown_cool;
    public Dropdown m_dropdown_yongmeng;

    public Text m_text_wu;
    public Text m_text_zhi;
    public Text m_text_zheng;
    public Text m_text_mei;
    public Button m_btn_4valuechange;

    public Text[] m_text_skills;
    public Button m_btn_skillchange;

    public Image[] m_image_zhenxing;
    public Button m_btn_zhenxingchange;

    public Button m_btn_ok;
    public Button m_btn_cancel;
    public Button m_btn_delete;

    public ui_selectface m_ui_selectface;

    public ui_confirm m_uiconfirm;
    public Dropdown m_dropdown_city;
    public InputField m_input_appear;
    public Button m_btn_cam;
    public Image m_img_camview;
    public Button m_btn_cam_ok;
    public Button m_btn_cam_back;
    public Button m_btn_cam_change;
    public InputField m_ip_like;

    /// <summary>
    /// Click flags set by the button listeners and consumed by Open's loop, one per iteration in
    /// the order head, four values, skills, formations, delete, cancel, OK.
    /// </summary>
    bool OnHeadChange = false;
    bool On4valueChange = false;
    bool OnSkillChange = false;
    bool OnzhenxingChange = false;
    bool OnOk = false;
    bool OnCancel = false;
    bool OnDelete = false;

    /// <summary>
    /// Working copy edited by every listener; the original changes only when OK is chosen for an
    /// existing custom hero.
    /// </summary>
    DataHero m_hero;

    /// <summary>
    /// An index into this array is the hero's m_city value and also the city dropdown's option
    /// index, since Awake fills the dropdown from it in order.
    /// </summary>
    static string[] m_citys = new string[] { "隨機", "襄平", "北平", "代縣", "晉陽", "南皮", "平原", "鄴", "北海", "濮陽", "陳留",
        "洛陽", "弘農", "長安", "安定", "天水", "西涼", "下邳", "徐州", "許昌", "譙", "汝南", "宛", "新野", "襄陽", "上庸",
        "江夏", "江陵", "武陵", "長沙", "桂陽", "零陵", "壽春", "建業", "吳", "會稽", "廬江", "豫章",
        "漢中", "下弁", "梓潼", "成都", "永安", "江州", "建寧", "雲南" , "廬陵", "鄱陽" };

    /// <summary>
    /// Looks up a city id in m_citys, the same order the dropdown uses.
    /// </summary>
    public static string HeroEditorCity(int cityid)
    {
        return m_citys[cityid];
    }

    void Awake()
    {
        m_btn_cam.gameObject.SetActive(false);
        this.m_dropdown_city.options.Clear();
        foreach (var s in m_citys)
        {
            Dropdown.OptionData op = new Dropdown.OptionData(s);
            this.m_dropdown_city.options.Add(op);
        }
        m_dropdown_city.value = 0; 
        // Each dropdown listener stores the selected option index directly into the matching hero
        // field, so option order must follow that field's value encoding.
        m_dropdown_city.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_city = arg0;
            });
        // Buttons only raise flags; the work happens in Open's polling loop so it can wait on
        // dialogs.
        this.m_btn_headchange.onClick.AddListener(
            ()=>{
                SoundManager.instance.PlayEF(EFFECT.BTN);
                OnHeadChange = true;
            });
        m_btn_cam.onClick.AddListener(
        () =>
        {
        
        }
        );
        this.m_btn_4valuechange.onClick.AddListener(
            () =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                On4valueChange = true;
            });
        this.m_btn_skillchange.onClick.AddListener(
            () =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                OnSkillChange = true;
            });
        this.m_btn_zhenxingchange.onClick.AddListener(
            () =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                OnzhenxingChange = true;
            });
        this.m_dropdown_cool.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_lenjing = arg0;
            });
        this.m_dropdown_kind.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_kind = arg0;
            });
        this.m_dropdown_life.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_life_val = arg0;
            });
        this.m_dropdown_yexin.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_yexin = arg0;
            });
        this.m_dropdown_yiqi.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_yiqi = arg0;
            });
        this.m_dropdown_yongmeng.onValueChanged.AddListener(
            (int arg0) =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                m_hero.m_yongmeng = arg0;
            });
        // Stores the name and re-evaluates CheckHeroValid at once so the OK button appears or
        // hides as the user types.
        this.m_input_name.onValueChanged.AddListener(
            (string arg0) =>
            {
                m_hero.m_name_t = arg0;
                if (CheckHeroValid())
                {
                    m_btn_ok.gameObject.SetActive(true);
                }
                else
                    m_btn_ok.gameObject.SetActive(false);
            });
        // Caps the name at four characters when editing ends, so a six-character entry keeps its
        // first four. Assigning the input text triggers onValueChanged, which stores the name and
        // re-checks validity.
        this.m_input_name.onEndEdit.AddListener(
            (string arg0) =>
            {
                if (arg0.Length > 4)
                {
                    arg0 = arg0.Substring(0, 4);
                    m_hero.m_name_t = arg0;
                    m_input_name.text = arg0;
                }
            });
        // Empty text leaves m_birth unchanged, but CheckHeroValid then fails because it tests the
        // input text, so OK stays hidden.
        this.m_input_age.onValueChanged.AddListener(
            (string arg0) =>
            {
                if (!string.IsNullOrEmpty(arg0))
                    m_hero.m_birth = System.Convert.ToInt32(arg0);
                if (CheckHeroValid())
                    m_btn_ok.gameObject.SetActive(true);
                else
                    m_btn_ok.gameObject.SetActive(false);
            });
        this.m_input_appear.onValueChanged.AddListener(
            (string arg0) =>
            {
                if (!string.IsNullOrEmpty(arg0))
                    m_hero.m_year_appear = System.Convert.ToInt32(arg0);
                if (CheckHeroValid())
                    m_btn_ok.gameObject.SetActive(true);
                else
                    m_btn_ok.gameObject.SetActive(false);
            });
        // Applied only when editing ends; an empty field resets m_like to 75.
        this.m_ip_like.onEndEdit.AddListener(
            (string n) =>
            {
                if (string.IsNullOrEmpty(n))
                {
                    m_hero.m_like = 75;
                }
                else
                    m_hero.m_like = int.Parse(n);
            });
        this.m_btn_ok.onClick.AddListener(
            () =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                OnOk = true;
            });
        this.m_btn_cancel.onClick.AddListener(
            () =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                OnCancel = true;
            });
        this.m_btn_delete.onClick.AddListener(
            () =>
            {
                SoundManager.instance.PlayEF(EFFECT.BTN);
                OnDelete = true;
            });
    }

    /// <summary>
    /// Runs until OK, a confirmed cancel or a confirmed delete; edits go to a clone so cancelling
    /// leaves org_hero untouched.
    /// </summary>
    public IEnumerator Open(DataHero org_hero)
    {
        m_hero = org_hero.Clone();
        gameObject.SetActive(true);
        m_img_camview.gameObject.SetActive(false);
        // A hero already in the custom dictionary is being edited and can be deleted. Any other
        // hero is treated as new and gets a random face from 0 to 499 plus freshly generated
        // stats, skills, formations and common fields.
        if (Datacenter.Instance.m_custom_dataheros.ContainsKey(m_hero.m_id))
        {
            m_btn_delete.gameObject.SetActive(true);
        }
        else
        {
            m_btn_delete.gameObject.SetActive(false);
            m_hero.m_faceid = Random.Range(0, 500);
            Gen4Value(m_hero);
            GenSkill(m_hero);
            GenZhenxing(m_hero);
            GenCommon(m_hero);
        }
        Refresh(m_hero);
        // Clears flags left from an earlier session so stale clicks are not acted on in the first
        // iteration.
        OnHeadChange = false;
        On4valueChange = false;
        OnSkillChange = false;
        OnzhenxingChange = false;
        OnOk = false;
        OnCancel = false;
        OnDelete = false;
        while (true)
        {
            // Re-checked every iteration so the OK button tracks edits made through any widget.
            if (CheckHeroValid())
                m_btn_ok.gameObject.SetActive(true);
            else
                m_btn_ok.gameObject.SetActive(false);
            if (OnHeadChange)
            {
                m_ui_selectface.Open();
                // Waits frame by frame until the face picker reports a pick or a cancel; only a
                // pick changes the face.
                while (!m_ui_selectface.OnFaceClicked && !m_ui_selectface.OnCancelClicked)
                    yield return 1;
                if (m_ui_selectface.OnFaceClicked)
                {
                    m_hero.m_faceid = m_ui_selectface.SelectedFaceId;
                    Refresh(m_hero);
                }
                OnHeadChange = false;
            }
            else if (On4valueChange)
            {
                Gen4Value(m_hero);
                Refresh(m_hero);
                On4valueChange = false;
            }
            else if (OnSkillChange)
            {
                GenSkill(m_hero);
                Refresh(m_hero);
                OnSkillChange = false;
            }
            else if (OnzhenxingChange)
            {
                GenZhenxing(m_hero);
                Refresh(m_hero);
                OnzhenxingChange = false;
            }
            else if (OnDelete)
            {
                // Cleared before the dialog so a No answer returns to the loop without prompting
                // again.
                OnDelete = false;
                m_uiconfirm.Show("確定要刪除" + m_hero.ToColorStr(true) + "嗎?");
                while (!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
                    yield return 1;
                if (m_uiconfirm.YesClicked)
                {
                    Close();
                    // The clone's id matches a dictionary key because the delete button is only
                    // shown when m_hero.m_id was found there.
                    Datacenter.Instance.m_custom_dataheros.Remove(m_hero.m_id);
                    Datacenter.Instance.SaveCustomHero();
                    m_hero = null;
                    yield break;
                }
            }
            else if (OnCancel)
            {
                OnCancel = false;
                m_uiconfirm.Show("確定要放棄嗎?");
                while (!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
                    yield return 1;
                if (m_uiconfirm.YesClicked)
                {
                    Close();
                    yield break;
                }
            }
            else if (OnOk)
            {
                OnOk = false;
                Close();
                // A new hero's clone itself becomes the dictionary entry; for an existing one the
                // edited values are copied into org_hero.
                if (!Datacenter.Instance.m_custom_dataheros.ContainsKey(m_hero.m_id))
                {
                    Datacenter.Instance.m_custom_dataheros.Add(m_hero.m_id, m_hero);
                }
                else
                {
                    org_hero.Copy(m_hero);
                }
                Datacenter.Instance.SaveCustomHero();
                yield break;
            }
            else
                yield return 1;
        }
    }
    /// <summary>
    /// Returns the position of the lowest set bit among the low twelve bits, which is the
    /// formation's icon index. For example, a value of 8 gives 3, and a value with none of those
    /// bits set gives -1.
    /// </summary>
    private int ZhenxingToIdx(ZHENXING zx)
    {
        int b = 1;
        for (int ii = 0; ii < 12; ++ii)
        {
            if ((b << ii & (int)zx) != 0)
            {
                return ii;
            }
        }
        return -1;
    }
    public void Close()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
        m_ui_selectface.Close();
        m_uiconfirm.Close();
    }

    /// <summary>
    /// Valid means a non-empty name without spaces or question marks, plus non-empty age and
    /// appearance inputs; it tests the input texts, not the stored numbers.
    /// </summary>
    bool CheckHeroValid()
    {
        if (string.IsNullOrEmpty(m_hero.m_name_t) || m_hero.m_name_t.Contains(" ") || m_hero.m_name_t.Contains("?")
            || string.IsNullOrEmpty(m_input_age.text) || string.IsNullOrEmpty(m_input_appear.text))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so birth is 18 to 40, m_yongming
    /// 800 to 1199 and m_like 0 to 149.
    /// </summary>
    void GenCommon(DataHero hero)
    {
        hero.m_name_t = "新武將";
        hero.m_birth = Random.Range(18, 41);
        hero.m_life_val = Random.Range(0, 8);
        hero.m_kind = Random.Range(0, 4);
        hero.m_yiqi = Random.Range(0, 16);
        hero.m_yexin = Random.Range(0, 16);
        hero.m_lenjing = Random.Range(0, 8);
        hero.m_yongmeng = Random.Range(0, 16);
        hero.m_yongming = Random.Range(800, 1200);
        hero.m_like = Random.Range(0, 150);
    }

    /// <summary>
    /// Each base value is drawn below a random cap. The inner call gives 90 to 99 and the outer
    /// call 5 up to one less than that; a cap of 93 yields 5 to 92, so the overall range is 5 to
    /// 98.
    /// </summary>
    void Gen4Value(DataHero hero)
    {
        hero.WU_base = Random.Range(5, Random.Range(90, 100));
        hero.Zhi_base = Random.Range(5, Random.Range(90, 100));
        hero.Zheng_base = Random.Range(5, Random.Range(90, 100));
        hero.Mei_base = Random.Range(5, Random.Range(90, 100));
    }

    /// <summary>
    /// Draws six distinct skills from enum values 1 to 32 by removing each pick from the pool;
    /// Refresh reads exactly six entries, which this provides.
    /// </summary>
    void GenSkill(DataHero hero)
    {
        List<SKILL> allskill = new List<SKILL>();
        for (int ii = 1; ii < 33; ++ii)
        {
            allskill.Add((SKILL)ii);
        }
        hero.m_skills.Clear();
        for (int ii = 0; ii < 6; ++ii)
        {
            var o = Random.Range(0, allskill.Count);
            hero.m_skills.Add(allskill[o]);
            allskill.RemoveAt(o);
        }
        // m_grow is 0 to 6; experience comes from Datacenter for level 2 at that growth and is
        // clamped into 0 to DataHero.ExpMax.
        hero.m_grow = Random.Range(0, 7);
        hero.m_skill_valid = 2;
        hero.m_exp = Datacenter.Instance.GetExpByLevel(hero.m_skill_valid, hero.m_grow);
        hero.m_exp = Mathf.Clamp(hero.m_exp, 0, DataHero.ExpMax);
    }

    void GenZhenxing(DataHero hero)
    {
        List<ZHENXING> allzhenxing = new List<ZHENXING>();
        allzhenxing.Add(ZHENXING.CHANGSHE);
        allzhenxing.Add(ZHENXING.FANGYUAN);
        allzhenxing.Add(ZHENXING.FENGSHI);
        allzhenxing.Add(ZHENXING.GOUXING);
        allzhenxing.Add(ZHENXING.HEYI);
        allzhenxing.Add(ZHENXING.HENGE);
        allzhenxing.Add(ZHENXING.JIXING);
        allzhenxing.Add(ZHENXING.SHUIZHEN);
        allzhenxing.Add(ZHENXING.YANXING);
        allzhenxing.Add(ZHENXING.YANYUE);
        allzhenxing.Add(ZHENXING.YULIN);
        allzhenxing.Add(ZHENXING.ZHUIXING);
        // Clears all formation bits so only the two distinct picks below remain enabled;
        // m_zhenxing ends as the second pick.
        hero.m_zhengbits = 0;
        for (int ii = 0; ii < 2; ++ii)
        {
            int v = Random.Range(0, allzhenxing.Count);
            hero.SetZhenxingAvalid(allzhenxing[v]);
            hero.m_zhenxing = allzhenxing[v];
            allzhenxing.RemoveAt(v);
        }
    }

    /// <summary>
    /// Pushes every hero field into the widgets. Setting input text and dropdown values can fire
    /// their change listeners, which write the same values back into m_hero.
    /// </summary>
    void Refresh(DataHero hero)
    {
        m_image_head.sprite = Datacenter.Instance.GetFaceImage(hero.m_faceid);
        this.m_input_name.text = hero.m_name_t;
        m_input_age.text = hero.m_birth.ToString();
        m_input_appear.text = hero.m_year_appear.ToString();
        m_dropdown_life.value = hero.m_life_val;
        m_dropdown_kind.value = hero.m_kind;
        m_ip_like.text = hero.m_like.ToString();
        m_dropdown_yiqi.value = hero.m_yiqi;
        m_dropdown_yexin.value = hero.m_yexin;
        m_dropdown_cool.value = hero.m_lenjing;
        m_dropdown_yongmeng.value = hero.m_yongmeng;
        m_dropdown_city.value = hero.m_city;
        m_text_wu.text = hero.WU_base.ToString();
        m_text_zhi.text = hero.Zhi_base.ToString();
        m_text_zheng.text = hero.Zheng_base.ToString();
        m_text_mei.text = hero.Mei_base.ToString();
        for (int ii = 0; ii < 6; ++ii)
        {
            m_text_skills[ii].text = Datacenter.Instance.GetSkillString(hero.m_skills[ii]);
        }
        // Dims every formation icon with a translucent tint, then turns white each formation
        // returned by GetZhenxingAvalied, located through ZhenxingToIdx.
        foreach (var zx in m_image_zhenxing)
        {
            zx.color = new Color32(43, 129, 141, 128);
        }
        var valied = hero.GetZhenxingAvalied(null);
        foreach (var zx in valied)
        {
            int index = ZhenxingToIdx(zx);
            m_image_zhenxing[index].color = Color.white;
        }
        OnzhenxingChange = false;
    }
}
