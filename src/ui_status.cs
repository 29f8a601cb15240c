/*
 * Shows a text message by activating its GameObject and setting the label text; Close hides it
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ui_status : MonoBehaviour {

    public Text m_text = null;

    public void Show(String txt){
        this.gameObject.SetActive(true);
        m_text.text = txt;
    }

    public void Close(){
        this.gameObject.SetActive(false);
    }
}
