/*
 * On click, passes its stored grid cell to OnClickDelegate, if one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class l2_ui_attack_indicater : MonoBehaviour {
	public GRIDXY m_gridxy;

	public System.Action<GRIDXY> OnClickDelegate;

	public void OnClick()
	{
		if(OnClickDelegate!=null)
		{
			OnClickDelegate(m_gridxy);
		}
	}
}
