using UnityEngine;
using UnityEngine.UI;
 
/// <summary>
/// Unnumbered entries count on from the one before: HS_DILU is 2, SW_QIXINGBAODAO is 5,
/// SW_LIUXINGCHUI is 19.
/// </summary>
public enum ITEM {
    //回复部队HP 1-2
    HS_CHITUMA = 1,
    HS_DILU,
    //增HP 3-3
    HS_ZHUAHUANGFEIDIAN,
    //克兵种 4-4
    HS_JUEYING,
    //刀 5-10
    SW_QIXINGBAODAO,
    SW_YITIANJIAN,
    SW_QINGGANGJIAN,
    SW_CHIXIONGJIAN,
    SW_GUDINGDAO,
    SW_QINGLONGYANYUEDAO,
    //枪 11-13
    SW_SANJIANDAO,
    SW_SHEMAO,
    SW_TIEJISHEMAO,
    //弓  14-14
    SW_FANGTIANHUAJI,
    //双持 15-15
    SW_SHUANGTIEJI,
    //斧 16-16
    SW_DAFU,
    //鞭 17-18
    SW_TIEBIAN,
    SW_TIEJILIGUDUO,
    //锤 19
    SW_LIUXINGCHUI,

    //books need drawing manually
    BK_SUNZIBINGFA = 20,
    BK_LIUTAO = 21,
    BK_MENGDEXINSHU = 22,
    BK_BINGFAERSHISIPIAN = 23,
    BK_CHUNQIUZUOSHIZHUAN = 24,
    //book need send
    BK_SHIJI = 25,
    BK_QINGNANGSHU = 26,
    BK_TAIPINGQINGLINGDAO = 27,
    BK_DUNJIATIANSHU = 28,
    BK_TAIPINGYAOSHU = 29,
    BK_XISHUDIXINGTU = 30,
    BK_PINGMANZHIZHANG = 31,
    //加速城发展速度
    IT_YUXI = 32,

    //machine
    HS_DAWANMA = 33,
    HS_SILUNCHE = 34,

    //weapons 
    SW_TIESUO = 35,
    SW_FEIDAO = 36,
    SW_DUANJI = 37,
    SW_LIGUANGGONG = 38,
    SW_YANGYOUJIGONG = 39,

    //more need drawing for junshi points
    IT_MAFEISHAN = 40,
    IT_WUSHISHAN = 41,

    //48 book left
    BK_SANLUE = 42,
    /// <summary>
    /// Counts on from 42, so BK_SHANHAIJING is 48.
    /// </summary>
    BK_WUZI,
    BK_MOZI,
    BK_HANSHU,
    BK_ZHANGUOCHE,
    BK_HUAINANZI,
    BK_SHANHAIJING,
}
