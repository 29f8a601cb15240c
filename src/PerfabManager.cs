/*
 * Loads a prefab from a Resources path and returns a new instance on each call.
 */
using UnityEngine;

public class PerfabManager
{
    public static GameObject Load(string perfabName)
    {
        GameObject t_GameObject = Resources.Load<GameObject>(perfabName);
        return (GameObject)UnityEngine.Object.Instantiate(t_GameObject);
    }
}
