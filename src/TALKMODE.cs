using UnityEngine;
 
/// <summary>
/// ui_talk uses one board for a single speaker and alternates two boards for several.
/// </summary>
public enum TALKMODE {
    SINGLE = 0,
    MUTILP = 1,
}
