// Stand-in for UnityEngine (Unity's math types): GeometryUtility, frustum planes and the box test against them.
namespace UnityEngine
{
	public static partial class GeometryUtility
	{
		// Planes of the frustum of a world-to-clip-space matrix (projection * worldToCamera), normals inwards,
		// in Unity's order: left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				float d = m[3, 3] + sign * m[row, 3];
				float length = n.magnitude;
				if (length > 0f)
				{
					n /= length;
					d /= length;
				}
				planes[i] = new Plane { normal = n, distance = d };
			}
			return planes;
		}

		// True when the box is inside the planes or crosses them.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				float reach = e.x * System.Math.Abs(n.x) + e.y * System.Math.Abs(n.y) + e.z * System.Math.Abs(n.z);
				if (Vector3.Dot(n, c) + p.distance + reach < 0f)
					return false;
			}
			return true;
		}
	}
}
