/*
 * Recolors a UI graphic's vertices with a vertical gradient, from bottomColor at the lowest vertex
 * to topColor at the highest.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

[AddComponentMenu("UI/Effects/Gradient")]
public class ui_text_gradient : BaseMeshEffect
{
	[SerializeField]
	public	Color32 topColor = Color.white;
	[SerializeField]
	public	Color32	bottomColor = Color.black;
	
	public ui_text_gradient ()
	{}

	private void ModifyVertices(List<UIVertex> vertexList)
	{
		if (!isActiveAndEnabled)
			return;

		var count = vertexList.Count;
		if (count > 0) {
			float bottomY = vertexList [0].position.y;
			float topY = vertexList [0].position.y;
			// Vertex 0 seeds both bounds, so one pass with else-if finds the highest and lowest y.
			for (int i = 1; i < count; i++) {
				float y = vertexList [i].position.y;
				if (y > topY) {
					topY = y;
				} else if (y < bottomY) {
					bottomY = y;
				}
			}

			float uiElementHeight = topY - bottomY;
			for (int i = 0; i < count; i++) {
				UIVertex uiVertex = vertexList [i];
				// t = (y - bottomY) / height, e.g. y 5 with bottom 0 and top 20 gives 0.25, a
				// quarter of the way to topColor.
				uiVertex.color = Color32.Lerp (bottomColor, topColor, (uiVertex.position.y - bottomY) / uiElementHeight);
				vertexList [i] = uiVertex;
			}
		}
	}
	
	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
			return;
		
		List<UIVertex> vertexList = new List<UIVertex>();
		vh.GetUIVertexStream (vertexList);
		
		ModifyVertices (vertexList);
		
		// The mesh is rebuilt from the triangle list, in which shared vertices appear once per
		// triangle.
		vh.Clear();
		vh.AddUIVertexTriangleStream(vertexList);
	}
}
