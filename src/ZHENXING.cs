using UnityEngine;
 
/// <summary>
/// Formations are bit flags tested against DataHero.m_zhengbits; bit n is formation slot n
/// (l1_ui_heroinfo, ui_heroeditor, ui_prebattle). BAGUA is outside the 12 formation bits, so no
/// hero can take it; it is only compared.
/// </summary>
public enum ZHENXING {
    NONE = 0,
    ZHUIXING = 1,
    GOUXING = 2,
    JIXING = 4,
    HEYI = 8,
    YULIN = 16,
    YANYUE = 32,
    FENGSHI = 64,
    HENGE = 128,
    CHANGSHE = 256,
    FANGYUAN = 512,
    YANXING = 1024,
    SHUIZHEN = 2048,
    BAGUA = 4096,
}
