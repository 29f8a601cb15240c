/*
 * On Awake, the first CanvasScaler found matches height on screens wider than its reference
 * aspect, and width otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ui_screenadpt : MonoBehaviour {
	void Awake () {
        CanvasScaler scaler = Object.FindObjectOfType<CanvasScaler>();
        float ref_ratio = scaler.referenceResolution.x / scaler.referenceResolution.y;
        float screen_ratio = (float)Screen.currentResolution.width / Screen.currentResolution.height;
        // E.g. a reference of 1280x720 (1.78) on 2340x1080 (2.17) gives 1; an equal ratio gives 0.
        if(screen_ratio > ref_ratio)
        {
            scaler.matchWidthOrHeight = 1.0f;
        }
        else
        {
            scaler.matchWidthOrHeight = 0.0f;
        }
    }
}
