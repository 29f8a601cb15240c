/*
 * Lets the player pick heroes from a list. Show destroys the old cells, builds one cell per hero
 * from a prefab inside the grid, sizes the grid and resets the scrollbars. Cell clicks go to
 * OnCellClicked, which applies single or multi selection depending on m_select_num_max. It also
 * shows or hides OK and copies the selection into SelectedHeroList. OK and Back set public flags,
 * close the panel and then run their callbacks; the flags stay set until the next Show clears
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class l1_ui_herolist : MonoBehaviour
{
	public Button				m_ok;
	public Button				m_back;
	public Scrollbar			m_scrollbar_h;
	public Scrollbar			m_scrollbar_v;
	public ScrollRect			m_scroll_title;
	public ScrollRect			m_scroll_content;
	public GridLayoutGroup		m_grid;
	public l1_ui_heroinfo		m_heroinfo;

	private int					m_select_num_max;
	private int					m_select_num_min;
	private List<l1_ui_hero_cell> m_selected;
	private Dictionary<int, l1_ui_hero_cell>	m_celllist;
	public Action<List<DataHero>>	OnBtnOk;
	public Action					OnBtnBack;
	public bool					YesClicked;
	public bool					NoClicked;
	public bool					HeroClicked;
	public List<DataHero>		SelectedHeroList;

	private bool m_forceselect;

	/// <summary>
	/// The collections are created here, so Show must not run before Awake.
	/// </summary>
	void Awake()
	{
		m_selected = new List<l1_ui_hero_cell>();
		m_celllist = new Dictionary<int, l1_ui_hero_cell>();
		SelectedHeroList = new List<DataHero>();
	}

	/// <summary>
	/// Clean does not empty m_selected; Show does that right after calling Clean.
	/// </summary>
	private void Clean()
	{
		foreach (l1_ui_hero_cell cell in m_celllist.Values)
		{
			GameObject.Destroy(cell.gameObject);
		}
		m_celllist.Clear();

		SelectedHeroList.Clear();

		YesClicked = false;
		NoClicked = false;
		HeroClicked = false;
	}

	/// <summary>
	/// The max defaults to 0, which OnCellClicked treats like a single pick.
	/// </summary>
	public void Show(List<DataHero> heros, int select_num_min = 0, int select_num_max = 0, bool force_select = false)
	{
		gameObject.SetActive(true);

		Clean();
		m_selected.Clear();
		m_selected = new List<l1_ui_hero_cell>();
		m_select_num_min = select_num_min;
		m_select_num_max = select_num_max;

		m_forceselect = force_select;
		if (m_forceselect == true)
		{
			m_ok.gameObject.SetActive(false);
			m_back.gameObject.SetActive(false);
		}
		else
		{
			m_ok.gameObject.SetActive(true);
			m_back.gameObject.SetActive(true);
		}

		foreach (DataHero hero in heros)
		{
            // cell is declared inside the loop, so each listener captures its own cell.
            GameObject obj = PerfabManager.Load("perfabs/common/Button_hero_cell");
            l1_ui_hero_cell cell = obj.GetComponent<l1_ui_hero_cell>();
			cell.Selected = false;
			cell.Hero = hero;

			cell.transform.SetParent(m_grid.transform);
			cell.transform.localScale = Vector3.one;
            cell.GetComponent<Button>().onClick.AddListener(()=> { OnCellClicked(cell); });

            cell.AttachScrollbar = m_scrollbar_h;
			// Cells are keyed by hero m_id, so a duplicate id in heros makes Dictionary.Add throw.
			m_celllist.Add(hero.m_id, cell);
		}

		RectTransform ts = m_grid.transform as RectTransform;
		// The grid is one cell wide and as tall as all the rows together; for example, 10 heroes
		// with 60-high cells give a height of 600.
		ts.sizeDelta = new Vector2(m_grid.cellSize.x, m_grid.cellSize.y * heros.Count);

		m_scrollbar_h.value = 0f;
		m_scrollbar_v.value = 0f;
		// OK starts hidden whatever force_select is, and OnCellClicked shows it once the count
		// falls within the bounds.
		m_ok.gameObject.SetActive(false);
	}

	public void Close()
	{
		if (m_heroinfo != null)
		{
			m_heroinfo.Close();
		}
		
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Selection is replayed as clicks. In single mode the last hero listed ends up selected, and
	/// in multi mode a hero that is already selected gets unselected. Each replayed click also
	/// plays a sound and updates the info panel.
	/// </summary>
	public void SetSelectedHero(List<DataHero> list)
	{
		foreach (DataHero hero in list)
		{
			if (m_celllist.ContainsKey(hero.m_id))
			{
				OnCellClicked(m_celllist[hero.m_id]);
			}
			else
			{
				Debug.LogError("setselecthero err:" + hero.m_id);
			}
		}
	}

	private void OnCellClicked(l1_ui_hero_cell cell)
	{
		HeroClicked = true;
		// With a max of 0 or 1, a click opens the info panel and moves the single selection to
		// that cell. Clicking the cell that is already selected keeps it and plays the fail sound.
		if (m_select_num_max == 0 || m_select_num_max == 1)
		{
			if (m_heroinfo != null)
			{
				m_heroinfo.Show(cell.Hero);
			}
			
			if (m_selected.Count > 0)
			{
				if (cell != m_selected[0])
				{
					m_selected[0].Selected = false;
					m_selected.Clear();
					cell.Selected = true;
					m_selected.Add(cell);
					SoundManager.instance.PlayEF(EFFECT.BTN, 0f); 
				}
				else
				{
					SoundManager.instance.PlayEF(EFFECT.FAILD, 0f); 
				}
			}
			else
			{
				cell.Selected = true;
				m_selected.Add(cell);
				SoundManager.instance.PlayEF(EFFECT.BTN, 0f); 
			}
		}
		else if (m_select_num_max > 1)
		{
			// In multi mode a click toggles the cell, and adding beyond the max is refused with
			// the fail sound.
			if (m_selected.Contains(cell) == false)
			{
				if (m_selected.Count < m_select_num_max)
				{
					cell.Selected = true;
					m_selected.Add(cell);
					SoundManager.instance.PlayEF(EFFECT.BTN, 0f); 
				}
				else
				{
					SoundManager.instance.PlayEF(EFFECT.FAILD, 0f); 
				}
			}
			else
			{
				cell.Selected = false;
				m_selected.Remove(cell);
				SoundManager.instance.PlayEF(EFFECT.BTN, 0f); 
			}
		}

		// OK is updated only when the max is above 0, so with a max of 0 it stays hidden. For
		// example, with min 2 and max 3, OK shows only at counts 2 and 3.
		if (m_select_num_max > 0)
		{
			if (m_selected.Count >= m_select_num_min && m_selected.Count <= m_select_num_max)
			{
				m_ok.gameObject.SetActive(true);
			}
			else
			{
				m_ok.gameObject.SetActive(false);
			}
		}

		SelectedHeroList.Clear();
		foreach(l1_ui_hero_cell cell1 in m_selected)
		{
			SelectedHeroList.Add(cell1.Hero);
		}

	}

	public void OnBtnOkInternal()
	{
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		YesClicked = true;
		Close();
		// The panel is closed before the callback, so the callback can call Show again. The
		// callback gets a new list built from m_selected, separate from SelectedHeroList.
		if (OnBtnOk != null)
		{
			List<DataHero> list = new List<DataHero>();
			foreach (l1_ui_hero_cell cell in m_selected)
			{
				list.Add(cell.Hero);
			}

			OnBtnOk(list);
		}
	}

	public void OnBtnBackInternal()
	{
		SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
		NoClicked = true;
		// Like OK, the panel closes first and then OnBtnBack runs if it is set.
		Close();
		if (OnBtnBack != null)
		{
			OnBtnBack();	
		}
	}
}
