/*
 * Returns an empty string whatever battle is passed in.
 */
using UnityEngine;

public class DebugInfo : MonoBehaviour {

    public static string DumpDataBattleInfo(DataBattle battle)
    {
        string str = string.Empty;

        return str;
    }
}
