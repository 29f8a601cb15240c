/*
 * Reports a click on its grid to the l2_ui_map singleton by storing the coordinate and raising
 * OnGridClicked.
 */
using UnityEngine;

public class l2_ui_grid_indicater : MonoBehaviour 
{
    public GRIDXY m_gridxy;

    public void OnClick()
    {
        if (l2_ui_map.Instance != null)
        {
            l2_ui_map.Instance.SelectedGridXY = m_gridxy;
            l2_ui_map.Instance.OnGridClicked = true;
        }
    }
}
