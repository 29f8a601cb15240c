/*
 * Gives a pressed look: on pointer down the object shifts one unit right and one down, and pointer
 * up restores the position saved in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class ui_btn : EventTrigger
{
    Vector2 m_org_pos;
    Vector2 m_down_pos;
    void Start()
    {
        // The position is saved only once, so if the button is moved later, pointer up snaps it
        // back to the old spot.
        m_org_pos = transform.localPosition;
        m_down_pos = m_org_pos;
        m_down_pos.x += 1;
        m_down_pos.y -= 1;
    }
    public override void OnPointerDown(PointerEventData eventData)
    {
        Button btn = GetComponent<Button>();
        // A disabled or non-interactable Button neither moves nor forwards the press; an object
        // with no Button is never blocked.
        if (btn != null && (!btn.interactable || !btn.enabled))
            return;
        base.OnPointerDown(eventData);
        transform.localPosition = m_down_pos;
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        transform.localPosition = m_org_pos;
    }
}
