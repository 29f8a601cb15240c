// The host's scene table: the save and load scene (loadgame).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>Four slot cells, each a button wired to OnBtnSaveSlotClicked with its slot number
    /// 1..4, a back button and the confirm dialog. The cells are made here: a bound array of a script
    /// type would get the scene's one existing cell in every entry.</summary>
    void BuildLoadGame(Transform canvas)
    {
        GameObject go = Make("SaveLoad", canvas);
        SaveLoad sl = (SaveLoad)go.AddComponent(typeof(SaveLoad));
        sl.m_cells = new ui_save_cell[Lengths["SaveLoad.m_cells"]];
        for (int i = 0; i < sl.m_cells.Length; i++)
        {
            GameObject cell = Make("m_cells[" + i + "]", go.transform);
            AddScripts(cell, typeof(ui_save_cell));
            Control(cell, typeof(Button));
            sl.m_cells[i] = cell.GetComponent<ui_save_cell>();
            sl.m_cells[i].m_idx.text = (i + 1).ToString();
            Wire(cell.GetComponent<Button>(), sl, "OnBtnSaveSlotClicked", i + 1);
        }
        AddScripts(go, typeof(SaveLoad));
        Wire(Make("m_btn_back", go.transform, typeof(Button)).GetComponent<Button>(), sl, "OnBtnBack");
    }
}
