/*
 * Holds five Text labels for one list cell and has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_save_cell : MonoBehaviour
{
	public Text m_idx;
	public Text m_mastername;
	public Text m_years;
	public Text m_data;
	public Text m_diff;
}
