using UnityEngine;
 
/// <summary>
/// Stored as ints in saves ("techdata") and as "needwp" in sansys, so each value stays explicit.
/// 1-12 are the formation techs, in formation order (QIANGQI for ZHUIXING ... LOUCHUAN for
/// SHUIZHEN). HUOYAO is not in TechData.ItemList.
/// </summary>
public enum TECH_ITEM {
    NONE = 0,
    QIANGQI = 1,
    LIANLU = 2,
    MULIU = 3,
    JUNYUETAI = 4,
    CHONGCHE = 5,
    QINGZHUANGKAI = 6,
    ZHANCHE = 7,
    HUZHANCHE = 8,
    XIUTONGKAI = 9,
    TOUSHICHE = 10,
    CHANGGONG = 11,
    LOUCHUAN = 12,
    TUNTIAN_LV1 = 13,
    TUNTIAN_LV2 = 14,
    TUNTIAN_LV3 = 15,
    KAIFA_LV1 = 16,
    KAIFA_LV2 = 17,
    KAIFA_LV3 = 18,
    SHICHANG_LV1 = 19,
    SHICHANG_LV2 = 20,
    SHICHANG_LV3 = 21,
    HUOYAO_LV1 = 22,
    HUOYAO_LV2 = 23,
    HUOYAO_LV3 = 24,
}
