using UnityEngine;
using UnityEngine.UI;
 
public class ui_rawimage : RawImage {

	protected override void OnRectTransformDimensionsChange() {
		base.OnRectTransformDimensionsChange ();

		// set the texture coordinate rectangle to the width/height of the image
		Vector2 v = rectTransform.sizeDelta;
		// UVs scale with the rect so the texture covers more of itself. A 200-wide rect on a
		// 100-pixel texture at scale 1 spans two texture widths.
		uvRect = new Rect( 0, 0, v.x / texture.width * canvas.scaleFactor, v.y / texture.height * canvas.scaleFactor);
	}
};
