/*
 * Base panel whose Open and Close only toggle the GameObject and ignore anim.
 */
using UnityEngine;
 
public class ui_base : MonoBehaviour {
    public virtual void Open(bool anim) {
        gameObject.SetActive(true);
    }

    public virtual void Close(bool anim) {
        gameObject.SetActive(false);
    }
}
