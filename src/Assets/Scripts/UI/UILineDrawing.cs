/*
 * A UI graphic that turns a queue of 2D points into a polyline. Each consecutive pair becomes one
 * quad, m_lineWidth wide. SetDirty rebuilds the whole polyline into m_mesh and then marks the
 * vertices dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILineDrawing : MaskableGraphic
{
	[SerializeField]
	private float m_lineWidth = 4.0f;

	public Queue<Vector2> m_points = new Queue<Vector2>();

	private Mesh m_mesh;

	protected override void Awake()
	{
		base.Awake();

		// each drawing keeps its own points, as a copy of the template starts with none
		m_points = new Queue<Vector2>();
	}

	public void SetDirty()
	{
		VertexHelper vh = new VertexHelper();
		Vector2[] points = m_points.ToArray();
		// Fewer than two points adds no segments, so the mesh is filled empty.
		for (int i = 1; i < points.Length; i++)
		{
			AddSegment(vh, points[i - 1], points[i]);
		}

		if (m_mesh == null)
		{
			m_mesh = new Mesh();
		}
		vh.FillMesh(m_mesh);
		vh.Dispose();

		SetVerticesDirty();
	}

	private void AddSegment(VertexHelper vh, Vector2 from, Vector2 to)
	{
		// The side vector is the segment direction turned a quarter, at half the width. For
		// example, (0,0) to (10,0) with width 4 gives side (0,2) and corners (0,-2), (0,2),
		// (10,2), (10,-2). Equal points give a zero side and a flat quad.
		Vector2 side = new Vector2(from.y - to.y, to.x - from.x).normalized * (m_lineWidth * 0.5f);
		int first = vh.currentVertCount;

		vh.AddVert(Vertex(from - side));
		vh.AddVert(Vertex(from + side));
		vh.AddVert(Vertex(to + side));
		vh.AddVert(Vertex(to - side));

		vh.AddTriangle(first, first + 1, first + 2);
		vh.AddTriangle(first + 2, first + 3, first);
	}

	private UIVertex Vertex(Vector2 position)
	{
		UIVertex vertex = new UIVertex();
		vertex.position = position;
		vertex.color = color;
		return vertex;
	}
}
