/*
 * Lobby list cell for one SmartFoxServer room: SetRoom shows the padded room id, counts entries in
 * the room's players array variable and marks the room as the user's own if any username matches
 * the logged-in user. Selected tints the cell yellow or white; isWaiting tests the room's group.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

public class room_cell : MonoBehaviour {
    public Text m_text_roomname;
    public Text m_text_status;
    Image m_image;
	Room m_room;
    Dictionary<string, object> m_roomobj;
    bool m_ismygame;

    void Awake()
    {
        m_image = GetComponent<Image>();
    }

    public bool IsMyGame { get { return m_ismygame; } }

	public void SetRoom(Room room)
	{
        // D3 pads the id to three digits, e.g. room 7 shows as 007.
        m_text_roomname.text = "战场:" + room.Id.ToString("D3");
		m_room = room;
        m_ismygame = false;

        int players = 0;
        if (m_room.ContainsVariable("players"))
        {
            ISFSArray pls = ((UserVariable)m_room.GetVariable("players")).GetSFSArrayValue();
            for (int i = 0; i < pls.Count; i++)
            {
                ISFSObject info = pls.GetSFSObject(i);
                // Null entries are skipped, so they add nothing to the count.
                if (info != null)
                {
                    players++;
                    if (info.GetUtfString("username") == Client.Instance.sfs.MySelf.Name)
                        m_ismygame = true;
                }
            }
        }
        string status = string.Format("({0}/{1})等待", players, 4);
        m_text_status.text = status;
	}

	public int RoomId { get { return m_room.Id; } }
	public Room room { get { return m_room; } }

	public bool Selected {
		set {
			if (value) {
				m_image.color = Color.yellow;
			} else {
				m_image.color = Color.white;
			}
		}
	}

	public bool isWaiting { get { return m_room.GroupId == "waiting"; } }
}
