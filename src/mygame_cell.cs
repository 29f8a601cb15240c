/*
 * List cell for a room id: SetGame shows the id, stores it in RoomId and makes the button
 * clickable; Init blanks the text and disables the button.
 */
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

public class mygame_cell : MonoBehaviour {
    public Text m_text_roomid;
    public int RoomId;

    public void SetGame(int roomid)
    {
        m_text_roomid.text = roomid.ToString();
        GetComponent<Button>().interactable = true;
        RoomId = roomid;
    }

    public void Init()
    {
        m_text_roomid.text = string.Empty;
        GetComponent<Button>().interactable = false;
    }
}
