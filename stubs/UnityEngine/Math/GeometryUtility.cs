// Stand-in for UnityEngine (Unity's math types): GeometryUtility, frustum planes and the box test against them.
namespace UnityEngine
{
	public static partial class GeometryUtility
	{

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
