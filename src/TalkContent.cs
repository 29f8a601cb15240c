using UnityEngine;
 
/// <summary>
/// One line of a ui_talk dialogue: the speaker (a hero id, or an NPC id when no hero has it) and
/// the text.
/// </summary>
public class TalkContent {
    public int m_heroid;
    public string m_text;
}
