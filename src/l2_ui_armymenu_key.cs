/*
 * Holds one L2ARMYCMD value in a public, inspector-settable field.
 */
using UnityEngine;
using UnityEngine.UI;

public class l2_ui_armymenu_key : MonoBehaviour {
	public L2ARMYCMD m_cmd;
}
