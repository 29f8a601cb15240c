/*
 * Story setup screen. Start fills the toggles and the difficulty slider from the shared story
 * config. OK copies them back and enters the map, and Back returns to mode selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryCfg : MonoBehaviour
{
    public Button m_btn_ok;
    public Button m_btn_back;

    public Toggle m_tg_life;
    public Toggle m_tg_battle_dead;
    public Toggle m_tg_family_rel;
    public Toggle m_tg_like_rel;
    public Toggle m_tg_customheroen;
    public Slider m_sd_difficult; 
    public Toggle m_tg_zoc;

    void Awake()
    {
        m_btn_ok.gameObject.SetActive(true);
        m_btn_back.gameObject.SetActive(true);

        m_btn_ok.onClick.AddListener(() => {
            Datacenter.Instance.m_storycfg.m_life_dead = m_tg_life.isOn;
            Datacenter.Instance.m_storycfg.m_battle_dead = m_tg_battle_dead.isOn;
            Datacenter.Instance.m_storycfg.m_family_ralationship = m_tg_family_rel.isOn ;
            Datacenter.Instance.m_storycfg.m_like_ralationship = m_tg_like_rel.isOn ;
            Datacenter.Instance.m_storycfg.m_customhero_enable = m_tg_customheroen.isOn;
            // The slider's float value is cast to the enum, which drops any fraction, so 2.0
            // becomes value 2.
            Datacenter.Instance.m_storycfg.m_difficult =(StoryDifficult) m_sd_difficult.value;
            Datacenter.Instance.m_storycfg.m_zoc = m_tg_zoc.isOn;
            SoundManager.instance.PlayEF(EFFECT.BTN);
			
			l1_logic.m_interrupt = L1_INTERRUPT.NONE;

            // Custom heroes are adjusted only when they are enabled and at least one exists.
            if (Datacenter.Instance.m_storycfg.m_customhero_enable && Datacenter.Instance.m_custom_dataheros.Count != 0)
            {
                Datacenter.Instance.FixCustomHero();
            }

            Misc.LoadScene("l1map");

        });

        m_btn_back.onClick.AddListener(() => {
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Misc.LoadScene("gamemode");
        });

        
    }

	// Use this for initialization
	void Start () {

        // The values are set in Start, after Awake has wired OK, so the controls show the config
        // already in Datacenter. Setting them here fires no listener from this script, since its
        // listeners are only on the buttons.
        m_tg_life.isOn = Datacenter.Instance.m_storycfg.m_life_dead;
        m_tg_battle_dead.isOn = Datacenter.Instance.m_storycfg.m_battle_dead;
        m_tg_family_rel.isOn = Datacenter.Instance.m_storycfg.m_family_ralationship;
        m_tg_like_rel.isOn = Datacenter.Instance.m_storycfg.m_like_ralationship ;
        m_sd_difficult.value = (int)Datacenter.Instance.m_storycfg.m_difficult;
        m_tg_customheroen.isOn = Datacenter.Instance.m_storycfg.m_customhero_enable;
        m_tg_zoc.isOn = Datacenter.Instance.m_storycfg.m_zoc;
    }
}
