/*
 * Shows a minimap for the given map id with one colored marker per army, blue for attackers and
 * red for the rest; clicking the map closes it. Marker images are pooled: the pool only grows to
 * match the army count, then every marker is hidden and one is re-shown and placed per army.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ui_minimap : MonoBehaviour {
    public Image m_miniarmy_perfab;
    public RectTransform m_miniarmy_root;
    List<Image> m_pool;
    Image m_minimap;

    void Awake()
    {
        m_minimap = GetComponent<Image>();
        GetComponent<Button>().onClick.AddListener(() =>
        {
            Close();
        });
    }

    public void Show(int mapid, Dictionary<int, l2_ui_army> armys)
    {
        gameObject.SetActive(true);
        // Map ids are 1-based; an id beyond the sprite array leaves the previous sprite in place.
        if (mapid - 1 < Refs.Instance.Mapimgs.Length)
            m_minimap.sprite = Refs.Instance.Mapimgs[mapid - 1];
        if (m_pool == null)
            m_pool = new List<Image>();
        if (armys.Count > m_pool.Count)//Generate
        {
            int cnt = armys.Count - m_pool.Count;
            for (int i = 0; i < cnt; i++)
            {
                Image army = Instantiate(m_miniarmy_perfab);
                army.transform.SetParent(m_miniarmy_root, false);
                m_pool.Add(army);
            }
        }
        foreach (Image im in m_pool)
        {
            im.gameObject.SetActive(false);
        }
        int idx = 0;
        foreach (l2_ui_army army in armys.Values)
        {
            m_pool[idx].gameObject.SetActive(true);
            m_pool[idx].transform.localPosition = Grid2Pos(army.GridXY);
            if (army.isAttacker)
                m_pool[idx].color = Color.blue;
            else
                m_pool[idx].color = Color.red;
            idx++;
        }
    }

    private Vector2 Grid2Pos(GRIDXY xy)
    {
        // Grid coordinates are scaled by the minimap size over 21; for a map 210 pixels wide, x =
        // 10 gives 100.
        return new Vector2(m_minimap.rectTransform.rect.size.x * xy.x / 21, m_minimap.rectTransform.rect.size.y * xy.y / 21);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
