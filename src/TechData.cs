/*
 * Keeps the researched TECH_ITEM values, the item being researched and a month counter, and turns
 * them to and from a string-keyed map with Save and Retrieve. Static switch tables give, for each
 * item, which NeedType it costs, its prerequisite, its SHENGWANG, month and price costs, and its
 * display texts. Most tables log an error and return a fallback for values they don't list.
 * GetTechListUI turns m_item_valid into a comma-separated list of names.
 */
using UnityEngine;
using System.Collections.Generic;

public class TechData {
  //科技值
  public List<TECH_ITEM> m_item_valid;
  //当前研究的科技
  public TECH_ITEM m_cur_research_item;
  //科技累计推进的时间
  public int m_used_month;

  /// <summary>
  /// Starts with nothing researched, no research in progress (NONE) and zero months counted.
  /// </summary>
  public TechData(){
    m_item_valid = new List<TECH_ITEM>();
    m_cur_research_item = TECH_ITEM.NONE;
    m_used_month = 0;
  }

  /// <summary>
  /// TECK_KEY is public for callers to store this object under. The three private sub keys name the
  /// entries in the map that Save returns and Retrieve reads.
  /// </summary>
  public const string TECK_KEY = "techdata";
  private const string TECH_SUBKEY_VALID = "tv";
  private const string TECH_SUBKEY_CURRESEARCH = "tc";
  private const string TECH_SUBKEY_USED_MONTH = "tum";

  /// <summary>
  /// Holds 21 items: twelve single technologies, then levels 1 to 3 of TUNTIAN, KAIFA and SHICHANG.
  /// </summary>
  public static TECH_ITEM[] ItemList = {
    TECH_ITEM.QIANGQI,
    TECH_ITEM.LIANLU,
    TECH_ITEM.MULIU,
    TECH_ITEM.JUNYUETAI,
    TECH_ITEM.CHONGCHE,
    TECH_ITEM.QINGZHUANGKAI,
    TECH_ITEM.ZHANCHE,
    TECH_ITEM.HUZHANCHE,
    TECH_ITEM.XIUTONGKAI,
    TECH_ITEM.TOUSHICHE,
    TECH_ITEM.CHANGGONG,
    TECH_ITEM.LOUCHUAN,
    TECH_ITEM.TUNTIAN_LV1,
    TECH_ITEM.TUNTIAN_LV2,
    TECH_ITEM.TUNTIAN_LV3,
    TECH_ITEM.KAIFA_LV1,
    TECH_ITEM.KAIFA_LV2,
    TECH_ITEM.KAIFA_LV3,
    TECH_ITEM.SHICHANG_LV1,
    TECH_ITEM.SHICHANG_LV2,
    TECH_ITEM.SHICHANG_LV3,
  };

  /// <summary>
  /// Replaces the current state rather than adding to it. All three sub keys must exist, or the
  /// dictionary indexer throws. The tv value must be a List&lt;object&gt;, because as gives null
  /// for any other type and the foreach then throws. Each element goes through Convert.ToInt32, so
  /// "3" and a boxed 3 both load as item 3.
  /// </summary>
  public void Retrieve(Dictionary<string, System.Object> dic){
    m_item_valid = new List<TECH_ITEM>();
    List<System.Object> list = dic[TECH_SUBKEY_VALID] as List<System.Object>;
    foreach(var e in list){
      m_item_valid.Add((TECH_ITEM)System.Convert.ToInt32(e));
    }
    m_cur_research_item = (TECH_ITEM)System.Convert.ToInt32(dic[TECH_SUBKEY_CURRESEARCH]);
    m_used_month = System.Convert.ToInt32(dic[TECH_SUBKEY_USED_MONTH]);
  }

  /// <summary>
  /// Writes every value as a decimal string, so an item whose int value is 5 becomes "5". The valid
  /// list becomes a List&lt;string&gt; in m_item_valid order.
  /// </summary>
  public Dictionary<string, System.Object> Save(){
    Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>();
    List<string> list = new List<string>();
    foreach(var e in m_item_valid){
      list.Add(((int)e).ToString());
    }
    dic[TECH_SUBKEY_VALID] = list;
    dic[TECH_SUBKEY_CURRESEARCH] = ((int)m_cur_research_item).ToString();
    dic[TECH_SUBKEY_USED_MONTH] = m_used_month.ToString();
    return dic;
  }

  /// <summary>
  /// GOLD items are the ones GetMonthNeed lists, and SHENGWANG items are the ones GetShengwangNeed
  /// lists. GetPriceNeed covers both kinds.
  /// </summary>
  public enum NeedType{
    GOLD,
    SHENGWANG,
  }

