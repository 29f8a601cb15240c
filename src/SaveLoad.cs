/*
 * Save and load slot screen. Its mode comes from two static flags set before the scene loads:
 * m_isSave picks save or load, and m_fromStart tells whether it was opened from the start scene or
 * from a running game. On start each slot cell is filled from the save metadata, and the cell's
 * enabled flag marks it as occupied; the click handler relies on that flag. Confirmed saves and
 * loads set the map's interrupt state to SAVELOAD and load the l1map scene.
 */
using UnityEngine;

using UnityEngine.UI;
using System;


public class SaveLoad : MonoBehaviour
{
    public ui_confirm m_confirm;
    public Text m_storytitle;
    public Image m_masterhead;
    public Text m_title;

    public ui_save_cell[] m_cells;
    
    public static bool m_isSave = false;
    public static bool m_fromStart = false;

    void Awake()
    {
        Application.targetFrameRate = 30;

    }
    // Use this for initialization
    void Start()
    {
        m_confirm.Close();


        LoadSaves();

        if (m_fromStart)
        {
            // Saving when opened from the start scene is not a valid mode and is only logged.
            if (m_isSave)
            {
                Debug.LogError("invalid scene");
            }
        }
        else
        { 
		}

        if (m_isSave)
        {
            m_title.text = "保存檔案";
        }
        else
        {
            m_title.text = "讀取檔案";
        }
    }

    public void OnBtnBack()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0);
        
        // Back returns to wherever the screen was opened from.
        if (m_fromStart)
        {
            Misc.LoadScene("startscene", SceneTransStyle.FADE);
        }
        else
        {
            Misc.LoadScene("l1map", SceneTransStyle.FADE);
        }
    }

    /// <summary>
    /// The clicked slot is kept here because the confirm dialog later calls back without an
    /// argument.
    /// </summary>
    private int m_operate_slotid;
   
    /// <summary>
    /// Slot ids are 1-based, so slot 1 is cell 0. Saving over a filled slot asks first; an empty
    /// slot saves at once. Loading needs at least one save and a filled slot, and asks for
    /// confirmation only when it would abandon a running game.
    /// </summary>
    public void OnBtnSaveSlotClicked(int slotid)
    {
        m_operate_slotid = slotid;

        SoundManager.instance.PlayEF(EFFECT.BTN, 0);
        if (m_isSave)
        {
            if (m_cells[slotid-1].enabled)
            {
                m_confirm.Show("確定要覆蓋當前存檔嗎?");
                m_confirm.OnBtnOkClicked = OnConfirmSaveOk;
            }
            else
            {
                OnConfirmSaveOk();
            }
        }
        else
        {
            if (Datacenter.Instance.m_saves.Count > 0)
            {
                if (m_fromStart)
                {
                    if (m_cells[slotid-1].enabled)
                    {
                        OnConfirmLoadOk();
                    }
                }
                else
                {
                    if (m_cells[slotid-1].enabled)
                    {
                        m_confirm.Show("確定要放棄當前遊戲,讀取存檔嗎?");
                        m_confirm.OnBtnOkClicked = OnConfirmLoadOk;
                    }
                }
            }
           
        }


    }
    
    void OnConfirmSaveOk()
    {
        l1_logic.m_interrupt = L1_INTERRUPT.SAVELOAD;
        Datacenter.Instance.Save(m_operate_slotid);

        Misc.LoadScene("l1map", SceneTransStyle.FADE);
    }

    void OnConfirmLoadOk()
    {
        l1_logic.m_interrupt = L1_INTERRUPT.SAVELOAD;
        // The load key is the slot id as a string, e.g. slot 2 gives "2". The loaded story id is
        // then copied into Misc.m_story_idx.
        Datacenter.Instance.Retrieve(m_operate_slotid.ToString(), false);
        Misc.m_story_idx = Datacenter.Instance.m_storyid;
        Misc.LoadScene("l1map", SceneTransStyle.FADE);

    }
    void LoadSaves()
    {
        Datacenter.Instance.LoadMetaSaves();

        for (int i = 0; i < m_cells.Length; i++)
        {
            // Every cell starts disabled and is enabled only when non-null metadata exists at the
            // same index, so cell i mirrors save slot i + 1.
            m_cells[i].enabled = false;

            if (Datacenter.Instance.m_saves.Count > i && Datacenter.Instance.m_saves[i] != null)
            {
                MetaSave meta = Datacenter.Instance.m_saves[i];
                m_cells[i].enabled = true;
                m_cells[i].m_years.text = String.Format("{0}年{1}月", meta.Year, meta.Month);
                // The timestamp uses dashes in the time part too, in the form yyyy-MM-dd HH-mm-ss.
                m_cells[i].m_data.text = meta.Data.ToString("yyyy-MM-dd HH-mm-ss");
                m_cells[i].m_mastername.text = meta.MasterName;

                // Maps the difficulty to a label; any other value leaves the cell's label
                // unchanged.
                if (meta.Diff == StoryDifficult.EASY)
                {
                    m_cells[i].m_diff.text = "簡單";
                }
                else if (meta.Diff == StoryDifficult.NORMAL)
                {
                    m_cells[i].m_diff.text = "一般";
                }
                else if (meta.Diff == StoryDifficult.HARD)
                {
                    m_cells[i].m_diff.text = "困難";
                }



            }
            else
            {
            
            }
        } 

    }
    
    
}
