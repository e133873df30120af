// Stand-in for UnityEngine's rendering, physics, animation and particle components. Not rebuilt: they keep what they are given;
// of physics only the raycast is: rays hit the enabled BoxColliders of active objects on the mask's layers, other shapes miss.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each component's settings as plain fields and answers queries from them, with no
	/// rendering, simulation or animation behind them. The physics query walks the game objects on
	/// the mask's layers and sorts their hits by distance. Most drawing and upload calls are empty,
	/// so their effects show only in recorded state such as Gizmos.Cubes and Animator.Triggers.
	/// </summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		// the first of its materials, as in Unity
		public Material material
		{
			// Unity's renderer.material hands back a per-renderer copy of the shared material, but
			// this getter returns the shared one itself, so changing it changes every renderer
			// that shares it.
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials.Length == 0)
					sharedMaterials = new Material[1];
				sharedMaterials[0] = value;
			}
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] sharedMaterials = new Material[0];
		public Rendering.ShadowCastingMode shadowCastingMode;
		public bool receiveShadows;
		/// <summary>
		/// Unity gives the world-space box around the rendered geometry, but here it is always a
		/// zero-size box at the transform's position.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
		readonly List<int[]> m_subMeshes = new List<int[]>();
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount
		{
			get { return Math.Max(1, m_subMeshes.Count); }
			set
			{
				while (m_subMeshes.Count < value)
					m_subMeshes.Add(new int[0]);
			}
		}
		public int[] GetTriangles(int submesh) { return submesh < m_subMeshes.Count ? m_subMeshes[submesh] : triangles; }
		public void SetTriangles(int[] tris, int submesh)
		{
			subMeshCount = submesh + 1;
			m_subMeshes[submesh] = tris;
		}
		/// <summary>
		/// This is empty here, but in Unity a true argument makes the mesh data unreadable from
		/// scripts afterwards.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		readonly HashSet<string> m_keywords = new HashSet<string>();
		public Shader shader;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Material(Material source)
		{
			if (source == null)
				return;
			name = source.name;
			shader = source.shader;
			foreach (var pair in source.m_values)
				m_values[pair.Key] = pair.Value;
			m_keywords.UnionWith(source.m_keywords);
		}
		public Material() { }

		public void SetFloat(string property, float value) { m_values[property] = value; }
		public float GetFloat(string property) { return m_values.TryGetValue(property, out object v) ? (float)v : 0f; }
		public void SetColor(string property, Color value) { m_values[property] = value; }
		public Color GetColor(string property) { return m_values.TryGetValue(property, out object v) ? (Color)v : Color.white; }
		public void SetTexture(string property, Texture value) { m_values[property] = value; }
		public Texture GetTexture(string property) { return m_values.TryGetValue(property, out object v) ? (Texture)v : null; }
		public void SetTextureOffset(string property, Vector2 offset) { m_values[property + "_Offset"] = offset; }
		public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
		public bool SetPass(int pass) { return true; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		Color32[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color32[width * height];
		}
		public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }
		public void SetPixels32(Color32[] pixels) { m_pixels = (Color32[])pixels.Clone(); }
		/// <summary>
		/// This is empty here, but Unity copies pixels from the active render target into the
		/// texture, so here the pixels stay as they were.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				// Unity returns only an enabled camera tagged MainCamera, but this takes the
				// camera of whatever object FindGameObjectWithTag gives, without checking that it
				// is enabled.
				GameObject g = GameObject.FindGameObjectWithTag("MainCamera");
				return g == null ? null : g.GetComponent<Camera>();
			}
		}
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float aspect = Screen.width / (float)Screen.height;
		public int cullingMask = -1;
		public DepthTextureMode depthTextureMode;
		public RenderTexture targetTexture;
		Matrix4x4? m_projection;
		public Matrix4x4 projectionMatrix
		{
			// Unity builds a perspective matrix from the field of view and clip planes, but this
			// gives identity until one is set, and the viewport conversions below never use it.
			get { return m_projection ?? Matrix4x4.identity; }
			set { m_projection = value; }
		}
		public void ResetProjectionMatrix() { m_projection = null; }
		public void Render() { }
		public void SetReplacementShader(Shader shader, string replacementTag) { }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (Mathf.Abs(local.z) < 1e-6f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(0.5f + local.x / (local.z * t * aspect) * 0.5f, 0.5f + local.y / (local.z * t) * 0.5f, local.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2f * v.z * t * aspect, (v.y - 0.5f) * 2f * v.z * t, v.z));
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}
	}

	public static partial class GeometryUtility
	{
		// The camera's frustum, normals inwards, in Unity's order: left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 eye = t.position;
			float v = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			float h = Mathf.Atan(Mathf.Tan(v) * camera.aspect);
			Vector3[] normals =
			{
				t.rotation * (Quaternion.AngleAxis(-h * Mathf.Rad2Deg, Vector3.up) * Vector3.right),
				t.rotation * (Quaternion.AngleAxis(h * Mathf.Rad2Deg, Vector3.up) * Vector3.left),
				t.rotation * (Quaternion.AngleAxis(v * Mathf.Rad2Deg, Vector3.right) * Vector3.up),
				t.rotation * (Quaternion.AngleAxis(-v * Mathf.Rad2Deg, Vector3.right) * Vector3.down),
				t.forward,
				-t.forward,
			};
			Vector3[] points = { eye, eye, eye, eye, eye + t.forward * camera.nearClipPlane, eye + t.forward * camera.farClipPlane };
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
				planes[i] = new Plane(normals[i], -Vector3.Dot(normals[i], points[i]));
			return planes;
		}
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightShadows shadows;
	}

	public static class RenderSettings
	{
		public static Material skybox;
	}

	public struct AnimatorStateInfo
	{
		internal int m_hash;
		internal float m_normalizedTime;
		public bool IsName(string name) { return m_hash == Animator.StringToHash(name); }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		public readonly List<string> Triggers = new List<string>();
		string m_state = "";

		/// <summary>
		/// string.GetHashCode may differ from one run to the next, unlike Unity's fixed hash, so a
		/// stored hash is good only within one run.
		/// </summary>
		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
		public void SetTrigger(string name) { Triggers.Add(name); }
		public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; }
		/// <summary>
		/// Layer and normalizedTime are ignored, and the reported time is always 1, as if the state
		/// had already played to its end.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { m_hash = StringToHash(m_state), m_normalizedTime = 1f }; }
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying; } }
		public bool isPaused { get; private set; }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public Color startColor { get; set; } = Color.white;
		internal bool m_emissionEnabled = true;
		internal Burst[] m_bursts = new Burst[0];

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			isPlaying = true;
			isPaused = false;
			if (withChildren)
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
					if (p != this)
						p.Play(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			isPlaying = false;
			if (withChildren)
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
					if (p != this)
						p.Stop(false);
		}
		/// <summary>
		/// Unity's Pause also pauses child systems by default, but this pauses only this system.
		/// </summary>
		public void Pause()
		{
			isPlaying = false;
			isPaused = true;
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_system;
			internal EmissionModule(ParticleSystem system) { m_system = system; }
			public bool enabled { get { return m_system.m_emissionEnabled; } set { m_system.m_emissionEnabled = value; } }
			public void SetBursts(Burst[] bursts) { m_system.m_bursts = (Burst[])bursts.Clone(); }
			public int GetBursts(Burst[] bursts)
			{
				Array.Copy(m_system.m_bursts, bursts, Math.Min(bursts.Length, m_system.m_bursts.Length));
				return m_system.m_bursts.Length;
			}
		}

		public struct Burst
		{
			public short minCount, maxCount;
		}
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public float mass = 1f;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void MovePosition(Vector3 p) { position = p; }
		public void MoveRotation(Quaternion r) { rotation = r; }
		/// <summary>
		/// Velocity changes at once and nothing moves the transform, whereas Unity applies forces
		/// during the next physics step.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Change(force, mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
		Vector3 Change(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.VelocityChange: return force;
				case ForceMode.Impulse: return force / mass;
				case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
				default: return force * Time.fixedDeltaTime / mass;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		// Only a box is hit: the ray is tested in the box's own space (center and size there), where its faces are square to the
		// axes; a distance along the ray is the same there as in the world. A ray that starts inside misses, as in Unity.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			BoxCollider box = this as BoxCollider;
			if (box == null || !enabled || !gameObject.activeInHierarchy)
				return false;
			Vector3 origin = transform.InverseTransformPoint(ray.origin);
			Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
			Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
			float enter = float.NegativeInfinity, exit = maxDistance;
			int face = 0;
			for (int axis = 0; axis < 3; axis++)
			{
				if (direction[axis] == 0f)
				{
					if (origin[axis] < min[axis] || origin[axis] > max[axis])
						return false;
					continue;
				}
				float near = (min[axis] - origin[axis]) / direction[axis], far = (max[axis] - origin[axis]) / direction[axis];
				if (Mathf.Min(near, far) > enter)
				{
					enter = Mathf.Min(near, far);
					face = axis;
				}
				exit = Mathf.Min(exit, Mathf.Max(near, far));
			}
			if (enter < 0f || enter > exit)
				return false;
			Vector3 normal = Vector3.zero;
			normal[face] = -Mathf.Sign(direction[face]);
			hitInfo = new RaycastHit { point = ray.origin + ray.direction * enter, normal = transform.TransformDirection(normal), distance = enter, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class SphereCollider : Collider
	{
	}

	public struct ContactPoint
	{
		public Vector3 normal;
	}

	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
		public GameObject gameObject { get { return collider?.gameObject; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	// The one piece of physics the scripts need: a ray against the colliders (see Collider.Raycast), the nearest hit first.
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(new Ray(origin, direction), out RaycastHit hit, maxDistance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = Hits(ray, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray, out RaycastHit hit, maxDistance, layerMask); }
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = Hits(ray, maxDistance, layerMask);
			int count = Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, count);
			return count;
		}

		static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject g in GameObject.All)
				if ((layerMask & (1 << g.layer)) != 0)
					foreach (Component c in g.Components)
						if (c is Collider collider && collider.Raycast(ray, out RaycastHit hit, maxDistance))
							hits.Add(hit);
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}
	}

	public static class Gizmos
	{
		public static readonly List<Bounds> Cubes = new List<Bounds>();
		public static void DrawCube(Vector3 center, Vector3 size) { Cubes.Add(new Bounds(center, size)); }
	}

	public static class GL
	{
		public const int LINES = 1;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	public static class GUI
	{
		public static int depth;
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class TextAsset : Object
	{
		public string text = "";
	}

	public class AudioSource : Behaviour
	{
		public float pitch = 1f;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, whereas in Unity it turns false when the clip ends.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
