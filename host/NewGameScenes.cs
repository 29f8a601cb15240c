// The host's scene table: the new-game scenes (gamemode, selectstory, storycfg, selectgroup, CustomGroupCfg).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildGameMode(Transform canvas)
    {
        Scripts("GameMode", canvas, typeof(GameMode));
    }

    void BuildSelectStory(Transform canvas)
    {
        Scripts("SelectStory", canvas, typeof(SelectStory));
    }

    void BuildStoryCfg(Transform canvas)
    {
        Scripts("StoryCfg", canvas, typeof(StoryCfg));
    }

    void BuildSelectGroup(Transform canvas)
    {
        Scripts("SelectGroup", canvas, typeof(SelectGroup));
    }

    void BuildCustomGroupCfg(Transform canvas)
    {
        Scripts("CusGroupCfg", canvas, typeof(CusGroupCfg));
    }
}
