/*
 * Offers a random set of face images to pick from. Open resets the flags and fills every image
 * slot, and the refresh button draws a new set. OnBtnFace records the id behind the clicked slot
 * and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_selectface : MonoBehaviour
{
	public Image[] m_image_faces;
	public Button m_btn_refresh;
	public Button m_btn_cancel;
	public bool OnFaceClicked;
	public bool OnCancelClicked;
	private List<int> m_faceids;
	public int SelectedFaceId = -1;
	private void Awake()
	{
		this.m_faceids = new List<int>();
		this.m_btn_refresh.onClick.AddListener(delegate
		{
			this.RefreshFace();
		});
		this.m_btn_cancel.onClick.AddListener(delegate
		{
			this.OnCancelClicked = true;
			this.Close();
		});
	}
	public void Open()
	{
		this.OnFaceClicked = false;
		this.OnCancelClicked = false;
		this.SelectedFaceId = -1;
		base.gameObject.SetActive(true);
		this.RefreshFace();
	}
	public void Close()
	{
		base.gameObject.SetActive(false);
	}
	public void OnBtnFace(int idx)
	{
		// idx is 1-based: slot 1 maps to m_faceids[0].
		this.SelectedFaceId = this.m_faceids[idx - 1];
		Debug.Log(this.SelectedFaceId.ToString());
		this.OnFaceClicked = true;
		this.Close();
	}
	private void RefreshFace()
	{
		this.SelectedFaceId = -1;
		this.m_faceids.Clear();
		List<int> faceIdList = Datacenter.Instance.GetFaceIdList();
		int num = 0;
		Image[] array = this.m_image_faces;
		for (int i = 0; i < array.Length; i++)
		{
			Image image = array[i];
			// Each pick is removed from the list it came from, so ids do not repeat within one
			// draw. The list needs at least as many ids as there are image slots.
			int index = UnityEngine.Random.Range(0, faceIdList.Count);
			int num2 = faceIdList[index];
			faceIdList.RemoveAt(index);
			image.sprite = Datacenter.Instance.GetFaceImage(num2);
			this.m_faceids.Add(num2);
			num++;
		}
	}
}
