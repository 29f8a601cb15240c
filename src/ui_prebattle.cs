/*
 * Shows the pre-battle screen for one side of a DataBattle. Show records the battle and the
 * viewing group, checks for groups with an active alliance, decides which buttons appear and fills
 * the header. RefreshUI then lists that side's armies five at a time, offset by the slider,
 * together with the grain need and the soldier totals. SetHero replaces the side's army list and
 * recomputes the grain requirement, and each formation button opens l2_ui_zhenxing in a coroutine
 * for the army in its row. The public flags are only set by button handlers and cleared by Show;
 * nothing in this class reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_prebattle : MonoBehaviour
{
	private const int m_maxhero = 10;
	public Text m_destcityname;
	public Text m_liang_require;
	public Text m_text_attacker_name;
	public Text m_text_defender_name;
	public Text m_text_attacker_allies_name;
	public Text m_text_defender_allies_name;
	public Text m_text_attacker_first;
	public Text m_text_defender_first;
	public Text m_text_attacker_second;
	public Text m_text_defender_second;
	public Text m_text_attacker_total;
	public Text m_text_defender_total;
	public Image m_minimap;
	public Button m_selecthero;
	public Text[] m_heroname;
	public Button[] m_btn_zhenxing;
	public Image[] m_image_zhenxing;
	public Text[] m_text_zhenxing;
	public Text[] m_shibing;
	public Button m_btnok;
	public Button m_btnback;
	public Slider m_slider;
	public Sprite[] m_zhenxing_sprites;
	public l2_ui_zhenxing m_uizhenxing;
	public Button m_btn_attacker_allies;
	public Button m_btn_defender_allies;
	public DataBattle m_battle;
	public l1_logic m_l1_logic;
	public DataGroup m_mygroup;
	private DataCity m_destcity;
	/// <summary>
	/// The first row shown. It comes from the slider, which Show limits to 0..5, and is added to
	/// each cell index.
	/// </summary>
	private int m_row_idx;
	/// <summary>
	/// Grain needed by the current army list; SetHero sums it and Show resets it to 0.
	/// </summary>
	private int m_binliang_req;
	public bool YesClicked;
	public bool NoClicked;
	public bool SelectHero;
	public bool AttackerAllies;
	public bool DefenderAllies;
	private void Awake()
	{
		for (int i = 0; i < this.m_btn_zhenxing.Length; i++)
		{
			// A for loop's variable is shared by every closure, so each listener captures its own
			// copy of the row index.
			int idx = i;
			this.m_btn_zhenxing[i].onClick.AddListener(delegate
			{
				List<DataArmy> armylist = this.m_battle.m_groupa;
				// Uses side b's list when my group is group b, and side a's list otherwise.
				if (this.m_battle.m_groupidb == this.m_mygroup.m_id)
				{
					armylist = this.m_battle.m_groupb;
				}
				// The clicked row plus the scroll offset gives the army index; clicks on rows past
				// the end of the list do nothing.
				int num = idx + this.m_row_idx;
				if (num < armylist.Count)
				{
					base.StartCoroutine(this.SelecZhenxing(armylist[num].m_hero));
				}
			});
		}
		this.m_btn_attacker_allies.onClick.AddListener(delegate
		{
			this.AttackerAllies = true;
		});
		this.m_btn_defender_allies.onClick.AddListener(delegate
		{
			this.DefenderAllies = true;
		});
	}
	/// <summary>
	/// Opens the formation picker for hero and polls each frame until OK or Cancel. Only OK writes
	/// the chosen formation back and redraws the cells.
	/// </summary>
	private IEnumerator SelecZhenxing(DataHero hero)
	{
		this.m_uizhenxing.Open(hero);
		while (!this.m_uizhenxing.OnOkClicked && !this.m_uizhenxing.OnCancelClicked)
		{
			yield return 1;
		}
		if (this.m_uizhenxing.OnOkClicked)
		{
			hero.Zhengxing = this.m_uizhenxing.ZhenxingSelected;
			this.RefreshUI();
		}
	}
	public void Close()
	{
		base.gameObject.SetActive(false);
	}
	public void Show(DataBattle battle, DataGroup group)
	{
		this.Clear();
		this.m_battle = battle;
		this.m_mygroup = group;
		this.SelectHero = false;
		this.NoClicked = false;
		this.YesClicked = false;
		this.AttackerAllies = false;
		this.DefenderAllies = false;
		this.m_text_attacker_allies_name.text = string.Empty;
		this.m_text_defender_allies_name.text = string.Empty;
		// Any relation with alliance months left counts as an ally. Only whether the list is empty
		// is used, to decide if an allies button is shown.
		List<GroupRelation> relation = Datacenter.Instance.GetRelation(group.m_id);
		List<DataGroup> list = new List<DataGroup>();
		foreach (GroupRelation current in relation)
		{
			if (current.m_jiemeng_month > 0)
			{
				DataGroup dataGroup = Datacenter.Instance.GetDataGroup(current.GetAnotherGroup(group.m_id));
				list.Add(dataGroup);
			}
		}
		bool flag = list.Count > 0;
		base.gameObject.SetActive(true);
		// When my group defends, the back button is hidden and only the defender's allies button
		// can show. An attacker can back out and call on its own allies.
		if (battle.m_groupidb == group.m_id)
		{
			this.m_btnback.gameObject.SetActive(false);
			this.m_btn_attacker_allies.gameObject.SetActive(false);
			this.m_btn_defender_allies.gameObject.SetActive(flag);
		}
		else
		{
			this.m_btnback.gameObject.SetActive(true);
			this.m_btn_attacker_allies.gameObject.SetActive(flag);
			this.m_btn_defender_allies.gameObject.SetActive(false);
		}
		this.m_destcity = battle.m_defend_city;
		this.m_binliang_req = 0;
		this.m_row_idx = 0;
		this.m_slider.minValue = 0f;
		// The 0..5 range in whole steps lets the five-cell window scroll over up to ten armies.
		this.m_slider.maxValue = 5f;
		this.m_slider.wholeNumbers = true;
		this.m_slider.value = 0f;
		// City ids start at 1, so the city id minus one indexes Mapimgs.
		this.m_minimap.sprite = Refs.Instance.Mapimgs[this.m_destcity.m_id - 1];
		this.m_destcityname.text = string.Format("{0} 之战", this.m_destcity.m_name);
		DataHero masterByGroup = Datacenter.Instance.GetMasterByGroup(battle.m_groupida);
		this.m_text_attacker_name.text = string.Format("{0} 軍", masterByGroup.m_name_t);
		DataHero masterByGroup2 = Datacenter.Instance.GetMasterByGroup(battle.m_groupidb);
		// The defending group may have no master, in which case the name stays blank.
		if (masterByGroup2 != null)
		{
			this.m_text_defender_name.text = string.Format("{0} 軍", masterByGroup2.m_name_t);
		}
		else
		{
			this.m_text_defender_name.text = string.Empty;
		}
		this.RefreshUI();
	}
	private void Clear()
	{
		// Clears five cells, matching the limit that SetHeroInCell checks.
		for (int i = 0; i < 5; i++)
		{
			this.SetHeroInCell(i, null);
		}
	}
	public void RefreshUI()
	{
		List<DataArmy> list = this.m_battle.m_groupa;
		if (this.m_battle.m_groupidb == this.m_mygroup.m_id)
		{
			list = this.m_battle.m_groupb;
		}
		// Cell i shows army i + m_row_idx. For example, with 7 armies and an offset of 3, the
		// first four cells show armies 3 to 6 and the fifth cell is cleared.
		for (int i = 0; i < this.m_heroname.Length; i++)
		{
			if (i + this.m_row_idx < list.Count)
			{
				this.SetHeroInCell(i, list[i + this.m_row_idx]);
			}
			else
			{
				this.SetHeroInCell(i, null);
			}
		}
		if (list.Count > 0)
		{
			this.m_btnok.gameObject.SetActive(true);
		}
		else
		{
			this.m_btnok.gameObject.SetActive(false);
		}
		// A group id of 0 means there is no ally on that side.
		if (this.m_battle.m_groupida_allies != 0)
		{
			DataGroup dataGroup = Datacenter.Instance.GetDataGroup(this.m_battle.m_groupida_allies);
			this.m_text_attacker_allies_name.text = dataGroup.Master.m_name_t;
		}
		else
		{
			this.m_text_attacker_allies_name.text = string.Empty;
		}
		if (this.m_battle.m_groupidb_allies != 0)
		{
			DataGroup dataGroup2 = Datacenter.Instance.GetDataGroup(this.m_battle.m_groupidb_allies);
			this.m_text_defender_allies_name.text = dataGroup2.Master.m_name_t;
		}
		else
		{
			this.m_text_defender_allies_name.text = string.Empty;
		}
		this.m_liang_require.text = string.Format("米 需{0}/{1}", this.m_binliang_req, this.m_mygroup.m_liang);
		// The requirement turns red when it exceeds the grain the group holds.
		if (this.m_binliang_req <= this.m_mygroup.m_liang)
		{
			this.m_liang_require.color = Color.white;
		}
		else
		{
			this.m_liang_require.color = Color.red;
		}
		// The first, second and total rows differ only in the second and third flags passed to
		// GetShibing and GetArmyCount.
		this.m_text_attacker_first.text = string.Format("{0,-5}{1,4}部隊", this.m_battle.GetShibing(true, true, false, true), this.m_battle.GetArmyCount(true, true, false));
		this.m_text_defender_first.text = string.Format("{0,-5}{1,4}部隊", this.m_battle.GetShibing(false, true, false, true), this.m_battle.GetArmyCount(false, true, false));
		this.m_text_attacker_second.text = string.Format("{0,-5}{1,4}部隊", this.m_battle.GetShibing(true, false, true, true), this.m_battle.GetArmyCount(true, false, true));
		this.m_text_defender_second.text = string.Format("{0,-5}{1,4}部隊", this.m_battle.GetShibing(false, false, true, true), this.m_battle.GetArmyCount(false, false, true));
		this.m_text_attacker_total.text = string.Format("{0,-5}{1,4}部隊", this.m_battle.GetShibing(true, true, true, true), this.m_battle.GetArmyCount(true, true, true));
		this.m_text_defender_total.text = string.Format("{0,-5}{1,4}部隊", this.m_battle.GetShibing(false, true, true, true), this.m_battle.GetArmyCount(false, true, true));
	}
	/// <summary>
	/// Maps each formation to its slot in m_zhenxing_sprites, from 0 to 11, so the array needs
	/// twelve sprites. Unlisted values fall back to slot 0.
	/// </summary>
	private Sprite GetZhenxingSprite(ZHENXING zx)
	{
		int num = 0;
		switch (zx)
		{
		case ZHENXING.ZHUIXING:
			num = 0;
			break;
		case ZHENXING.GOUXING:
			num = 1;
			break;
		case ZHENXING.JIXING:
			num = 2;
			break;
		case ZHENXING.HEYI:
			num = 3;
			break;
		case ZHENXING.YULIN:
			num = 4;
			break;
		case ZHENXING.YANYUE:
			num = 5;
			break;
		case ZHENXING.FENGSHI:
			num = 6;
			break;
		case ZHENXING.HENGE:
			num = 7;
			break;
		case ZHENXING.CHANGSHE:
			num = 8;
			break;
		case ZHENXING.FANGYUAN:
			num = 9;
			break;
		case ZHENXING.YANXING:
			num = 10;
			break;
		case ZHENXING.SHUIZHEN:
			num = 11;
			break;
		default:
			num = 0;
			break;
		}
		return this.m_zhenxing_sprites[num];
	}
	private void SetHeroInCell(int ui_idx, DataArmy army)
	{
		// An index of 5 or more is only logged; the array accesses below still run.
		if (ui_idx >= 5)
		{
			Debug.LogError("idx overflow");
		}
		if (army == null)
		{
			this.m_heroname[ui_idx].text = string.Empty;
			this.m_text_zhenxing[ui_idx].text = string.Empty;
			this.m_shibing[ui_idx].text = string.Empty;
			this.m_image_zhenxing[ui_idx].enabled = false;
		}
		else
		{
			this.m_heroname[ui_idx].text = army.m_hero.m_name_t;
			// The label is read from m_zhenxing, while the icon comes from the Zhengxing property.
			this.m_text_zhenxing[ui_idx].text = Datacenter.Instance.GetZhenxingString(army.m_hero.m_zhenxing);
			this.m_image_zhenxing[ui_idx].enabled = true;
			this.m_image_zhenxing[ui_idx].sprite = this.GetZhenxingSprite(army.m_hero.Zhengxing);
			// Shows the soldier count and 30 minus m_daystowar days; for example, 12 days to war
			// gives "18日".
			this.m_shibing[ui_idx].text = string.Format("{0,-5}/{1,4}日", army.m_hero.m_shibing.ToString(), (30 - army.m_daystowar).ToString());
		}
	}
	/// <summary>
	/// Stores armylist as my side's list and sums CalcBinliangNeed over each army's soldiers and
	/// days. The grain committed to the battle is that need capped at what the group holds, so a
	/// need of 1200 with 800 held commits 800. The scroll is then reset to the top.
	/// </summary>
	public void SetHero(List<DataArmy> armylist)
	{
		if (this.m_battle.m_groupida == this.m_mygroup.m_id)
		{
			this.m_battle.m_groupa = armylist;
		}
		else if (this.m_battle.m_groupidb == this.m_mygroup.m_id)
		{
			this.m_battle.m_groupb = armylist;
		}
		this.m_binliang_req = 0;
		foreach (DataArmy current in armylist)
		{
			// The last argument tells CalcBinliangNeed whether my group is the attacker.
			this.m_binliang_req += Datacenter.Instance.CalcBinliangNeed(current.m_hero.m_shibing, 30 - current.m_daystowar, this.m_mygroup.m_id == this.m_battle.m_groupida);
		}
		if (this.m_battle.m_groupida == this.m_mygroup.m_id)
		{
			this.m_battle.m_groupa_bingliang = Mathf.Min(this.m_binliang_req, this.m_mygroup.m_liang);
		}
		else if (this.m_battle.m_groupidb == this.m_mygroup.m_id)
		{
			this.m_battle.m_groupb_bingliang = Mathf.Min(this.m_binliang_req, this.m_mygroup.m_liang);
		}
		this.m_slider.value = 0f;
		this.m_row_idx = 0;
		this.RefreshUI();
	}
	public void OnBtnSelectHero()
	{
		this.SelectHero = true;
	}
	public void OnBtnOk()
	{
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		this.YesClicked = true;
		this.Close();
	}
	public void OnBtnBack()
	{
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		this.NoClicked = true;
		this.Close();
	}
	public void OnSliderChange()
	{
		// The slider value is a whole number and is used directly as the row offset.
		this.m_row_idx = (int)this.m_slider.value;
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		this.RefreshUI();
	}
	public void OnBtnUp()
	{
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		// The slider clamps to its 0..5 range, so repeated presses stop at the ends.
		this.m_slider.value -= 1f;
	}
	public void OnBtnDown()
	{
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		this.m_slider.value += 1f;
	}
}
