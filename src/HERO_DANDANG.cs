/*
 * Hero role assignments, with 0 to 5 contiguous and then a jump to 10 to 13 for the DEV_ entries.
 */
using UnityEngine;
using UnityEngine.UI;
 
public enum HERO_DANDANG {
	JUNSHI = 0,
	RENSHI = 1,
	NEIZHENG = 2,
	JIMOU = 3,
	WAIJIAO = 4,
	TESHU = 5,
    DEV_SHANGYE = 10,
    DEV_NONGYE = 11,
    DEV_FANGZAI = 12,
    DEV_CHENGFANG = 13,
}
