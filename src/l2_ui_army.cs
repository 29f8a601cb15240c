/*
 * Wraps one DataArmy as a clickable battle-map unit. Most properties read and write fields of that
 * army or its hero, and redraw the sprite where the look depends on them. InitWith must be called
 * first, since nearly every member reads m_dataarmy. The GridXY setter keeps l2_battle_map's
 * occupancy and the unit's screen position in step with the army's cell, while Dead and Leave free
 * that cell and hide the unit. The sprite comes from l2_ui_perfabs arrays chosen by gray state,
 * side and assist flag, indexed by formation and direction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class l2_ui_army : MonoBehaviour
{
	public Image m_image;
	public Text m_shibing;
	public Image m_masterstar;
	public DataArmy m_dataarmy;
	/// <summary>
	/// Formation saved when confusion starts, and restored when it ends or when the unit is
	/// destroyed.
	/// </summary>
	private ZHENXING m_org_zhenxing;
	private ui_anim m_ui_hunluan;
	public List<L2ARMYCMD> m_mainmenu;
	public object m_mp_menu;
	public List<l2_ui_army> m_tongchang;
	public List<l2_ui_army> m_gongshi;
	public List<l2_ui_army> m_yiqi;
	public List<l2_ui_army> m_tuji;
	public List<GRIDXY> m_huoji;
	public List<l2_ui_army> m_fubing;
	public List<l2_ui_army> m_hunluan;
	public List<l2_ui_army> m_neihong;
	public List<l2_ui_army> m_luoshi;
	public List<l2_ui_army> m_luosha;
	public List<l2_ui_army> m_shuiji;
	public List<l2_ui_army> m_yaoshu;
	public List<l2_ui_army> m_huanshu;
	public List<l2_ui_army> m_huoshi;
	public List<l2_ui_army> m_luanshe;
	public List<l2_ui_army> m_fenfa;
	public List<l2_ui_army> m_shoushi;
	public List<GRIDXY> m_miehuo;
	public bool AI_Defend;
	public int AI_Point;
	public AI_ATTACK_TYPE m_attacktype;
	public System.Action<l2_ui_army> OnClickEvent;
	private bool m_gray;

	public bool isAttacker
	{
		get{
			return m_dataarmy.m_attacker;}
		set{
			m_dataarmy.m_attacker = value;
			UpdateSprite();}
	}

	public void InitWith(DataArmy dataarmy)
	{
		m_image = GetComponent<Image>();
		m_dataarmy = dataarmy;
		// Assigning the army's own cell through the setter positions the unit and registers it on
		// the battle map.
		GridXY = dataarmy.m_gridxy;
		Shibing = m_dataarmy.m_hero.m_shibing;
		// The object name becomes the hero id.
		name = dataarmy.m_hero.m_id.ToString();
		m_masterstar.gameObject.SetActive(dataarmy.m_hero.isMaster);
		UpdateSprite();
	}

	void OnDestroy()
	{
		// Confusion forces the hero's formation to NONE in the hero data, so it is put back here
		// if the unit goes away while still confused.
		if(Hunluan)
		{
			m_dataarmy.m_hero.m_zhenxing = m_org_zhenxing;
		}
	}

	public bool IsEnemyOf(l2_ui_army army)
	{
		return m_dataarmy.Attacker != army.m_dataarmy.Attacker;
	}

	public bool Moved
	{
		get{ 
			return m_dataarmy.m_moved;}
		set{ 
			m_dataarmy.m_moved = value;} 
	}

	public bool Acted
	{
		get{ 
			return m_dataarmy.m_acted;}
		set{ 
			m_dataarmy.m_acted = value;
			// Marking the unit as acted also grays it; Gray can still be set on its own
			// afterwards.
			m_gray = value;
			UpdateSprite();} 
	}

	public bool Gray
	{
		get{ 
		return m_gray;}
		set{ 
			m_gray = value;
			UpdateSprite();} 
	}

	public void ARMYLOG(object obj)
	{
	}

#region 布阵
	public GRIDXY GridXY{ 
		get 
		{ 
			return m_dataarmy.m_gridxy;
		}
		set 
		{
			ARMYLOG(string.Format("{0} move from {1} to {2}", m_dataarmy.m_hero.DebugName, m_dataarmy.m_gridxy.ToString(), value.ToString()));
			// A cell counts as placed only when neither coordinate is -1, and the old cell is
			// cleared on the battle map before the move.
			if(m_dataarmy.m_gridxy.x != -1 && m_dataarmy.m_gridxy.y != -1)
			{
				l2_battle_map.Instance.SetArmy(-1, m_dataarmy.m_gridxy);
			}
			m_dataarmy.m_gridxy.x = value.x;
			m_dataarmy.m_gridxy.y = value.y;
			// Setting (-1,-1) takes the unit off the map without moving its transform.
			if(m_dataarmy.m_gridxy.x != -1 && m_dataarmy.m_gridxy.y != -1)
			{
				transform.localPosition = l2_ui_map.Instance.Grid2Pos(m_dataarmy.m_gridxy);
				l2_battle_map.Instance.SetArmy(m_dataarmy.m_hero.m_id,m_dataarmy.m_gridxy);
			}
		}
	}

	public string Name
	{
		get
		{
			return m_dataarmy.m_hero.m_name_t;
		}
	}

	public string ToColorStr(bool inuibox = false)
	{
		return m_dataarmy.m_hero.ToColorStr(inuibox);
	}

	public int ArmyId
	{
		get
		{
			return m_dataarmy.m_hero.m_id;
		}
	}

	public DIR Dir
	{
		get
		{
			return m_dataarmy.m_dir;
		}
		set
		{
			m_dataarmy.m_dir = value;
			UpdateSprite();
		}
	}

	public ZHENXING Zhenxing
	{
		get
		{
			return m_dataarmy.m_hero.m_zhenxing;
		}
		set
		{
			m_dataarmy.m_hero.m_zhenxing = value;
			UpdateSprite();
		}
	}

	public bool Hunluan
	{
		get
		{
			return m_dataarmy.m_hunluan;
		}
		set
		{
			if(value)
			{
				// The guard keeps a repeated true from overwriting the saved formation with NONE.
				if(!m_dataarmy.m_hunluan)
				{
					m_org_zhenxing = this.Zhenxing;
					m_dataarmy.m_hunluan = true;
					Zhenxing = ZHENXING.NONE;
					GameObject perfab = PerfabManager.Load("perfabs/l2/l2_ui_hunluan");
					m_ui_hunluan = perfab.GetComponent<ui_anim>();
					perfab.transform.SetParent(transform);
					perfab.transform.localScale = Vector3.one;
					perfab.transform.localPosition = Vector3.zero;
				}
			}
			else
			{
				if(m_dataarmy.m_hunluan)
				{
					// Restoring the saved formation redraws the sprite, and the marker is
					// destroyed only if one was created.
					m_dataarmy.m_hunluan = false;
					Zhenxing = m_org_zhenxing;
					if (m_ui_hunluan != null)
						Destroy(m_ui_hunluan.gameObject);
				}
			}
		}
	}

	public int Shibing
	{
		get
		{
			return m_dataarmy.m_hero.m_shibing;
		}
		set
		{
			m_dataarmy.m_hero.m_shibing = value;
			// Shown in hundreds with integer division, e.g. 1250 displays as 12.
			m_shibing.text = (m_dataarmy.m_hero.m_shibing/100).ToString();
		}
	}

	public int Shangbing
	{
		get
		{
			return m_dataarmy.m_shangbing;
		}
		set
		{
			m_dataarmy.m_shangbing = value;
		}
	}

	public int Shiqi
	{
		get
		{
			return m_dataarmy.m_hero.m_shiqi;
		}
		set
		{
			m_dataarmy.m_hero.m_shiqi = value;
		}
	}

	public int Xunlian
	{
		get
		{
			return m_dataarmy.m_hero.m_xunlian;
		}
		set
		{
			m_dataarmy.m_hero.m_xunlian = value;
		}
	}

	public bool Sugong
	{
		get
		{
			return m_dataarmy.m_sugong;
		}
		set
		{
			m_dataarmy.m_sugong = value;
		}
	}

	public int Qili
	{
		get
		{
			return m_dataarmy.m_hero.m_qili;
		}
		set
		{
			m_dataarmy.m_hero.m_qili = value;
		}
	}

	private void UpdateSprite()
	{
		// Gray takes priority over side. Otherwise attackers get blue and defenders red, with the
		// second array of each colour used for assisting armies.
		if(Gray)
		{
			m_image.sprite = l2_ui_perfabs.Instance.m_army_moved_array[GetSpriteId()];
		}
		else if(isAttacker)
		{
			if(m_dataarmy.m_assis)
			{
				m_image.sprite = l2_ui_perfabs.Instance.m_army_blue2_array[GetSpriteId()];
			}
			else
			{
				m_image.sprite = l2_ui_perfabs.Instance.m_army_blue1_array[GetSpriteId()];
			}
		}
		else
		{
			if(m_dataarmy.m_assis)
			{
				m_image.sprite = l2_ui_perfabs.Instance.m_army_red2_array[GetSpriteId()];
			}
			else
			{
				m_image.sprite = l2_ui_perfabs.Instance.m_army_red1_array[GetSpriteId()];
			}
		}
	}

	private int GetSpriteId()
	{
		L2ZHENXING l2z =L2ZHENXING.NONE;
		switch(m_dataarmy.m_hero.m_zhenxing)
		{
		case ZHENXING.NONE:
			l2z = L2ZHENXING.NONE;
			break;
		case ZHENXING.CHANGSHE:
			l2z = L2ZHENXING.CHANGSHE;
			break;
		case ZHENXING.FANGYUAN:
			l2z = L2ZHENXING.FANGYUAN;
			break;
		case ZHENXING.FENGSHI:
			l2z = L2ZHENXING.FENGSHI;
			break;
		case ZHENXING.GOUXING:
			l2z = L2ZHENXING.GOUXING;
			break;
		case ZHENXING.HENGE:
			l2z = L2ZHENXING.HENGE;
			break;
		case ZHENXING.HEYI:
			l2z = L2ZHENXING.HEYI;
			break;
		case ZHENXING.JIXING:
			l2z = L2ZHENXING.JIXING;
			break;
		case ZHENXING.SHUIZHEN:
			// ZHENXING.SHUIZHEN maps to L2ZHENXING.SHUIZHENG.
			l2z = L2ZHENXING.SHUIZHENG;
			break;
		case ZHENXING.YANXING:
			l2z = L2ZHENXING.YANXING;
			break;
		case ZHENXING.YANYUE:
			l2z = L2ZHENXING.YANYUE;
			break;
		case ZHENXING.ZHUIXING:
			l2z = L2ZHENXING.ZHUIXING;
			break;
		case ZHENXING.YULIN:
			l2z = L2ZHENXING.YULIN;
			break;
		default:
			l2z = L2ZHENXING.NONE;
			break;
		}

		int idx = 0;
		if(l2z == L2ZHENXING.NONE)
		{
			idx = 0;
		}
		else{
			// Index 0 is the formationless sprite, and each formation takes a block of four slots
			// offset by direction plus one. For FENGSHI (7) and a direction value of 2, the index
			// is 6*4+3 = 27.
			idx = ((int)l2z-1)*4 + ((int)m_dataarmy.m_dir+1);
		}
		return idx;
	}

	public void OnClick()
	{
		if(OnClickEvent!=null)
		{
			OnClickEvent(this);
		}
	}

	public void EnableShibing(bool b)
	{
		m_shibing.gameObject.SetActive(b);
	}
#endregion
#region 战斗
	public bool Dead
	{
		get
		{
			return m_dataarmy.m_dead;
		}
		set
		{
			// Only true has an effect; setting false neither clears the flag nor shows the unit
			// again.
			if(value)
			{
				m_dataarmy.m_dead = true;
				l2_battle_map.Instance.SetArmy(-1, m_dataarmy.m_gridxy);
				gameObject.SetActive(!value);
			}
		}
	}

	public bool Leave
	{
		get
		{
			return m_dataarmy.m_leave;
		}
		set
		{
			if(value)
			{
				// Leaving frees the cell and hides the unit the same way as dying, but sets
				// m_leave instead of m_dead.
				l2_battle_map.Instance.SetArmy(-1, m_dataarmy.m_gridxy);
				gameObject.SetActive(!value);
				m_dataarmy.m_leave = true;
			}
		}
	}

	public bool isSkill(SKILL skill)
	{
		return m_dataarmy.m_hero.isSkill(skill);
	}

	/// <summary>
	/// Auto-property held on this component only, not in DataArmy.
	/// </summary>
	public bool Buzhen
	{
		get;
		set;
	}

	public DataGroup Group
	{
		get
		{
			return m_dataarmy.m_hero.m_datagroup;
		}
	}
#endregion

	/// <summary>
	/// Local formation numbering whose values drive the sprite index in GetSpriteId; NONE is 0 and
	/// the rest run from 1 to 12.
	/// </summary>
	private enum L2ZHENXING
	{
		NONE = 0,
		ZHUIXING = 1,
		GOUXING = 2,
		JIXING = 3,
		HEYI = 4,
		YULIN = 5,
		YANYUE = 6,
		FENGSHI = 7,
		HENGE = 8,
		CHANGSHE = 9,
		FANGYUAN = 10,
		YANXING = 11,
		SHUIZHENG = 12,
	}
}
