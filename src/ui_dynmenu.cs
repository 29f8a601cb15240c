/*
 * Builds a popup grid of buttons from a string array. Show clears old buttons, creates one button
 * per entry and sizes the cells. A click records the 1-based entry number, calls the optional
 * callback, then hides the menu. Callers either pass a callback or poll Clicked and LastBtnId.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_dynmenu : MonoBehaviour
{
    public delegate void OnDelegateClick(int idx);
    private GridLayoutGroup m_grid;
    public Button m_btn_perfabs;

    public bool Clicked = false;
    public int LastBtnId = 0;
    private OnDelegateClick m_onclick;

    private void Awake()
    {
        m_grid = GetComponent<GridLayoutGroup>();
    }

    /// <summary>
    /// Fetches the grid here too because this can run before Awake when the object has not yet been
    /// active.
    /// </summary>
    public void SetRows(int rows)
    {
        if (m_grid == null)
        {
            m_grid = GetComponent<GridLayoutGroup>();
        }
        m_grid.constraintCount = rows;
    }

    private void Clean()
    {
        var btns = m_grid.GetComponentsInChildren<Button>();
        foreach (var b in btns)
        {
            Destroy(b.gameObject);
        }
    }

	public void Show(string[] menu, OnDelegateClick OnClick = null)
	{
		gameObject.SetActive (true);

        Clean();
        Clicked = false;
        LastBtnId = 0;
        m_onclick = OnClick;
        // Cells start at the prefab sprite's size and only widen, to the widest label plus 20,
        // when some label exceeds that width.
        m_grid.cellSize = m_btn_perfabs.image.sprite.rect.size;
        float max = m_grid.cellSize.x;
        for (int ii = 0; ii < menu.Length; ++ii)
        {
            Button btn = Instantiate<Button>(m_btn_perfabs);
            // The 1-based index is stored as the object name and parsed back on click, e.g. the
            // third entry reports 3.
            btn.gameObject.name = (ii + 1).ToString();
            btn.gameObject.SetActive(true);
            btn.transform.SetParent(m_grid.transform);
            btn.transform.localScale = Vector3.one;
            Text t = btn.GetComponentInChildren<Text>();
            t.text = menu[ii];
            // Forces a layout pass so that preferredWidth reflects the new text before it is
            // compared.
            m_grid.CalculateLayoutInputHorizontal();
            m_grid.CalculateLayoutInputVertical();
            if (t.preferredWidth > max)
                max = t.preferredWidth;
            btn.onClick.AddListener(
                ()=>{
                    Clicked = true;
                    LastBtnId = int.Parse(btn.gameObject.name);
                    if (m_onclick != null)
                    {
                        m_onclick(LastBtnId);
                    }
                    Close();
                });
        }
        if (max > m_grid.cellSize.x)
        {
            m_grid.cellSize = new Vector2(max + 20, m_grid.cellSize.y);
        }
	}

    public void Close()
    { 
	    gameObject.SetActive(false);
    }
}
