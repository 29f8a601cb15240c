// The host's scene table: the save and load scene (loadgame).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>Four slot cells, each a button wired to OnBtnSaveSlotClicked with its slot number
    /// 1..4, a back button and the confirm dialog.</summary>
    void BuildLoadGame(Transform canvas)
    {
        SaveLoad sl = Scripts("SaveLoad", canvas, typeof(SaveLoad)).GetComponent<SaveLoad>();
        for (int i = 0; i < sl.m_cells.Length; i++)
        {
            sl.m_cells[i].m_idx.text = (i + 1).ToString();
            Wire(Control(sl.m_cells[i].gameObject, typeof(Button)), sl, "OnBtnSaveSlotClicked", i + 1);
        }
        Wire(Make("m_btn_back", sl.transform, typeof(Button)).GetComponent<Button>(), sl, "OnBtnBack");
    }
}
