/*
 * Builds each corner from the collider's local centre and size, then maps it through the
 * collider's transform, so scale and rotation are included.
 */
using UnityEngine;

public static class BoxColliderExtensions
{
	// The eight corners of the box, in world space.
	public static Vector3[] GetVertsFromBoxCollider(this BoxCollider box)
	{
		Vector3[] verts = new Vector3[8];
		Vector3 half = box.size * 0.5f;
		for (int i = 0; i < 8; i++)
		{
			// Bits 0, 1 and 2 of i choose +x, +y and +z; for example, i = 5 gives (+x, -y, +z).
			Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
			verts[i] = box.transform.TransformPoint(box.center + corner);
		}
		return verts;
	}
}
