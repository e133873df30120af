// Stand-in for the Unity player's frame loop: lifecycle messages by name, coroutines, Invoke, Destroy at the end of the frame, Time,
// and Instantiate's copy of a prefab. Engine.Frame() runs one frame; the start (examples/Play) and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps static lists of live behaviours, running coroutines, pending Invoke calls and queued
	/// destroys, which its internal entry points fill and Frame drains in a fixed order. Messages
	/// such as Update are looked up by reflection under their name and cached per type. Instantiate
	/// builds the copied tree first, then copies fields with references remapped to the copies, and
	/// only then sends Awake and OnEnable.
	/// </summary>
	public static class Engine
	{
		class Routine
		{
			public MonoBehaviour owner;
			public Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public IEnumerator root;
			public Coroutine handle;
			public object waiting;
			public float resumeAt;
			public bool endOfFrame;
		}

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at, repeat;
		}

		static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
		static readonly List<Routine> s_routines = new List<Routine>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		static readonly List<Action> s_nextFrame = new List<Action>();

		public const float FrameTime = 1f / 60f;

		internal static void NextFrame(Action action) { s_nextFrame.Add(action); }

		// Runs one frame: Start for new behaviours, FixedUpdate, Update, coroutines and Invoke, LateUpdate, end of frame, then Destroy.
		public static void Frame()
		{
			// Each frame counts as exactly 1/60 s of unscaled time, whatever time really passes,
			// and realtimeSinceStartup moves by the same step, whereas Unity measures real time.
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.unscaledDeltaTime = FrameTime;
			Time.time += Time.deltaTime;
			Time.unscaledTime += FrameTime;
			Time.realtimeSinceStartup += FrameTime;
			Time.frameCount++;
			Action[] pending = s_nextFrame.ToArray();
			s_nextFrame.Clear();
			foreach (Action a in pending)
				a();
			foreach (Behaviour b in Live())
				if (!b.m_started && b.isActiveAndEnabled)
				{
					b.m_started = true;
					StartIfRoutine(b, Call(b, "Start", null));
				}
			// This is reset every frame, so a value set by a script does not last. FixedUpdate
			// below runs exactly once per frame, whereas Unity runs it as many times as fixed
			// steps fit into the elapsed time.
			Time.fixedDeltaTime = 0.02f;
			foreach (Behaviour b in Live())
				if (b.isActiveAndEnabled && b.m_started)
					Call(b, "FixedUpdate", null);
			foreach (Behaviour b in Live())
				if (b.isActiveAndEnabled && b.m_started)
					Call(b, "Update", null);
			RunInvokes();
			StepRoutines(false);
			foreach (Behaviour b in Live())
				if (b.isActiveAndEnabled && b.m_started)
					Call(b, "LateUpdate", null);
			StepRoutines(true);
			RunDestroys();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Frame();
		}

		// Runs frames until the given game time has passed.
		public static void RunFor(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end)
				Frame();
		}

		// Forgets every object, routine and setting: a fresh player, for the start of a test.
		public static void Reset()
		{
			foreach (GameObject g in GameObject.All.ToArray())
				DestroyNow(g);
			s_behaviours.Clear();
			s_routines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
			s_nextFrame.Clear();
			Debug.Logged.Clear();
			Time.Reset();
			PlayerPrefs.DeleteAll();
			SceneManagement.SceneManager.Reset();
			Input.Reset();
			Social.Reset();
			Resources.Clear();
			Application.OpenedURLs.Clear();
			Application.QuitCalled = false;
		}

		static Behaviour[] Live() { return s_behaviours.ToArray(); }

		internal static object Call(object target, string name, object arg)
		{
			Type type = target.GetType();
			MethodInfo m;
			lock (s_methods)
			{
				if (!s_methods.TryGetValue((type, name), out m))
				{
					for (Type t = type; t != null && m == null; t = t.BaseType)
						foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (candidate.Name == name && candidate.GetParameters().Length <= 1)
							{
								m = candidate;
								break;
							}
					s_methods[(type, name)] = m;
				}
			}
			if (m == null)
				return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static void StartIfRoutine(Behaviour b, object result)
		{
			if (result is IEnumerator e && b is MonoBehaviour mb)
				StartCoroutine(mb, e);
		}

		internal static void Created(Behaviour b)
		{
			s_behaviours.Add(b);
			if (b.gameObject.activeInHierarchy)
				Wake(b);
		}

		static void Wake(Behaviour b)
		{
			if (!b.m_awoken)
			{
				b.m_awoken = true;
				Call(b, "Awake", null);
			}
			if (b.enabled && !b.m_onEnabled && b.isActiveAndEnabled && !b.m_destroyed)
			{
				b.m_onEnabled = true;
				Call(b, "OnEnable", null);
			}
		}

		static void Sleep(Behaviour b)
		{
			if (b.m_onEnabled)
			{
				b.m_onEnabled = false;
				Call(b, "OnDisable", null);
			}
			// This also runs when the behaviour is only disabled, so disabling stops its
			// coroutines, whereas Unity stops them only when the object is deactivated or the
			// behaviour is destroyed.
			if (b is MonoBehaviour mb)
				StopCoroutines(mb);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b.m_awoken)
				return;
			if (b.enabled)
				Wake(b);
			else
				Sleep(b);
		}

		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			foreach (Behaviour b in Behaviours(g))
				if (nowActive)
					Wake(b);
				else
					Sleep(b);
		}

		static List<Behaviour> Behaviours(GameObject g)
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach (Component c in g.Components.ToArray())
				if (c is Behaviour b && !b.m_destroyed)
					list.Add(b);
			foreach (Transform child in g.transform.m_children.ToArray())
				list.AddRange(Behaviours(child.gameObject));
			return list;
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
		{
			if (e == null)
				return null;
			Routine r = new Routine { owner = owner, root = e, handle = new Coroutine() };
			r.stack.Push(e);
			s_routines.Add(r);
			Step(r);
			return r.handle;
		}

		// Moves a routine on until it yields something to wait for; false once it has ended.
		static bool Step(Routine r)
		{
			while (r.stack.Count > 0)
			{
				IEnumerator top = r.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
					Finish(r);
					return false;
				}
				if (!more)
				{
					r.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					r.stack.Push(nested);
					continue;
				}
				r.waiting = y;
				r.endOfFrame = y is WaitForEndOfFrame;
				if (y is WaitForSeconds ws)
					r.resumeAt = Time.time + ws.m_seconds;
				else if (y is WaitForSecondsRealtime wr)
					r.resumeAt = Time.realtimeSinceStartup + wr.m_seconds;
				return true;
			}
			Finish(r);
			return false;
		}

		static void Finish(Routine r)
		{
			r.handle.m_done = true;
			s_routines.Remove(r);
		}

		static bool Ready(Routine r)
		{
			switch (r.waiting)
			{
				case WaitForSeconds _:
					return Time.time >= r.resumeAt;
				case WaitForSecondsRealtime _:
					return Time.realtimeSinceStartup >= r.resumeAt;
				case Coroutine c:
					return c.m_done;
				case CustomYieldInstruction cy:
					return !cy.keepWaiting;
				case AsyncOperation op:
					return op.isDone;
				default:
					return true;
			}
		}

		static void StepRoutines(bool endOfFrame)
		{
			foreach (Routine r in s_routines.ToArray())
			{
				if (!s_routines.Contains(r) || r.endOfFrame != endOfFrame)
					continue;
				if (r.owner.m_destroyed || !r.owner.gameObject.activeInHierarchy)
				{
					s_routines.Remove(r);
					continue;
				}
				// A routine that yielded null during Start or Update this frame resumes again
				// here, after Update, whereas in Unity it waits until the next frame.
				if (Ready(r))
					Step(r);
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, object routine)
		{
			// Stopping by name matches any routine whose iterator came from a method of that name,
			// whereas Unity's string form stops only routines that were started by name.
			s_routines.RemoveAll(r => r.owner == owner && (r.handle == routine || r.root == routine || (routine is string s && r.root.GetType().Name.Contains("<" + s + ">"))));
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			s_routines.RemoveAll(r => ReferenceEquals(r.owner, owner));
		}

		// Invoke

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(i) || Time.time < i.at)
					continue;
				if (i.owner.m_destroyed)
				{
					s_invokes.Remove(i);
					continue;
				}
				if (i.repeat >= 0f)
					i.at += Math.Max(i.repeat, FrameTime);
				else
					s_invokes.Remove(i);
				if (i.owner.isActiveAndEnabled || i.repeat < 0f)
					Call(i.owner, i.method, null);
			}
		}

		// Destroy

		internal static void QueueDestroy(Object obj, float t)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> d in s_destroyQueue.ToArray())
				if (Time.time >= d.Value)
				{
					s_destroyQueue.Remove(d);
					if (!d.Key.m_destroyed)
						DestroyNow(d.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject g)
			{
				foreach (Transform child in g.transform.m_children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in g.Components.ToArray())
					DestroyComponent(c);
				g.transform.OnDestroyed();
				g.m_destroyed = true;
				g.OnDestroyed();
			}
			else if (obj is Transform t)
				DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.gameObject?.Components.Remove(c);
			}
			else
				obj.m_destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b)
			{
				if (b.m_onEnabled)
				{
					b.m_onEnabled = false;
					Call(b, "OnDisable", null);
				}
				if (b.m_awoken)
					Call(b, "OnDestroy", null);
				s_behaviours.Remove(b);
				if (b is MonoBehaviour mb)
				{
					StopCoroutines(mb);
					CancelInvoke(mb, null);
				}
			}
			c.m_destroyed = true;
		}

		// As Unity's serializer does for a new object: serialized fields of array, list, string and [Serializable] class types are
		// never null.
		internal static void InitSerialized(object target, int depth = 0)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
						continue;
					Type ft = f.FieldType;
					if (f.GetValue(target) is Array items)
					{
						// This stops nesting sooner than Unity's serializer, whose limit is ten
						// levels.
						if (depth < 7 && Serializable(ft.GetElementType()))
							for (int i = 0; i < items.Length; i++)
								if (items.GetValue(i) == null)
								{
									object item = Activator.CreateInstance(ft.GetElementType());
									InitSerialized(item, depth + 1);
									items.SetValue(item, i);
								}
						continue;
					}
					if (f.GetValue(target) != null)
						continue;
					if (ft == typeof(string))
						f.SetValue(target, "");
					else if (ft.IsArray)
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(target, Activator.CreateInstance(ft));
					else if (depth < 7 && Serializable(ft))
					{
						object value = Activator.CreateInstance(ft);
						InitSerialized(value, depth + 1);
						f.SetValue(target, value);
					}
				}
		}

		static bool Serializable(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;
		}

		// Instantiate: copies the object with its children and its components' fields; references inside the copied tree point at the copies.

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (original is null || original.m_destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is GameObject go ? go : (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)CopyFields(original, Activator.CreateInstance(original.GetType(), true), null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(source, map);
			clone.name = source.name + "(Clone)";
			clone.transform.SetParent(parent, worldPositionStays);
			if (parent == null || !worldPositionStays)
			{
				clone.transform.localPosition = source.transform.localPosition;
				clone.transform.localRotation = source.transform.localRotation;
				clone.transform.localScale = source.transform.localScale;
			}
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, pair.Value, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Value is Behaviour b)
					s_behaviours.Add(b);
			WakeTree(clone);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(source.name);
			map[source] = g;
			if (source.transform is RectTransform rt)
			{
				RectTransform crt = g.AddComponent<RectTransform>();
				crt.anchorMin = rt.anchorMin;
				crt.anchorMax = rt.anchorMax;
				crt.pivot = rt.pivot;
				crt.sizeDelta = rt.sizeDelta;
			}
			map[source.transform] = g.transform;
			g.tag = source.tag;
			g.layer = source.layer;
			g.SetActive(source.activeSelf);
			foreach (Component c in source.Components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.name = g.name;
				g.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.m_children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.SetParent(g.transform, false);
				cc.transform.localPosition = child.localPosition;
				cc.transform.localRotation = child.localRotation;
				cc.transform.localScale = child.localScale;
			}
			return g;
		}

		static void WakeTree(GameObject g)
		{
			foreach (Behaviour b in Behaviours(g))
				if (b.gameObject.activeInHierarchy)
					Wake(b);
		}

		static object CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Behaviour) && f.Name != "m_enabled")
						continue;
					if (map != null && !Serialized(f))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			return to;
		}

		// What Unity's serializer holds of a script, and so what the copy gets: its public and [SerializeField] fields of the types it can
		// hold (no dictionaries, queues, sets or delegates). The script's other fields keep the copy's own initial values. The stand-in's
		// own components are copied whole.
		static bool Serialized(FieldInfo f)
		{
			if (f.DeclaringType.Assembly == typeof(Engine).Assembly)
				return true;
			if (f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
				return false;
			Type t = f.FieldType;
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t == typeof(string))
				return true;
			return typeof(Object).IsAssignableFrom(t) || (t.IsPrimitive || t.IsEnum || t.IsSerializable) && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value == null || map == null)
				return value;
			if (value is Object o)
				return map.TryGetValue(o, out Object copy) ? copy : value;
			// a serialized class value is the copy's own, as Unity's serializer rebuilds it
			if (value.GetType().IsClass && value.GetType().IsSerializable && !(value is string) && !(value is Delegate) && !(value is IEnumerable))
				return CopyFields(value, Activator.CreateInstance(value.GetType(), true), map);
			if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}
}
