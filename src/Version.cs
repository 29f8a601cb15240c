/*
 * A three-part version number with parsing, display strings and an ordering test.
 */
using UnityEngine;

public class Version
{
    public int v;
    public int r;
    public int c;
    public Version(int v,int r,int c)
    {
        this.v = v;
        this.r = r;
        this.c = c;
    }

    /// <summary>
    /// Expects at least three dot-separated integers: "1.2.0" gives v=1, r=2, c=0, and fewer parts
    /// or parts that are not numbers throw.
    /// </summary>
    public Version(string ver)
    {
        string[] words = ver.Split('.'); 
        v = System.Convert.ToInt32(words[0]);
        r = System.Convert.ToInt32(words[1]);
        c = System.Convert.ToInt32(words[2]);
    }

    public override string ToString()
    {
        return string.Format("Version {0}.{1}.{2}", v, r, c);
    }

    public string ToStringShort()
    {
        return string.Format("<color=#006cd6ff>Ver {0}.{1}.{2}</color>", v, r, c);
    }

    /// <summary>
    /// Compares v, then r, then c, and returns at the first difference. 1.2.0 against 1.1.9 is true
    /// at r, and equal versions give false.
    /// </summary>
    public bool isHigherThen(Version ver)
    {
        if (v > ver.v) { return true; }
        if (v < ver.v) { return false; }
        if (r > ver.r) { return true; }
        if (r < ver.r) { return false; }
        if (c > ver.c) { return true; }
        if (c < ver.c) { return false; }
        return false;
    }


}
