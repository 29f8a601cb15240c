/*
 * Exposes the source and destination city ids through a static Instace set in Awake.
 */
using UnityEngine;

public class l1_testattack : MonoBehaviour {

    static l1_testattack p_instace;
    public static l1_testattack Instace
    {
        get
        {
            return p_instace;
        }
    }
    public int source_city, dest_city;

    void Awake()
    {
        p_instace = this;
    }
}
