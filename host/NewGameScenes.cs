// The host's scene table: the new-game scenes (gamemode, selectstory, storycfg, selectgroup, CustomGroupCfg).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildGameMode(Transform canvas)
    {
        Scripts("GameMode", canvas, typeof(GameMode));
    }

    /// <summary>Four scenario buttons, each with a gradient on its text, wired to OnBtnStory(0..3);
    /// the page buttons wired to OnBtnLeft/OnBtnRight.</summary>
    void BuildSelectStory(Transform canvas)
    {
        SelectStory s = Scripts("SelectStory", canvas, typeof(SelectStory)).GetComponent<SelectStory>();
        for (int i = 0; i < s.m_btn_story.Length; i++)
        {
            Control(s.m_btn_story[i].GetComponentInChildren<Text>(true).gameObject, typeof(ui_text_gradient));
            Wire(s.m_btn_story[i], s, "OnBtnStory", i);
        }
        Wire(s.m_btn_left, s, "OnBtnLeft");
        Wire(s.m_btn_right, s, "OnBtnRight");
    }

    /// <summary>The difficulty slider steps through the StoryDifficult values.</summary>
    void BuildStoryCfg(Transform canvas)
    {
        StoryCfg s = Scripts("StoryCfg", canvas, typeof(StoryCfg)).GetComponent<StoryCfg>();
        s.m_sd_difficult.maxValue = (int)StoryDifficult.HARD;
        s.m_sd_difficult.wholeNumbers = true;
    }

    /// <summary>The map view first, so SelectGroup.m_l1_map points at it.</summary>
    void BuildSelectGroup(Transform canvas)
    {
        MapView(canvas);
        Scripts("SelectGroup", canvas, typeof(SelectGroup));
    }

    void BuildCustomGroupCfg(Transform canvas)
    {
        Scripts("CusGroupCfg", canvas, typeof(CusGroupCfg));
    }
}
