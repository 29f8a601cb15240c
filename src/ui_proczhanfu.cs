/*
 * Asks the player how to handle a hero through a modal panel. Show resets the four click flags,
 * enables each choice button as told, and shows the item button only when the hero carries items.
 * Each of the three choice buttons sets its flag and closes the panel. Nothing in this class reads
 * the flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_proczhanfu : MonoBehaviour
{
	public Button m_btndengyong;
	public Button m_btnshifang;
	public Button m_btnchuzhan;
	public Button m_btnmoshouitem;
	public Text m_content;
	public bool DengyongClicked;
	public bool ChuzhanClicked;
	public bool ShifangClicked;
	public bool MoshouClicked;
	private void Awake()
	{
		this.m_btndengyong.onClick.AddListener(delegate
		{
			SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
			this.DengyongClicked = true;
			this.Close();
		});
		this.m_btnshifang.onClick.AddListener(delegate
		{
			SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
			this.ShifangClicked = true;
			this.Close();
		});
		this.m_btnchuzhan.onClick.AddListener(delegate
		{
			SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
			this.ChuzhanClicked = true;
			this.Close();
		});
		// This button sets its flag but leaves the panel open, so MoshouClicked can be true
		// alongside a later choice flag.
		this.m_btnmoshouitem.onClick.AddListener(delegate
		{
			SoundManager.instance.PlayEF(EFFECT.BTN, 0f);
			this.MoshouClicked = true;
		});
	}
	public void Show(DataHero hero, bool dengyong, bool shifang, bool chuzhan)
	{
		base.gameObject.SetActive(true);
		this.DengyongClicked = false;
		this.ChuzhanClicked = false;
		this.ShifangClicked = false;
		this.MoshouClicked = false;
		this.m_content.text = string.Format("请问如何处理{0} ?", hero.ToColorStr(true));
		this.m_btndengyong.interactable = dengyong;
		this.m_btnchuzhan.interactable = chuzhan;
		this.m_btnshifang.interactable = shifang;
		if (hero.m_items.Count > 0)
		{
			this.m_btnmoshouitem.gameObject.SetActive(true);
		}
		else
		{
			this.m_btnmoshouitem.gameObject.SetActive(false);
		}
	}
	public void Close()
	{
		base.gameObject.SetActive(false);
	}
}