  //研究这个科技需要什么
  public static NeedType GetNeedType(TECH_ITEM item){
    // Six items are SHENGWANG: MULIU, JUNYUETAI, CHONGCHE, QINGZHUANGKAI, HUZHANCHE and CHANGGONG.
    // The other 15 items in ItemList are GOLD. An unlisted value logs an error and still returns
    // GOLD.
    switch(item){
      case TECH_ITEM.QIANGQI:
        return NeedType.GOLD;
      case TECH_ITEM.LIANLU:
        return NeedType.GOLD;
      case TECH_ITEM.MULIU:
        return NeedType.SHENGWANG;
      case TECH_ITEM.JUNYUETAI:
        return NeedType.SHENGWANG;
      case TECH_ITEM.CHONGCHE:
        return NeedType.SHENGWANG;
      case TECH_ITEM.QINGZHUANGKAI:
        return NeedType.SHENGWANG;
      case TECH_ITEM.ZHANCHE:
        return NeedType.GOLD;
      case TECH_ITEM.HUZHANCHE:
        return NeedType.SHENGWANG;
      case TECH_ITEM.XIUTONGKAI:
        return NeedType.GOLD;
      case TECH_ITEM.TOUSHICHE:
        return NeedType.GOLD;
      case TECH_ITEM.CHANGGONG:
        return NeedType.SHENGWANG;
      case TECH_ITEM.LOUCHUAN:
        return NeedType.GOLD;
      case TECH_ITEM.TUNTIAN_LV1:
      case TECH_ITEM.TUNTIAN_LV2:
      case TECH_ITEM.TUNTIAN_LV3:
        return NeedType.GOLD;
      case TECH_ITEM.KAIFA_LV1:
      case TECH_ITEM.KAIFA_LV2:
      case TECH_ITEM.KAIFA_LV3:
        return NeedType.GOLD;
      case TECH_ITEM.SHICHANG_LV1:
      case TECH_ITEM.SHICHANG_LV2:
      case TECH_ITEM.SHICHANG_LV3:
        return NeedType.GOLD;
      default:
        Debug.LogError("err item:"+item);
        return NeedType.GOLD;
    }
  }

  /// <summary>
  /// Returns the item that must come first, one step at a time: TUNTIAN_LV3 gives TUNTIAN_LV2,
  /// which gives TUNTIAN_LV1, which gives NONE, meaning nothing is required. HUOYAO levels have
  /// entries here but are not in ItemList. The default logs nothing.
  /// </summary>
  public static TECH_ITEM GetNeedItem(TECH_ITEM item){
    switch(item){
      case TECH_ITEM.TUNTIAN_LV2:
        return TECH_ITEM.TUNTIAN_LV1;
      case TECH_ITEM.TUNTIAN_LV3:
        return TECH_ITEM.TUNTIAN_LV2;

      case TECH_ITEM.HUOYAO_LV2:
        return TECH_ITEM.HUOYAO_LV1;
      case TECH_ITEM.HUOYAO_LV3:
        return TECH_ITEM.HUOYAO_LV2;

      case TECH_ITEM.SHICHANG_LV2:
        return TECH_ITEM.SHICHANG_LV1;
      case TECH_ITEM.SHICHANG_LV3:
        return TECH_ITEM.SHICHANG_LV2;
      default:
      return TECH_ITEM.NONE;
    }
  }

  /// <summary>
  /// Covers exactly the six items that GetNeedType marks SHENGWANG. A GOLD item reaches the
  /// default, which logs an error and returns 0, so check GetNeedType before calling.
  /// </summary>
  public static int GetShengwangNeed(TECH_ITEM item){
    switch(item){   
      case TECH_ITEM.MULIU:{
        return 550;
      }
      case TECH_ITEM.JUNYUETAI:{
        return 650;
      }
      case TECH_ITEM.CHONGCHE:{
        return 500;
      }
      case TECH_ITEM.QINGZHUANGKAI:{
        return 700;
      }
      case TECH_ITEM.HUZHANCHE:{
        return 600;
      }
      case TECH_ITEM.CHANGGONG:{
        return 450;
      }
      default:
        Debug.LogError("err item:"+item);
        return 0;
    }
  }

