/*
 * Wraps text in a rich-text color tag for a SAN_COLOR, reading colors from Refs; other values stay
 * white.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ui_santext {
    public static string ToText(SAN_COLOR col, string text)
    {
        Color clr = Color.white;
        switch (col)
        {
            case SAN_COLOR.GOLD_GREEN:
                clr = Refs.Instance.m_gold_green;
                break;
            case SAN_COLOR.CMD_YELLOW:
                clr = Refs.Instance.m_cmd_yellow;
                break;
        }
        // The hex string has no '#', so the format adds it, e.g. <color=#FFFFFFFF>.
        return string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA(clr), text);
    }
}
