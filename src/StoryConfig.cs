/*
 * Holds game-setup switches and values, with defaults set in the constructor, and copies seven of
 * them to and from a string-keyed map. ToJsonSub and FromJsonSub use the same key names.
 * FromJsonSub only overwrites a field when its key is present, so a partial map leaves the other
 * fields at their current values.
 */
using System.Collections.Generic;


public class StoryConfig {
  
  public bool m_life_dead; //生理天命
  public bool m_battle_dead;//战斗天命
  public bool m_family_ralationship;//亲属关系
  public bool m_like_ralationship; // 知己关系

  public bool m_customhero_enable;//自定义君主开关

  public bool m_cusgroup_enable;//自定义势力开关

  public int m_masterid;//自定义君主 武将表ID

  public int m_start_city;//开始的都城

  public List<int> m_cusheroid;//自定义武将队列

  public StoryDifficult m_difficult;

  public bool m_zoc;// 包围是否限制敌方机动力

  public StoryConfig(){
    m_life_dead = true;
    m_battle_dead = true;
    m_family_ralationship = true;
    m_like_ralationship = true;
    m_difficult = StoryDifficult.NORMAL;

    m_customhero_enable = false;
    m_cusgroup_enable = false;

    m_masterid = -1;
    m_start_city = 0;

    m_cusheroid = new List<int>();

    m_zoc = false;
  }

  /// <summary>
  /// Booleans are written as the strings "1" or "0", except zoc, which is written as the int 1 or
  /// 0. Difficult is written as the enum's int value. m_cusgroup_enable, m_masterid, m_start_city
  /// and m_cusheroid are not written.
  /// </summary>
  public Dictionary<string, System.Object> ToJsonSub(){
    Dictionary<string, System.Object> json_dic = new Dictionary<string, System.Object>();
    json_dic["life_dead"] = m_life_dead?"1":"0";
    json_dic["battle_dead"] = m_battle_dead?"1":"0";
    json_dic["family_rel"] = m_family_ralationship?"1":"0";
    json_dic["like_rel"] = m_like_ralationship?"1":"0";
    json_dic["difficult"] = (int)m_difficult;
    json_dic["cuheroen"] = m_customhero_enable?"1":"0";
    json_dic["zoc"] = m_zoc?1:0;
    return json_dic;
  }

  /// <summary>
  /// Convert.ToInt32 reads both the "1" strings and the int that ToJsonSub writes. Any value other
  /// than 1, such as "2", gives false, and a non-numeric string throws.
  /// </summary>
  public void FromJsonSub(Dictionary<string,System.Object> cfg){
    if(cfg.ContainsKey("life_dead")){
      m_life_dead = System.Convert.ToInt32(cfg["life_dead"]) == 1? true: false;
    }
    if(cfg.ContainsKey("battle_dead")){
      m_battle_dead = System.Convert.ToInt32(cfg["battle_dead"]) == 1? true: false;
    }
    if(cfg.ContainsKey("family_rel")){
      m_family_ralationship = System.Convert.ToInt32(cfg["family_rel"]) == 1? true: false;
    }
    if(cfg.ContainsKey("like_rel")){
      m_like_ralationship = System.Convert.ToInt32(cfg["like_rel"]) == 1? true: false;
    }
    if(cfg.ContainsKey("difficult")){
      m_difficult = (StoryDifficult)System.Convert.ToInt32(cfg["difficult"]);
    }
    if(cfg.ContainsKey("cuheroen")){
      m_customhero_enable = System.Convert.ToInt32(cfg["cuheroen"]) == 1? true: false;
    }
    if(cfg.ContainsKey("zoc")){
      m_zoc = System.Convert.ToInt32(cfg["zoc"]) == 1? true: false;
    }
  }
}