  /// <summary>
  /// Covers exactly the 15 items that GetNeedType marks GOLD. Chain levels grow, for example
  /// TUNTIAN takes 6, 12 and 24 months, while SHICHANG_LV3 stays at 12. SHENGWANG items log an
  /// error and get 0.
  /// </summary>
  public static int GetMonthNeed(TECH_ITEM item){
    switch(item){
      case TECH_ITEM.QIANGQI:{
        return 6;
      }
      case TECH_ITEM.LIANLU:{
        return 8;
      }
      case TECH_ITEM.ZHANCHE:{
        return 3;
      }
      case TECH_ITEM.XIUTONGKAI:{
        return 6;
      }
      case TECH_ITEM.TOUSHICHE:{
        return 12;
      }
      case TECH_ITEM.LOUCHUAN:{
        return 12;
      }
      case TECH_ITEM.TUNTIAN_LV1:{
        return 6;
      }
      case TECH_ITEM.TUNTIAN_LV2:{
        return 12;
      }
      case TECH_ITEM.TUNTIAN_LV3:{
        return 24;
      }
      case TECH_ITEM.KAIFA_LV1:{
        return 6;
      }
      case TECH_ITEM.KAIFA_LV2:{
        return 12;
      }
      case TECH_ITEM.KAIFA_LV3:{
        return 24;
      }
      case TECH_ITEM.SHICHANG_LV1:{
        return 6;
      }
      case TECH_ITEM.SHICHANG_LV2:{
        return 12;
      }
      case TECH_ITEM.SHICHANG_LV3:{
        return 12;
      }
      default:
        Debug.LogError("err item:"+item);
        return 0;
    }
  }

  /// <summary>
  /// Gives a price for all 21 items in ItemList, of either NeedType; for example, KAIFA levels 1 to
  /// 3 cost 15000, 38000 and 80000. Any other value logs an error and returns 0.
  /// </summary>
  public static int GetPriceNeed(TECH_ITEM item){
    switch(item){
      case TECH_ITEM.QIANGQI:{
        return 36000;
      }
      case TECH_ITEM.LIANLU:{
        return 27000;
      }
      case TECH_ITEM.MULIU:{
        return 36000;
      }
      case TECH_ITEM.JUNYUETAI:{
        return 27000;
      }
      case TECH_ITEM.CHONGCHE:{
        return 9000;
      }
      case TECH_ITEM.QINGZHUANGKAI:{
        return 36000;
      }
      case TECH_ITEM.ZHANCHE:{
        return 9000;
      }
      case TECH_ITEM.HUZHANCHE:{
        return 40000;
      }
      case TECH_ITEM.XIUTONGKAI:{
        return 18000;
      }
      case TECH_ITEM.TOUSHICHE:{//投石车
        return 54000;
      }
      case TECH_ITEM.CHANGGONG:{
        return 27000;
      }
      case TECH_ITEM.LOUCHUAN:{
        return 45000;
      }
      case TECH_ITEM.TUNTIAN_LV1:{
        return 18000;
      }
      case TECH_ITEM.TUNTIAN_LV2:{
        return 40000;
      }
      case TECH_ITEM.TUNTIAN_LV3:{
        return 100000;
      }
      case TECH_ITEM.KAIFA_LV1:{//开发加速
        return 15000;
      }
      case TECH_ITEM.KAIFA_LV2:{
        return 38000;
      }
      case TECH_ITEM.KAIFA_LV3:{
        return 80000;
      }
      case TECH_ITEM.SHICHANG_LV1:{
        return 12000;
      }
      case TECH_ITEM.SHICHANG_LV2:{
        return 50000;
      }
      case TECH_ITEM.SHICHANG_LV3:{
        return 100000;
      }
      default:
        Debug.LogError("err item:"+item);
        return 0;
    }
  }



