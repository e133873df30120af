// Stand-in for UnityEngine's runtime services: Time, Debug, PlayerPrefs (in memory), Application, Resources (no assets), Input (nothing
// pressed unless a test sets it), Screen, SystemInfo, QualitySettings, Social, yield instructions and the scripts' attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; } = Engine.FrameTime;
		public static float unscaledDeltaTime { get; internal set; } = Engine.FrameTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Reset()
		{
			time = unscaledTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		// Every line logged, with its type: the start prints them, tests read them.
		public static readonly List<KeyValuePair<LogType, string>> Logged = new List<KeyValuePair<LogType, string>>();
		public static bool Echo = true;

		static void Write(LogType type, object message)
		{
			string text = message?.ToString() ?? "Null";
			Logged.Add(new KeyValuePair<LogType, string>(type, text));
			if (Echo)
				Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
		/// <summary>
		/// Draws nothing. Unity's DrawRay draws a line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir) { }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return s_values.ContainsKey(key); }
		public static void DeleteKey(string key) { s_values.Remove(key); }
		public static void DeleteAll() { s_values.Clear(); }
		/// <summary>
		/// Writes nothing, unlike Unity, which saves the values to disk. Here they live only in
		/// memory for the life of the process.
		/// </summary>
		public static void Save() { }
		public static void SetInt(string key, int value) { s_values[key] = value; }
		public static void SetFloat(string key, float value) { s_values[key] = value; }
		public static void SetString(string key, string value) { s_values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return s_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return s_values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

	public static class Application
	{
		public static string version = "1.0";
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; }
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool QuitCalled;

		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
			Debug.Log("Application.OpenURL " + url);
		}
		/// <summary>
		/// Only records the call and logs it, whereas Unity closes the player.
		/// </summary>
		public static void Quit()
		{
			QuitCalled = true;
			Debug.Log("Application.Quit");
		}
	}

	// No assets ship: Load finds only what the host has put at a path.
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		public static void Put(string path, Object asset) { s_assets[path] = asset; }
		internal static void Clear() { s_assets.Clear(); }
		public static T Load<T>(string path) where T : Object
		{
			if (!s_assets.TryGetValue(path, out Object asset))
				return null;
			return asset as T ?? (asset is GameObject g && typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(Object)g.GetComponent(typeof(T)) : null);
		}
		/// <summary>
		/// The request is done at once, with isDone left true and the asset already set, where
		/// Unity loads over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { m_asset = Load<T>(path) }; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; } = true;
		public bool allowSceneActivation { get { return m_allow; } set { m_allow = value; if (value) OnAllowed?.Invoke(); } }
		bool m_allow = true;
		internal Action OnAllowed;
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return m_asset; } }
	}

	public enum KeyCode { None, Escape = 27, Space = 32, Return = 13 }

	public static class Input
	{
		public static Vector3 mousePosition;
		public static readonly HashSet<int> MouseButtonsDown = new HashSet<int>();
		public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();

		public static readonly HashSet<int> MouseButtonsHeld = new HashSet<int>();

		public static bool GetMouseButtonDown(int button) { return MouseButtonsDown.Contains(button); }
		public static bool GetMouseButton(int button) { return MouseButtonsHeld.Contains(button); }
		public static bool GetKey(KeyCode key) { return KeysHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return KeysUp.Contains(key); }

		internal static void Reset()
		{
			mousePosition = Vector3.zero;
			MouseButtonsDown.Clear();
			MouseButtonsHeld.Clear();
			KeysHeld.Clear();
			KeysDown.Clear();
			KeysUp.Clear();
		}
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public enum ShadowResolution { Low, Medium, High, VeryHigh }

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal bool m_done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	/// <summary>
	/// Has no constructor taking seconds, unlike Unity's, so m_seconds always stays 0.
	/// </summary>
	public class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float m_seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		/// <summary>
		/// The header text is dropped. Unity keeps it in a header field.
		/// </summary>
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		/// <summary>
		/// Returns every root object there is, not just those of this scene as Unity does.
		/// </summary>
		public GameObject[] GetRootGameObjects()
		{
			return GameObject.All.FindAll(g => g.transform.parent == null).ToArray();
		}
	}

	// No scene content exists: loading a scene sets the active scene's name and raises sceneLoaded.
	public static class SceneManager
	{
		static Scene s_active = new Scene { name = "loading" };
		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static readonly List<string> Loaded = new List<string>();

		public static Scene GetActiveScene() { return s_active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		/// <summary>
		/// The scene becomes active and sceneLoaded fires before this returns, while Unity's
		/// LoadScene completes on the next frame.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Activate(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			op.isDone = false;
			op.OnAllowed = () =>
			{
				if (op.isDone)
					return;
				op.isDone = true;
				Activate(sceneName, mode);
			};
			// Like Unity, the load goes on in the background: it completes on the next frame unless activation is held back.
			Engine.NextFrame(() =>
			{
				if (op.allowSceneActivation)
					op.OnAllowed();
			});
			return op;
		}

		static void Activate(string sceneName, LoadSceneMode mode)
		{
			s_active = new Scene { name = sceneName };
			Loaded.Add(sceneName);
			Debug.Log("Scene loaded: " + sceneName);
			sceneLoaded?.Invoke(s_active, mode);
		}

		internal static void Reset()
		{
			s_active = new Scene { name = "loading" };
			Loaded.Clear();
		}
	}
}
