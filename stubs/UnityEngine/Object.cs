// Stand-in for UnityEngine (Unity's object model): Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextID;
		readonly int m_instanceID = ++s_nextID;
		internal bool m_destroyed;
		string m_name;

		public virtual string name { get { return m_name ?? ""; } set { m_name = value; } }
		public int GetInstanceID() { return m_instanceID; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return m_instanceID; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			Engine.QueueDestroy(obj, t);
		}
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which keeps the target (or its root GameObject)
		/// alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal virtual void OnDestroyed() { }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Clone(original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, position, rotation, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T clone = (T)Engine.Clone(original, parent, false);
			Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		/// <summary>
		/// Only components on active scene GameObjects are searched. Asking for GameObject itself
		/// therefore gives null here, and an empty array from FindObjectsOfType, whereas Unity
		/// finds the active GameObjects.
		/// </summary>
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject g in GameObject.All)
				if (g.activeInHierarchy)
				{
					T c = g.GetComponent(typeof(T)) as T;
					if (c != null)
						return c;
				}
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject g in GameObject.All)
				if (g.activeInHierarchy)
					foreach (Component c in g.Components)
						if (c is T t)
							found.Add(t);
			return found.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal readonly List<Component> Components = new List<Component>();
		bool m_activeSelf = true;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			All.Add(this);
			// Only a RectTransform named as the first type yields a RectTransform here, and any
			// later Transform types are skipped. In Unity, a RectTransform anywhere in the list
			// replaces the plain Transform.
			transform = name != null && components.Length > 0 && components[0] == typeof(RectTransform) ? new RectTransform() : new Transform();
			Attach(transform);
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t))
					AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_activeSelf; } }
		internal bool m_asset;
		public bool activeInHierarchy
		{
			get { return m_activeSelf && !m_destroyed && (transform.parent == null ? !m_asset : transform.parent.gameObject.activeInHierarchy); }
		}

		// A prefab asset: it is never in the scene, so none of its behaviours run; Instantiate makes live copies of it.
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			GameObject g = new GameObject(name);
			g.m_asset = true;
			All.Remove(g);
			foreach (Type t in components)
				g.AddComponent(t);
			return g;
		}
		public bool CompareTag(string t) { return tag == t; }
		[Obsolete("GetActive is deprecated: use activeSelf")]
		public bool GetActive() { return m_activeSelf; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			if (wasActive != activeInHierarchy)
				Engine.ActiveChanged(this, !wasActive);
		}

		internal void Attach(Component c)
		{
			c.m_gameObject = this;
			Components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return ReplaceTransform(type);
			Component c = (Component)Activator.CreateInstance(type, true);
			Engine.InitSerialized(c);
			c.name = name;
			Attach(c);
			if (c is Behaviour b)
				Engine.Created(b);
			return c;
		}

		Transform ReplaceTransform(Type type)
		{
			Transform old = transform;
			if (type.IsInstanceOfType(old))
				return old;
			transform = (Transform)Activator.CreateInstance(type, true);
			transform.name = name;
			Components[Components.IndexOf(old)] = transform;
			transform.m_gameObject = this;
			transform.localPosition = old.localPosition;
			transform.localRotation = old.localRotation;
			transform.localScale = old.localScale;
			Transform p = old.parent;
			int index = old.GetSiblingIndex();
			old.SetParent(null, false);
			transform.SetParent(p, false);
			transform.SetSiblingIndex(index);
			foreach (Transform child in old.m_children.ToArray())
				child.SetParent(transform, false);
			return transform;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in Components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
					return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in Components)
				if (c is T t && !c.m_destroyed)
					list.Add(t);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }

		/// <summary>
		/// The options argument is ignored here, so nothing is reported when no component has the
		/// method. Unity logs an error in that case under RequireReceiver.
		/// </summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (Component c in Components.ToArray())
				if (c is MonoBehaviour mb)
					Engine.Call(mb, methodName, value);
		}
		/// <summary>
		/// An undefined tag just finds nothing and gives null here, whereas Unity throws for a tag
		/// that is not defined in its tag list.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in All)
				if (g.tag == tag && g.activeInHierarchy)
					return g;
			return null;
		}

		internal override void OnDestroyed() { All.Remove(this); }
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject?.transform; } }
		public override string name
		{
			get { return m_gameObject == null ? base.name : m_gameObject.name; }
			set
			{
				if (m_gameObject == null)
					base.name = value;
				else
					m_gameObject.name = value;
			}
		}
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;
		internal bool m_awoken, m_started, m_onEnabled;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				Engine.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T so = (T)Activator.CreateInstance(typeof(T), true);
			Engine.InitSerialized(so);
			Engine.Call(so, "Awake", null);
			Engine.Call(so, "OnEnable", null);
			return so;
		}
	}
}
