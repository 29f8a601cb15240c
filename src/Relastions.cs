/*
 * Wraps one Dictionary from an int key to GroupRelation, which the constructor creates empty so
 * entries can be added right away.
 */
using UnityEngine;
using System.Collections.Generic;

using DATA_MAP = System.Collections.Generic.Dictionary<string, System.Object>;
using DATA_LIST = System.Collections.Generic.List<object>;


public class Relastions
{
   
    public Dictionary<int, GroupRelation> m_relation;//玩家和他国关系
    public Relastions()
    {
        m_relation = new Dictionary<int, GroupRelation>();
    }
}
