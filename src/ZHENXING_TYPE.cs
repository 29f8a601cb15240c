using UnityEngine;
 
/// <summary>
/// Formation terrain type, stored as "typeid" in sansys; each value has a ZhenxingTypeDetail.
/// </summary>
public enum ZHENXING_TYPE {
    PINGDI = 0,
    SHANQIU = 1,
    SHUISHANG = 2,
}
