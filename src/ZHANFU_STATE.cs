using UnityEngine;
 
/// <summary>
/// What is decided for a captured officer: recruited, executed or released (the default).
/// </summary>
public enum ZHANFU_STATE {
    JOIN = 0,
    KILL = 1,
    RELEASE = 2,
}
