using UnityEngine;

// A straight stretch of road seen from above (x and z as x and y), with what RoadManager asks of it worked out once
public struct LineSegment2D
{
	public Vector2 a;
	public Vector2 b;

	// Heading of a to b in degrees, as a transform's eulerAngles.y measures it (0 along +z, 90 along +x)
	public float angle;

	private Vector2 m_baNorm;
	private float m_distance;

	public LineSegment2D(Vector2 a, Vector2 b)
	{
		this.a = a;
		this.b = b;

		Vector2 ba = b - a;
		m_distance = ba.magnitude;
		m_baNorm = ba.normalized;
		angle = Mathf.Atan2(ba.x, ba.y) * Mathf.Rad2Deg;
	}

	// The direction from a to b, normalised
	public Vector2 BANorm
	{
		get { return m_baNorm; }
	}

	// The length from a to b
	public float Distance
	{
		get { return m_distance; }
	}
}
