/*
 * Writes into the uv1 channel of each vertex of the UI graphic on this object how high that vertex
 * sits in the mesh: 0 at the lowest vertex and 1 at the highest, or 1 everywhere when m_isGradient
 * is off. The Mesh overload wraps the mesh in a VertexHelper, runs the same pass and writes the
 * result back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ButtonGradient : MonoBehaviour, IMeshModifier
{
	[SerializeField]
	private bool m_isGradient = true;

	public void ModifyMesh(Mesh mesh)
	{
		var vh = new VertexHelper(mesh);
		ModifyMesh(vh);
		vh.FillMesh(mesh);
		vh.Dispose();
	}

	public void ModifyMesh(VertexHelper helper)
	{
		if(!gameObject.activeInHierarchy || helper.currentVertCount == 0)
			return;
		var vertexes = new List<UIVertex>();
		helper.GetUIVertexStream(vertexes);

		// Bounds come from the triangle stream, where repeated vertices do not change min or max;
		// e.g. y from -10 to 30 gives height 40, so a vertex at y 10 gets 0.5.
		float lowestY = float.MaxValue, highestY = float.MinValue;
		for(int i = 0; i < vertexes.Count; i++)
		{
			lowestY = Mathf.Min(lowestY, vertexes[i].position.y);
			highestY = Mathf.Max(highestY, vertexes[i].position.y);
		}

		float height = highestY - lowestY;

		UIVertex vertex = new UIVertex();
		for(int i = 0; i < helper.currentVertCount; i++)
		{
			helper.PopulateUIVertex(ref vertex, i);
			if(m_isGradient)
            {
				vertex.uv1 = new Vector2(0, (vertex.position.y - lowestY) / height);
			}
            else
            {
				vertex.uv1 = new Vector2(0, 1);
			}
			helper.SetUIVertex(vertex, i);
		}
	}

}
