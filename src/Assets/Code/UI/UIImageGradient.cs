/*
 * Recolours each UI vertex from m_gradient by its place along the mesh's vertical or horizontal
 * extent, mapping the lowest vertex to 0 and the highest to 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

[AddComponentMenu("UI/Effects/Gradient")]
public class UIImageGradient : BaseMeshEffect
{
	public Color32		topColor		= Color.white;
	public Color32		middleColor		= Color.gray;
	public Color32		bottomColor		= Color.black;
	
	public Gradient m_gradient = new Gradient();
	
	public bool			vertical		= true;
	
	public void SetColors(Color col1,Color col2)
	{
		// col2 is placed at the start (bottom) and col1 at the end (top), both fully opaque.
		m_gradient.SetKeys(new GradientColorKey[]{new GradientColorKey{color = col2,time = 0f},new GradientColorKey{color = col1,time= 1f}},new GradientAlphaKey[]{new GradientAlphaKey{alpha = 1f,time = 0f},new GradientAlphaKey{alpha = 1f,time= 1f}});
		if(GetComponent<Image>() != null)
		{
			// Toggling the Image twice leaves it as it was while making the graphic redraw, so the
			// new gradient is applied.
			GetComponent<Image>().enabled = !GetComponent<Image>().enabled;
			GetComponent<Image>().enabled = !GetComponent<Image>().enabled;
		}
	}
	
	public override void ModifyMesh(VertexHelper helper)
	{
		if (!IsActive() || helper.currentVertCount == 0)
			return;
		
		List<UIVertex> vertexList = new List<UIVertex>();
		helper.GetUIVertexStream(vertexList);
		
		// When vertical is false these two values hold the x range instead of the y range.
		float bottomY = float.MaxValue;
		float topY = float.MinValue;
		
		if(vertical)
		{
			for (int i = 0; i < vertexList.Count; i++)
			{
				bottomY = Mathf.Min(bottomY, vertexList[i].position.y);
				topY = Mathf.Max(topY, vertexList[i].position.y);
			}
		}else{
			for (int i = 0; i < vertexList.Count; i++)
			{
				bottomY = Mathf.Min(bottomY, vertexList[i].position.x);
				topY = Mathf.Max(topY, vertexList[i].position.x);
			}
		}
		
		
		// For example, vertices from y = -50 to 50 give a height of 100, so a vertex at y = 0
		// samples the gradient at 0.5.
		float height = topY - bottomY;
		
		var vertex = new UIVertex();
		for (int i = 0; i < helper.currentVertCount; i++)
		{
			float uiElementHeight = 0f;
			helper.PopulateUIVertex(ref vertex,i);
			if(vertical)
			{
				uiElementHeight = (vertex.position.y - bottomY) / height;
			}
			else
			{
				uiElementHeight = (vertex.position.x - bottomY) / height;
			}
			vertex.color = m_gradient.Evaluate(uiElementHeight);
			helper.SetUIVertex(vertex,i);
		}
	}
}
