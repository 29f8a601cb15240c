using UnityEngine;
 
/// <summary>
/// Drawn as Random.Range(0, 9) and used as a sprite index, so the values run 0..8; 0 is no wind.
/// </summary>
public enum WIND_DIR {
    WIND_NONE = 0,
    WIND_0 = 1,
    WIND_45 = 2,
    WIND_90 = 3,
    WIND_135 = 4,
    WIND_180 = 5,
    WIND_225 = 6,
    WIND_270 = 7,
    WIND_315 = 8,
}