  /// <summary>
  /// All levels of a chain share one effect text, so the level only shows through GetItemName.
  /// Unlisted values log an error and return an empty string.
  /// </summary>
  public static string GetContext(TECH_ITEM item){
    switch(item){
      case TECH_ITEM.QIANGQI:
        return "增強【錐形陣】的【攻擊】、【防禦】能力。";
      case TECH_ITEM.LIANLU:
        return "增強【鉤形陣】的【弓攻】、【弓防】、【射程】。";
      case TECH_ITEM.MULIU:
        return "增強【箕形陣】的【防禦】、【弓防】。";
      case TECH_ITEM.JUNYUETAI:
        return "增強【鶴翼陣】的【防禦】、【弓防】。";
      case TECH_ITEM.CHONGCHE:
        return "增強【魚鱗陣】的【防禦】、【弓防】。";
      case TECH_ITEM.QINGZHUANGKAI:
        return "增強【偃月陣】的【機動力】、【防禦】、【弓防】。";
      case TECH_ITEM.ZHANCHE:
        return "增強【鋒失陣】的【防禦】、【弓防】。";
      case TECH_ITEM.HUZHANCHE:
        return "增強【衡厄陣】的【機動力】、【攻擊】、【防禦】、【弓防】。";
      case TECH_ITEM.XIUTONGKAI:
        return "增強【長蛇陣】的【防禦】、【弓防】。";
      case TECH_ITEM.TOUSHICHE:
        return "增強【方圓陣】的【弓攻】。";
      case TECH_ITEM.CHANGGONG:
        return "增強【雁形陣】的【弓防】。";
      case TECH_ITEM.LOUCHUAN:
        return "增強【水陣】的【攻擊】、【防禦】、【弓防】。";
    case TECH_ITEM.TUNTIAN_LV1:
      return "减少日常军粮消耗";
    case TECH_ITEM.TUNTIAN_LV2:
      return "减少日常军粮消耗";
    case TECH_ITEM.TUNTIAN_LV3:
      return "减少日常军粮消耗";
    case TECH_ITEM.KAIFA_LV1:
      return "增加批量开发城市数量";
    case TECH_ITEM.KAIFA_LV2:
      return "增加批量开发城市数量";
    case TECH_ITEM.KAIFA_LV3:
      return "增加批量开发城市数量";
    case TECH_ITEM.SHICHANG_LV1:
      return "增大金米交易市场开启的概率";
    case TECH_ITEM.SHICHANG_LV2:
      return "增大金米交易市场开启的概率";
    case TECH_ITEM.SHICHANG_LV3:
      return "增大金米交易市场开启的概率";
      default:
        Debug.LogError("err item:"+item);
        return string.Empty;
    }
  }

  /// <summary>
  /// Names the chain levels 1 to 3. Unlisted values log an error and return an empty string.
  /// </summary>
  public static string GetItemName(TECH_ITEM item){
    switch(item){
      case TECH_ITEM.QIANGQI:
        return "強騎兵";
      case TECH_ITEM.LIANLU:
        return "連弩";
      case TECH_ITEM.MULIU:
        return "木牛";
      case TECH_ITEM.JUNYUETAI:
        return "軍樂臺";
      case TECH_ITEM.CHONGCHE:
        return "沖車";
      case TECH_ITEM.QINGZHUANGKAI:
        return "輕裝鎧";
      case TECH_ITEM.ZHANCHE:
        return "戰車";
      case TECH_ITEM.HUZHANCHE:
        return "虎戰車";
      case TECH_ITEM.XIUTONGKAI:
        return "袖筒鎧";
      case TECH_ITEM.TOUSHICHE:
        return "投石車";
      case TECH_ITEM.CHANGGONG:
        return "長弓";
      case TECH_ITEM.LOUCHUAN:
        return "樓船";
    case TECH_ITEM.TUNTIAN_LV1:
      return "屯田1级";
    case TECH_ITEM.TUNTIAN_LV2:
      return "屯田2级";
    case TECH_ITEM.TUNTIAN_LV3:
      return "屯田3级";
    case TECH_ITEM.KAIFA_LV1:
      return "开发1级";
    case TECH_ITEM.KAIFA_LV2:
      return "开发2级";
    case TECH_ITEM.KAIFA_LV3:
      return "开发3级";
    case TECH_ITEM.SHICHANG_LV1:
      return "市场1级";
    case TECH_ITEM.SHICHANG_LV2:
      return "市场2级";
    case TECH_ITEM.SHICHANG_LV3:
      return "市场3级";
      default:
        Debug.LogError("err item:"+item);
        return string.Empty;
    }
  }

  /// <summary>
  /// Wraps GetItemName in a Unity rich-text color tag, so an unlisted item still yields the tags
  /// around an empty name.
  /// </summary>
  public static string GetItemNameRichText(TECH_ITEM item){
    return string.Format("<color=#800000ff>{0}</color>", GetItemName(item));
  }


  /// <summary>
  /// Joins the names in m_item_valid order with commas between them and none at the end: [QIANGQI,
  /// LIANLU] gives "強騎兵,連弩", and an empty list gives an empty string.
  /// </summary>
  public string GetTechListUI()
  {
    string liststr = string.Empty;
    for(int i = 0; i < m_item_valid.Count; i++)
    {
      liststr += GetItemName(m_item_valid[i]);
      if (i < m_item_valid.Count - 1)
      {
        liststr += ",";
      }
    }
    return liststr;
  }
}
