/*
 * Fills a popup panel with one army's hero portrait, name, owner, formation with its type, stats,
 * six skill names, soldier and wounded counts, all looked up through Datacenter, and hides it
 * again three seconds after the latest Show call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_mp_armyinfo : MonoBehaviour {
    public Image m_image_head;
    public Text m_text_name;
    public Text m_text_owner;
    public Text m_text_zhenxingname;
    public Text m_text_wu;
    public Text m_text_zhi;
    public Text m_text_tili;
    public Text m_text_qili;
    public Text[] m_text_skills;
    public Text m_text_shibing;
    public Text m_text_shangbing;

    public void Show(DataArmy darmy)
    {
        gameObject.SetActive(true);
        m_image_head.sprite = Datacenter.Instance.GetHeroImage(darmy.m_hero.m_id);
        m_text_name.text = darmy.m_hero.m_name_t;
        m_text_owner.text = darmy.m_player.m_nickname;
        ZhenxingInfo info_zh = Datacenter.Instance.GetZhenxingInfo(darmy.m_hero.m_zhenxing);
        m_text_zhenxingname.text = string.Format("{0}({1})", Datacenter.Instance.GetZhenxingString(darmy.m_hero.m_zhenxing), 
                                                 Datacenter.Instance.GetZhenxingTypeString(info_zh.m_type));
        m_text_wu.text = darmy.m_hero.WU_UI;
        m_text_zhi.text = darmy.m_hero.ZHI_UI;
        m_text_tili.text = darmy.m_hero.m_tili.ToString();
        m_text_qili.text = darmy.m_hero.m_qili.ToString();
        // Exactly six skill slots are read, so m_text_skills and the hero's m_skills must each
        // hold at least six entries.
        for (int i = 0; i < 6; i++)
        {
            m_text_skills[i].text = Datacenter.Instance.GetSkillString(darmy.m_hero.m_skills[i]);
        }
        m_text_shibing.text = darmy.m_hero.m_shibing.ToString();
        m_text_shangbing.text = darmy.m_shangbing.ToString();

        // Cancelling a pending Close before scheduling a new one restarts the three-second timer,
        // so repeated Show calls keep the panel open.
        if (IsInvoking("Close"))
            CancelInvoke("Close");
        Invoke("Close", 3f);
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
