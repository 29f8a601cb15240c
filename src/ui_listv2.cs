/*
 * A scrollable, sortable table window that also handles selection. Show loads a listv2_celllist,
 * resets the scroll position and slider ranges, and calls RefreshScrollview. RefreshScrollview
 * fills a fixed pool of row cells from the data starting at m_row_idx; column 0 stays pinned and
 * the other header columns are shifted by m_col_idx. A cell click maps its visible row back to an
 * original index through GetOrgIdx and records it in m_selected_idx under single- or multi-select
 * rules, and OK appears only when the count is within min..max. Show must run before any handler,
 * since they all read m_celllist; callers then poll YesClicked, NoClicked, CellClicked and
 * LastClicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ui_listv2 : MonoBehaviour {

	//绑定 按钮
	public Button m_ok;
	public Button m_back;

	/// <summary>
	/// The vertical slider's whole-number value becomes m_row_idx, the first data row shown; the
	/// horizontal one becomes m_col_idx, the shift added to every header after the first.
	/// </summary>
	public Slider m_slider_h; //horzital slider
	public Slider m_slider_v; //vertical slider

	/// <summary>
	/// Header buttons: index 0 is the pinned column, and header i above 0 shows title i +
	/// m_col_idx; only headers from index 1 get sort listeners.
	/// </summary>
	public Button[] m_titles;

	public Image m_content;
	public GridLayoutGroup m_grid;

	/// <summary>
	/// Pooled row views reused for whatever data rows are in view; Awake may shrink this array to
	/// the number of rows that fit the content height.
	/// </summary>
	public ui_listv2_cell[] m_ui_cells; //ui data

	// 程序数据
	private listv2_celllist m_celllist; //source data

	//计算ui上显示几行几列
	//0 不限制
	//1 单选
	//>1 多选
	private int m_select_num_max;
	/// <summary>
	/// Lower bound checked before OK is shown; it only matters when m_select_num_max is above zero.
	/// </summary>
	private int m_select_num_min;

	//存储 被选项
	private List<int> m_selected_idx; //idx of m_celllist

	//滚动遮罩里的 0:ui 0:data的序号
	private int m_row_idx;
	/// <summary>
	/// Added to the index of each header above 0, and passed to SetCell so the cell texts shift the
	/// same way.
	/// </summary>
	private int m_col_idx;

	//是，否，单一项 返回值
	public bool YesClicked;
	public bool NoClicked;
	public bool CellClicked;

	/// <summary>
	/// Original (unsorted) data index of the latest cell click, or -1 after Clean.
	/// </summary>
	public int LastClicked;

	//可排序
	public bool Sortable;

	/// <summary>
	/// Direction last applied; clicking the same header again flips it between RAISE and SET.
	/// </summary>
	private listv2_celllist.SORT_METHO m_sort_metho;

	/// <summary>
	/// Returns the list object itself, so callers see later changes and any edits they make reach
	/// the window.
	/// </summary>
	public List<int> SelectedCell{ get { return m_selected_idx; } }

	/// <summary>
	/// -1 means no column sorted yet, so the first header click always sorts RAISE.
	/// </summary>
	private int m_last_sort_idx = -1;

	private void Awake() {
		m_selected_idx = new List<int>();

		// Runs before the handler loop so only the cells that are kept get drag handlers.
		AdjustByContentSize();

		foreach (var item in m_ui_cells) {
			SetUpEventDeletgate(item.gameObject, EventTriggerType.PointerDown, (BaseEventData arg0) => {
				PointerEventData e = arg0 as PointerEventData;
				// Each cell's PointerDown writes the same shared start point that the Drag handler
				// measures from.
				m_drag_start = e.position;
			});
			SetUpEventDeletgate(item.gameObject, EventTriggerType.Drag, (BaseEventData arg0) => {
				PointerEventData e = arg0 as PointerEventData;
				m_dlt_pos = e.position - m_drag_start;
				// The cast applies to the coordinate before integer division, so a 40-unit upward
				// drag gives 40 / 17 = 2 steps on the vertical slider. Upward drag raises the
				// vertical slider, and rightward drag lowers the horizontal one.
				int dlt_v = (int)m_dlt_pos.y / 17;
				int dlt_h = (int)m_dlt_pos.x / 32;
				if (dlt_v != 0 || dlt_h != 0) {
					m_slider_v.value += dlt_v;
					m_slider_h.value -= dlt_h;
					// The start resets only after a step is applied, so small moves add up until
					// they cross a threshold.
					m_drag_start = e.position;
				}
			});
			
		}

		for (int title_idx = 1; title_idx < m_titles.Length; title_idx ++ ) {
			var title_item = m_titles[title_idx];
			//引用后面的闭包!
			int ui_idx = title_idx;
			title_item.onClick.AddListener(() => {
				//ui_idx +  ~~   真实值
				int act_idx = ui_idx + this.m_col_idx;

				// Clicks on headers past the title list or with empty text are ignored, and so is
				// every click when Sortable is false.
				if (this.m_celllist.m_title.Count <= act_idx) {
					return;
				}

				if (this.m_celllist.m_title[act_idx].m_text == string.Empty) {
					return;
				}

				if (!this.Sortable) {
					return; 
				}

				SoundManager.instance.PlayEF(EFFECT.BTN);

				if (this.m_last_sort_idx == act_idx) {
					if (this.m_sort_metho == listv2_celllist.SORT_METHO.RAISE) {
						this.m_celllist.SortBy(act_idx, listv2_celllist.SORT_METHO.SET);
						this.m_sort_metho = listv2_celllist.SORT_METHO.SET;
					} else {
						this.m_celllist.SortBy(act_idx, listv2_celllist.SORT_METHO.RAISE);
						this.m_sort_metho = listv2_celllist.SORT_METHO.RAISE;
					}
				} else {
					this.m_celllist.SortBy(act_idx, listv2_celllist.SORT_METHO.RAISE);
					this.m_last_sort_idx = act_idx;
					this.m_sort_metho = listv2_celllist.SORT_METHO.RAISE;
				}

				// m_selected_idx holds original indices, so selections still match their items
				// after the sort reorders rows.
				this.RefreshUIYesNo();
				this.RefreshScrollview(m_row_idx, m_col_idx);
			});
		}
	}	

	private delegate void OnEvent(BaseEventData arg0); 

	/// <summary>
	/// Takes each row as 16 plus the vertical grid spacing, and rounds up only when the fraction
	/// exceeds 0.7. Example: height 200 with spacing 4 gives 10.0 and so 10 rows, and height 190
	/// gives 9.5 and so 9 rows. Extra cells are deactivated and dropped from m_ui_cells; if the
	/// pool has no more cells than fit, it is left as is.
	/// </summary>
	private  void AdjustByContentSize() {
		int showNum = 0;
		float ff = m_content.rectTransform.rect.size.y / (16 + m_grid.spacing.y);
		showNum = (int)ff;
		if (ff - (int)ff > 0.7f) {
			showNum = (int)(ff) + 1;
		}
		int dltNum = 0;
		if (m_ui_cells.Length > showNum) {
			dltNum = m_ui_cells.Length - showNum;
		}
		if (dltNum > 0) {
			ui_listv2_cell[]  tmparray= new ui_listv2_cell[showNum];
			for (int i = 0; i < m_ui_cells.Length; i++) {
				if (i >= showNum) {
					m_ui_cells[i].gameObject.SetActive(false);
				} else {
					m_ui_cells[i].gameObject.SetActive(true);
					tmparray[i] = m_ui_cells[i];
				}
			}
			m_ui_cells = tmparray;
		}
	}

	/// <summary>
	/// Reuses the object's EventTrigger or adds one; each call appends a new entry, so repeated
	/// calls stack handlers.
	/// </summary>
	private void SetUpEventDeletgate(GameObject go, EventTriggerType type, OnEvent OnEventDeletgate) { 
		//监听事件
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = type;
		//添加回调函数
		entry.callback.AddListener(delegate(BaseEventData arg0) { OnEventDeletgate(arg0); });

		EventTrigger trigger = go.GetComponent<EventTrigger>();
		if (trigger == null) {
			trigger = go.AddComponent<EventTrigger>();
		}
		//注册监听事件的响应  
		trigger.triggers.Add(entry);
	}

	/// <summary>
	/// Hides every pooled cell; RefreshScrollview later re-enables the rows that have data.
	/// </summary>
	private void Clean() {
		foreach(var cell in m_ui_cells) {
			cell.gameObject.SetActive(false);
		}
		m_selected_idx.Clear();
		YesClicked = false;
		NoClicked = false;
		CellClicked = false;
		LastClicked = -1;
	}

	public void Show(listv2_celllist celllist,
	                 int select_num_min = 0,
	                 int select_num_max = 0,
	                 bool force_select = false) {
		// 强制选中
		
		gameObject.SetActive(true);

		Clean();
		//auto  
		Sortable = true;

		//记录参数
		m_select_num_min = select_num_min;
		m_select_num_max = select_num_max;
		m_celllist = celllist;
		// Hiding Back leaves OK as the only exit button.
		if (force_select) {
			m_back.gameObject.SetActive(false);
		} else {
			m_back.gameObject.SetActive(true);
		}


		//设置遮罩状态
		m_row_idx = 0;
		m_col_idx = 0;

		m_slider_v.minValue = 0;
		// The range is clamped to zero when the data fits in view; e.g. 30 rows with 10 cells
		// gives a maximum of 20.
		m_slider_v.maxValue = Mathf.Clamp(celllist.m_celllist.Count - m_ui_cells.Length,
		                                  0,
		                                  celllist.m_celllist.Count);
		m_slider_v.wholeNumbers = true;

		m_slider_h.minValue = 0;
		m_slider_h.maxValue = Mathf.Clamp(celllist.m_title.Count - m_titles.Length,
		                                  0,
		                                  celllist.m_title.Count);
		m_slider_h.wholeNumbers = true;

		m_slider_v.value = 0;
		m_slider_h.value = 0;

		RefreshScrollview(m_row_idx, m_col_idx);

		//ok
		m_ok.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clamps row_idx to 0..v_max, then lays out headers left to right at a running x offset. Each
	/// header and the matching text in every cell take that title's width. Header i reads m_title[i
	/// + col_idx], so the title list needs at least m_titles.Length + col_idx entries. Cells past
	/// the end of the data are hidden.
	/// </summary>
	private void RefreshScrollview(int row_idx, int col_idx) {
		if (row_idx < 0) {
			row_idx = 0;
		}
		int v_max = Mathf.Clamp(m_celllist.m_celllist.Count - m_ui_cells.Length,
		                        0,
		                        m_celllist.m_celllist.Count);
		if (row_idx > v_max) {
			row_idx = v_max;
		}

		// Example: title widths 60 and 80 place header 1 at x 60 and header 2 at x 140.
		float act_x = 0;

		for (int i = 0; i < m_titles.Length; ++i) {
			if (i == 0) {
				m_titles[0].GetComponentInChildren<Text>().text = m_celllist.m_title[0].m_text;
				RectTransform tmp_rect = m_titles[0].GetComponent<RectTransform>();

				tmp_rect.sizeDelta = new Vector2(m_celllist.m_title[0].m_width, tmp_rect.sizeDelta.y);
				tmp_rect.localPosition = new Vector2(act_x, tmp_rect.localPosition.y);

				for (int cell_idx = 0; cell_idx < m_ui_cells.Length; cell_idx ++) {
					RectTransform cell_txt = m_ui_cells[cell_idx].m_texts[0].GetComponent<RectTransform>();
					cell_txt.sizeDelta = new Vector2(m_celllist.m_title[0].m_width, tmp_rect.sizeDelta.y);
					cell_txt.localPosition = new Vector2(act_x, cell_txt.localPosition.y);
				}
				
				act_x += m_celllist.m_title[0].m_width;

			} else {
				m_titles[i].GetComponentInChildren<Text>().text = m_celllist.m_title[i + col_idx].m_text;
				RectTransform tmp_rect = m_titles[i].GetComponent<RectTransform>();

				tmp_rect.sizeDelta = new Vector2(m_celllist.m_title[i + col_idx].m_width, tmp_rect.sizeDelta.y);
				tmp_rect.localPosition = new Vector2(act_x, tmp_rect.localPosition.y);

				for (int cell_idx = 0; cell_idx < m_ui_cells.Length; cell_idx ++) {
					RectTransform cell_txt = m_ui_cells[cell_idx].m_texts[i].GetComponent<RectTransform>();
					cell_txt.sizeDelta = new Vector2(m_celllist.m_title[i + col_idx].m_width, tmp_rect.sizeDelta.y);
					cell_txt.localPosition = new Vector2(act_x, cell_txt.localPosition.y);
				}

				act_x += m_celllist.m_title[i + col_idx].m_width;

			}
		}
		for (int ui_idx = 0; ui_idx < m_ui_cells.Length; ui_idx ++) {
			if (row_idx + ui_idx < m_celllist.m_celllist.Count) {
				//设置内容
				m_ui_cells[ui_idx].SetCell(m_celllist.m_celllist[row_idx + ui_idx], m_col_idx);
				m_ui_cells[ui_idx].gameObject.SetActive(true);
			} else {
				m_ui_cells[ui_idx].gameObject.SetActive(false);
			}
		}

		RefreshUISelected();
	}

	/// <summary>
	/// Rows past the end of the data are cleared; the others map to an original index through
	/// GetOrgIdx, so highlights follow items across sorting and scrolling.
	/// </summary>
	private void RefreshUISelected() {
		//颜色更正 - 选中
		for(int ui_idx = 0; ui_idx < m_ui_cells.Length; ui_idx ++) {
			int data_idx = m_row_idx + ui_idx;
			if (data_idx < m_celllist.m_celllist.Count) {
				int org_idx = m_celllist.GetOrgIdx(data_idx);
				if (m_selected_idx.Contains(org_idx)) {
					m_ui_cells[ui_idx].Selected = true;
				} else {
					m_ui_cells[ui_idx].Selected = false;
				}
			} else {
				m_ui_cells[ui_idx].Selected = false;
			}
		}
	}

	/// <summary>
	/// The count bounds are inclusive; when the maximum is 0, the button's state is left unchanged.
	/// </summary>
	private void RefreshUIYesNo() {
		//确定 按钮
		//无限制选择
		if (m_select_num_max > 0) {
			if (m_selected_idx.Count >= m_select_num_min && m_selected_idx.Count <= m_select_num_max) {
				m_ok.gameObject.SetActive(true);
			} else {
				m_ok.gameObject.SetActive(false);
			}
		}
	}

	private void RefreshIdxByOnSort() {
		for (int i = 0; i < m_selected_idx.Count; i ++) {
			m_selected_idx[i] = m_celllist.GetOrgIdx(m_selected_idx[i]);
		}
		if (LastClicked != -1) {
			LastClicked = m_celllist.GetOrgIdx(LastClicked);
		}
	}

	public void Close() {
		gameObject.SetActive(false);
	}

	//all extern set the cell selected here
	public void SetSelectedCell(List<int> list) {
		foreach (var item in list) {
			if (item >= m_celllist.m_celllist.Count) {
				Debug.LogError("idx errL" + item);
				continue;
			}
			OnCellClicked(item);
		}
	}

	//event from cell 
	public void OnCellClicked(int ui_idx) {
		//记录排序前的序号
		int data_idx = ui_idx + m_row_idx; 
		int org_idx = m_celllist.GetOrgIdx(data_idx);

		LastClicked = org_idx;
		CellClicked = true;

		// With max 0 or 1, clicking a different row replaces the single selection; clicking the
		// row already selected keeps it and plays the failure sound.
		if (m_select_num_max == 0 || m_select_num_max == 1) {
			//单一选择
			//没有已经选中的 都不处理
			if (m_selected_idx.Count > 0) {
				if (!m_selected_idx.Contains(org_idx)) {
					m_selected_idx.Clear();
					m_selected_idx.Add(org_idx);
					//播放音效
					SoundManager.instance.PlayEF(EFFECT.BTN);
				} else {
					//播放音效
					SoundManager.instance.PlayEF(EFFECT.FAILD);
				}
			} else {
				m_selected_idx.Add(org_idx);
				//播放音效
				SoundManager.instance.PlayEF(EFFECT.BTN);
			}
		} else if (m_select_num_max > 1) {
			//多件选择
			if (!m_selected_idx.Contains(org_idx)) {
				if (m_selected_idx.Count < m_select_num_max) {
					m_selected_idx.Add(org_idx);
					//播放音效
					SoundManager.instance.PlayEF(EFFECT.BTN);
				} else {
					//播放音效
					SoundManager.instance.PlayEF(EFFECT.FAILD);
				}
			} else {
				m_selected_idx.Remove(org_idx);
				//播放音效
				SoundManager.instance.PlayEF(EFFECT.BTN);
			}
		}

		RefreshUISelected();
		RefreshUIYesNo();
	}

	/// <summary>
	/// Sets the result flag for the caller to poll and hides the window; the selection stays
	/// readable through SelectedCell.
	/// </summary>
	public void OnBtnOkInternal() {
		SoundManager.instance.PlayEF(EFFECT.BTN);
		this.YesClicked = true;
		this.Close();
	}

	public void OnBtnBackInternal() {
		SoundManager.instance.PlayEF(EFFECT.BTN);
		this.NoClicked = true;
		this.Close();
	}

	public void OnSliderV_change() {
		SoundManager.instance.PlayEF(EFFECT.BTN);
		// The slider uses whole numbers, so the cast loses nothing.
		this.m_row_idx = (int)m_slider_v.value;
		this.RefreshScrollview(m_row_idx, m_col_idx);
	}
	
	public void OnSliderH_change() {
		SoundManager.instance.PlayEF(EFFECT.BTN);
		this.m_col_idx = (int)m_slider_h.value;
		this.RefreshScrollview(m_row_idx, m_col_idx);
	}

	/// <summary>
	/// Only moves the slider, which clamps the value to its range; the redraw comes from whatever
	/// listens to the slider's change.
	/// </summary>
	public void OnBtnUp() {
		SoundManager.instance.PlayEF(EFFECT.BTN);

		m_slider_v.value --;
	}

	public void OnBtnDown() {
		SoundManager.instance.PlayEF(EFFECT.BTN);

		m_slider_v.value ++;
	}

	public void OnBtnLeft() {
		SoundManager.instance.PlayEF(EFFECT.BTN);

		m_slider_h.value --;
	}

	public void OnBtnRight() {
		SoundManager.instance.PlayEF(EFFECT.BTN);

		m_slider_h.value ++;
	}

	/// <summary>
	/// Pointer position at the last applied drag step, shared by the PointerDown and Drag handlers
	/// of every cell.
	/// </summary>
	private Vector2 m_drag_start;
	private Vector2 m_dlt_pos;
}
