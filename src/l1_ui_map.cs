/*
 * Shows the strategy-level map of cities inside a ScrollRect, forwards clicks on cities and on the
 * map to callbacks, and animates hero and army markers between cities. City ids are 1-based and
 * index m_citys at id minus one. Awake fills that array from child l1_ui_city objects whose names
 * are their numeric ids. Scrolling and ScrollingToCity only set a target, which Update then eases
 * the ScrollRect toward each frame, and any city or map click stops that. WaitingSelect opens a
 * selection phase limited to a list of candidate cities, OnCityClickedInternal toggles selections
 * within it, and StopSelect ends it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class l1_ui_map : MonoBehaviour {
	public Sprite[] m_mainmap_season;
	public l1_ui_city[] m_citys;
	private ScrollRect m_sr;
	/// <summary>
	/// Target normalized scroll position that Update moves toward while m_bAutoScrolling is set.
	/// </summary>
	private Vector2 m_destpos;
	/// <summary>
	/// Maximum change in normalized scroll position per second on each axis; at 1.5 and a 0.02 s
	/// frame, each step is at most 0.03.
	/// </summary>
	private float m_map_move_speed=1.5f;
	private bool m_bAutoScrolling;
	public System.Action OnMapClicked;
	/// <summary>
	/// Candidate cities of the current selection phase; when null or empty, clicks on any city go
	/// straight to OnCityClicked with no selection handling.
	/// </summary>
	public List<DataCity> m_citylist;

	public ui_anim m_army_move;
	public ui_anim m_army_attack;
	public ui_anim m_hero_move;
	public System.Action<int> OnCityClicked;
	/// <summary>
	/// Last city clicked among the candidates; WaitingSelect resets it to 0.
	/// </summary>
	public int m_select_cityid;
	public bool AutoScrolling{get{return m_bAutoScrolling;}}

	/// <summary>
	/// Reading reports only the horizontal flag, while writing turns both axes on or off together.
	/// </summary>
	public bool Scrollable
	{
		get
		{
			return m_sr.horizontal;
		}
		set
		{
			m_sr.horizontal = value;
			m_sr.vertical = value;
		}
	}
	void Awake ()
    {
		// City children are collected and wired here, before the ScrollRect lookup, so the array
		// is ready for every other method.
		m_citys = GetComponentsInChildren<l1_ui_city>();
		
		for (int j=0;j<m_citys.Length;j++)
		{
			l1_ui_city city = m_citys[j];
			city.Init();
			// The child's object name must be its numeric city id, because int.Parse throws on any
			// other name.
			int cityid = int.Parse(city.name);
			city.GetComponent<Button>().onClick.AddListener(delegate(){
				var tempid = cityid;
				OnCityClickedInternal(tempid);
			});
			m_citys[j].Cityname = Datacenter.Instance.GetDataCity(cityid).m_name;
		}
		m_sr = GetComponentInParent<ScrollRect>();
		// Starting the target at the current position keeps Update from moving the map before a
		// scroll is requested.
		m_destpos = m_sr.normalizedPosition;
	}

	/// <summary>
	/// Returns the city's local y divided by the map height, e.g. y 300 on a 1200-high map gives
	/// 0.25.
	/// </summary>
	public float GetCityVposNormalize(int cityid)
	{
		if(cityid > m_citys.Length)
		{
			Debug.LogError("cityid err"+cityid.ToString());
		}
		RectTransform rt = this.gameObject.transform as RectTransform;
		return m_citys[cityid-1].transform.localPosition.y / (rt.rect.height);
	}

	public void SetMapSeason(SEASON s)
	{
		// The season enum value is used directly as the sprite index, so the array must follow the
		// enum's order.
		GetComponent<Image>().sprite = m_mainmap_season[(int)s];
	}

	public void SetCityName(int cityid, string cityname)
	{
		if(cityid > m_citys.Length)
		{
			Debug.LogError("cityid err"+cityid.ToString());
		}
		m_citys[cityid-1].Cityname = cityname;
	}

	public void SetCityColor(int cityid, Color32 c)
	{
		if(cityid > m_citys.Length)
		{
			Debug.LogError("cityid err"+cityid.ToString());
		}
		m_citys[cityid-1].CityColor = c;
	}

	public void SetCityMastername(int cityid, string str)
	{
		if(cityid > m_citys.Length)
		{
			Debug.LogError("cityid err"+cityid.ToString());
		}
		m_citys[cityid-1].Mastername = str;
	}

	public void SetCityShibing(int cityid, int shibing)
	{
		if(cityid > m_citys.Length)
		{
			Debug.LogError("cityid err"+cityid.ToString());
		}
		m_citys[cityid-1].Shibing = shibing;
	}

	/// <summary>
	/// Centres the viewport on the city by taking the city's local offset less half the viewport
	/// size, clamping it to the scrollable range and dividing by that range. For a 2000-wide map,
	/// an 800-wide viewport and a city at x 1000, x becomes 600 of 1200, i.e. 0.5.
	/// </summary>
	public void ScrollingToCity(int cityid)
	{
		RectTransform sr = m_sr.transform as RectTransform;
		RectTransform rt = this.gameObject.transform as RectTransform;
		float x = Mathf.Clamp(m_citys[cityid-1].transform.localPosition.x - sr.rect.width/2.0f, 0, (rt.rect.width - sr.rect.width)) ;
		float y = Mathf.Clamp(m_citys[cityid-1].transform.localPosition.y - sr.rect.height/2.0f, 0, (rt.rect.height - sr.rect.height)) ;
		Vector2 pos = new Vector2(x/(rt.rect.width - sr.rect.width), y/(rt.rect.height - sr.rect.height));
		Scrolling(pos);
	}

	public void Scrolling(Vector2 pos)
	{
		pos.x = Mathf.Clamp(pos.x, 0, 1.0f);
		pos.y = Mathf.Clamp(pos.y, 0, 1.0f);
		m_destpos = pos;
		m_bAutoScrolling = true;
	}

	Vector2 m_curpos;

	void Update()
	{
		if(m_bAutoScrolling)
		{
			// Per-axis step for this frame. Each axis moves by this step or by its remaining
			// distance, whichever is smaller, so it never passes the target.
			float p_movespeed = m_map_move_speed * Time.deltaTime;
			m_curpos.x = m_sr.normalizedPosition.x;
			m_curpos.y = m_sr.normalizedPosition.y;

			if(m_sr.normalizedPosition.x > m_destpos.x)
			{
				m_curpos.x -= Mathf.Clamp(p_movespeed, 0, Mathf.Abs(m_sr.normalizedPosition.x - m_destpos.x));
			}
			else if(m_sr.normalizedPosition.x < m_destpos.x)
			{
				m_curpos.x += Mathf.Clamp(p_movespeed, 0, Mathf.Abs(m_sr.normalizedPosition.x - m_destpos.x));
			}

			if(m_sr.normalizedPosition.y > m_destpos.y)
			{
				m_curpos.y -= Mathf.Clamp(p_movespeed, 0, Mathf.Abs(m_sr.normalizedPosition.y - m_destpos.y));
			}
			else if(m_sr.normalizedPosition.y < m_destpos.y)
			{
				m_curpos.y += Mathf.Clamp(p_movespeed, 0, Mathf.Abs(m_sr.normalizedPosition.y - m_destpos.y));
			}

			m_sr.normalizedPosition = m_curpos;

			// Once both axes are within 0.1 of the target, the position snaps to it and
			// auto-scrolling ends. Going from 0 to 0.5 in 0.03 steps, this happens after 14
			// frames, at 0.42.
			if(Mathf.Abs(m_sr.normalizedPosition.x - m_destpos.x) < 0.1f)
			{
				if(Mathf.Abs(m_sr.normalizedPosition.y - m_destpos.y) < 0.1f)
				{
					m_sr.normalizedPosition = m_destpos;
					m_bAutoScrolling = false;
				}
			}
		}
	}

	void OnCityClickedInternal(int cityid)
	{
		// Any city click cancels an auto-scroll in progress.
		m_bAutoScrolling = false;
		var datacity = Datacenter.Instance.GetDataCity (cityid);
		if(m_citylist!=null && m_citylist.Count!=0)
		{
			// During a selection phase, clicks on non-candidate cities are dropped entirely,
			// OnCityClicked included.
			if (!m_citylist.Contains(datacity))
				return;

			m_select_cityid = cityid;
			// With a limit of one, clicking another city moves the single selection to it, and
			// clicking the selected city clears it.
			if(m_max == 1)
			{
				if(SelectedCity.Count == 1)
				{
					if(datacity != SelectedCity[0])
					{
						SetCitySelected(SelectedCity[0].m_id, false);
						SelectedCity.Clear();
						SetCitySelected(datacity.m_id, true);
						SelectedCity.Add(datacity);
					}
					else
					{
						SetCitySelected(SelectedCity[0].m_id, false);
						SelectedCity.Clear();
					}
				}
				else
				{
					SetCitySelected(datacity.m_id, true);
					SelectedCity.Add(datacity);
				}
			}
			else if(m_max > 1)
			{
				// With a larger limit, clicks toggle a city, and a new one is added only while
				// fewer than m_max are selected.
				if(!SelectedCity.Contains(datacity))
				{
					if(SelectedCity.Count < m_max)
					{
						SetCitySelected(datacity.m_id, true);
						SelectedCity.Add(datacity);
					}
				}
				else
				{
					SetCitySelected(datacity.m_id, false);
					SelectedCity.Remove(datacity);
				}
			}
		}

		if(OnCityClicked!=null)
		{
			OnCityClicked.Invoke(cityid);
		}
	}

	public void OnMapClickedInternal()
	{
		m_bAutoScrolling = false;
		if(OnMapClicked!=null)
		{
			OnMapClicked.Invoke();
		}
	}

	public void SetCityFlash(int cityid, bool b)
	{
		m_citys[cityid-1].SetFlash(b);
	}

	public void SetCityShake(int m_select_cityid, bool b)
	{
		m_citys[m_select_cityid-1].SetShake(b);
	}

	public void SetCitySelected(int cityid, bool b)
	{
		l1_ui_city city = m_citys[cityid-1];
		if(b)
		{
			// Each true call parents one new marker prefab under the city, and each false call
			// removes one ui_anim found under it.
			GameObject perfab = PerfabManager.Load("perfabs/l1/Anim_l1_cityselected");
			perfab.transform.SetParent(city.transform, true);
			perfab.transform.localPosition = Vector3.zero;
			perfab.transform.localScale = Vector3.one;
		}
		else
		{
			ui_anim ani = city.GetComponentInChildren<ui_anim>();
			if (ani != null)
				Destroy(ani.gameObject);
		}
	}

	public List<DataCity> SelectedCity;
	private int m_min, m_max;
	public bool PlayHeroMoveCompleted = false;
	public bool PlayArmyAttackCompleted = false;

	public void WaitingSelect(List<DataCity> city_range, int min = 1, int max = 1)
	{
		// The limit cannot exceed the candidate count, e.g. max 3 with two candidates gives 2. An
		// empty list gives 0, and then no click selects anything.
		m_max = Mathf.Min(max, city_range.Count);
		m_min = min;
		m_select_cityid = 0;
		m_citylist = city_range;

		// Clears flashing and selection markers on every city before flashing only the candidates.
		for(int j=0;j<m_citys.Length;j++)
		{
			SetCityFlash(j+1, false);
			SetCitySelected(j+1, false);
		}

		foreach(var city in m_citylist)
			SetCityFlash(city.m_id, true);
		if(SelectedCity == null)
			SelectedCity = new List<DataCity>();
		if(SelectedCity.Count>0)
		{
			SelectedCity.Clear();
		}
	}

	public void StopSelect()
	{
		m_min = 0;
		m_max = 0;
		// This empties the very list passed to WaitingSelect, since the field holds that same
		// list. SelectedCity keeps its contents.
		m_citylist.Clear();
		for(int j=0;j<m_citys.Length;j++)
		{
			SetCityFlash(j+1, false);
			SetCitySelected(j+1, false);
		}
	}

	public void PlayHeroMove(DataCity source, DataCity dest)
	{
		// Callers poll PlayHeroMoveCompleted, which stays false until the coroutine has finished.
		PlayHeroMoveCompleted = false;
		StartCoroutine(PlayHeroMoveInternal(source, dest));
	}

	IEnumerator PlayHeroMoveInternal(DataCity source, DataCity dest)
	{
		Vector3 startpos = m_citys[source.m_id-1].transform.localPosition;
		Vector3 endpos = m_citys[dest.m_id-1].transform.localPosition;
		// Moving right mirrors the marker with a negative x scale; otherwise it keeps its normal
		// facing.
		if(startpos.x < endpos.x)
		{
			m_hero_move.transform.localScale = new Vector3(-1,1,1);
		}
		else
		{
			m_hero_move.transform.localScale = new Vector3(1,1,1);
		}

		m_hero_move.transform.localPosition = startpos;
		// Toggling the object off and on restarts it before Play.
		m_hero_move.gameObject.SetActive(false);
		m_hero_move.gameObject.SetActive(true);
		m_hero_move.Play();

		// Stopping earlier tweens first means iTween.Count below counts only this move, which runs
		// linearly at 50 units per second.
		iTween.Stop(m_hero_move.gameObject);
		Dictionary<object, object> ht = new Dictionary<object, object>();
		ht.Add("position", endpos);
		ht.Add("islocal", true);
		ht.Add("easetype", iTween.EaseType.linear);
		ht.Add("speed", 50f);
		iTween.MoveTo(m_hero_move.gameObject, ht);
		// The loop checks once per second and plays the move sound each time, so completion may be
		// noticed up to a second after the tween ends.
		while(iTween.Count(m_hero_move.gameObject)>0)
		{
			SoundManager.instance.PlaySC(STRATEGY_COMMON.MATI);
			yield return new WaitForSeconds (1);
		}
		m_hero_move.Stop();
		m_hero_move.gameObject.SetActive(false);
		PlayHeroMoveCompleted = true;
	}

	public void PlayArmyAttack(DataCity source, DataCity dest, bool contain_attack)
	{
		PlayArmyAttackCompleted = false;
		StartCoroutine(PlayArmyAttackInternal(source, dest, contain_attack));
	}

	IEnumerator PlayArmyAttackInternal(DataCity source, DataCity dest, bool contain_attack)
	{
		Vector3 startpos = m_citys[source.m_id-1].transform.localPosition;
		Vector3 endpos = m_citys[dest.m_id-1].transform.localPosition;
		if(startpos.x < endpos.x)
		{
			m_army_move.transform.localScale = new Vector3(-1,1,1);
			m_army_attack.transform.localScale = new Vector3(-1,1,1);
		}
		else
		{
			m_army_move.transform.localScale = new Vector3(1,1,1);
			m_army_attack.transform.localScale = new Vector3(1,1,1);
		}

		m_army_move.transform.localPosition = startpos;
		m_army_move.gameObject.SetActive(false);
		m_army_move.gameObject.SetActive(true);
		m_army_move.Play();

		iTween.Stop(m_army_move.gameObject);
		Dictionary<object, object> ht = new Dictionary<object, object>();
		ht.Add("position", endpos);
		ht.Add("islocal", true);
		ht.Add("easetype", iTween.EaseType.linear);
		ht.Add("speed", 50f);
		iTween.MoveTo(m_army_move.gameObject, ht);
		// Unlike the hero move, this checks every frame and plays no sound while moving.
		while(iTween.Count(m_army_move.gameObject)>0)
		{
			yield return 1;
		}
		m_army_move.Stop();
		m_army_move.gameObject.SetActive(false);
		// The attack animation plays at the destination only when asked, and the coroutine waits
		// until its Completed flag is set.
		if(contain_attack)
		{
			m_army_attack.transform.localPosition = endpos;
			m_army_attack.gameObject.SetActive(true);
			m_army_attack.Play();

            SoundManager.instance.PlaySC(STRATEGY_COMMON.ATTACK1);

            while(!m_army_attack.Completed)
			{
				yield return 1;
			}
			m_army_attack.Stop();
			m_army_attack.gameObject.SetActive(false);
		}
		PlayArmyAttackCompleted = true;
	}
}
