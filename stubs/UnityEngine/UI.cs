// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): the components hold their values, a Button's
// onClick calls its listeners; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void Invoke()
		{
			foreach (UnityAction a in m_listeners.ToArray())
				a();
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in m_listeners.ToArray())
				a(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		/// <summary>
		/// Does nothing, so no mesh is rebuilt, where Unity marks the graphic to regenerate its
		/// mesh.
		/// </summary>
		public virtual void SetVerticesDirty() { }
	}

	public class MaskableGraphic : Graphic { }

	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize = 14;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
		/// <summary>
		/// An estimate, not a font measurement as in Unity: half the font size per character, so 10
		/// characters at size 14 give 70. The height below is 1.2 times the font size per line, so
		/// two lines at 14 give 14 × 2 × 1.2 = 33.6.
		/// </summary>
		public float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
		public float preferredHeight { get { return fontSize * (1 + m_Text.Split('\n').Length - 1) * 1.2f; } }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Selectable : UIBehaviour
	{
		/// <summary>
		/// Does nothing. Unity makes this the event system's selected object.
		/// </summary>
		public virtual void Select() { }
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string m_text = "";
		public string text
		{
			get { return m_text; }
			set
			{
				m_text = value ?? "";
				onValueChanged.Invoke(m_text);
			}
		}
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public Vector2 velocity;
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		Vector2 m_position = new Vector2(0f, 1f);
		public float verticalNormalizedPosition { get { return m_position.y; } set { normalizedPosition = new Vector2(m_position.x, value); } }
		public Vector2 normalizedPosition
		{
			get { return m_position; }
			set
			{
				if (m_position == value)
					return;
				m_position = value;
				onValueChanged.Invoke(value);
			}
		}
		public bool Dragging { get; private set; }
		public virtual void OnBeginDrag(PointerEventData eventData) { Dragging = true; }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { Dragging = false; }
	}

	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit;
		public FitMode verticalFit;
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController { }

	public static class LayoutRebuilder
	{
		// No layout pass runs: a self-controller marked for rebuild lays itself out at once.
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			foreach (ILayoutController c in rect.GetComponents<ILayoutController>())
			{
				c.SetLayoutHorizontal();
				c.SetLayoutVertical();
			}
		}
	}

	public static class LayoutUtility
	{
		/// <summary>
		/// Unity weighs every layout element on the object by priority. Here a LayoutElement's
		/// non-negative value wins, then a Text's estimate, then the rect's sizeDelta.
		/// </summary>
		public static float GetPreferredWidth(RectTransform rect)
		{
			LayoutElement e = rect.GetComponent<LayoutElement>();
			if (e != null && e.preferredWidth >= 0f)
				return e.preferredWidth;
			Text t = rect.GetComponent<Text>();
			return t != null ? t.preferredWidth : rect.sizeDelta.x;
		}
		public static float GetPreferredHeight(RectTransform rect)
		{
			LayoutElement e = rect.GetComponent<LayoutElement>();
			if (e != null && e.preferredHeight >= 0f)
				return e.preferredHeight;
			Text t = rect.GetComponent<Text>();
			return t != null ? t.preferredHeight : rect.sizeDelta.y;
		}
	}

	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public void ModifyMesh(Mesh mesh)
		{
			VertexHelper vh = new VertexHelper(mesh);
			ModifyMesh(vh);
			vh.FillMesh(mesh);
		}
		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class VertexHelper : System.IDisposable
	{
		readonly List<UIVertex> m_vertices = new List<UIVertex>();
		readonly List<int> m_indices = new List<int>();

		public VertexHelper() { }
		public VertexHelper(Mesh m)
		{
			for (int i = 0; i < m.vertices.Length; i++)
				m_vertices.Add(new UIVertex
				{
					position = m.vertices[i],
					color = i < m.colors32.Length ? m.colors32[i] : (Color32)Color.white,
					uv0 = i < m.uv.Length ? m.uv[i] : Vector2.zero
				});
			m_indices.AddRange(m.triangles);
		}

		public int currentVertCount { get { return m_vertices.Count; } }
		public void AddVert(UIVertex v) { m_vertices.Add(v); }
		public void AddTriangle(int a, int b, int c) { m_indices.AddRange(new[] { a, b, c }); }
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_vertices[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { m_vertices[i] = vertex; }
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in m_indices)
				stream.Add(m_vertices[i]);
		}
		public void FillMesh(Mesh mesh)
		{
			Vector3[] positions = new Vector3[m_vertices.Count];
			Color32[] colors = new Color32[m_vertices.Count];
			Vector2[] uvs = new Vector2[m_vertices.Count];
			for (int i = 0; i < m_vertices.Count; i++)
			{
				positions[i] = m_vertices[i].position;
				colors[i] = m_vertices[i].color;
				uvs[i] = m_vertices[i].uv0;
			}
			mesh.vertices = positions;
			mesh.colors32 = colors;
			mesh.uv = uvs;
			mesh.triangles = m_indices.ToArray();
		}
		public void Dispose() { m_vertices.Clear(); m_indices.Clear(); }
	}
}

namespace UnityEngine
{

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
	}

	public struct DrivenRectTransformTracker
	{
		public void Clear() { }
	}
}
