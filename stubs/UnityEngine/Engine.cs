// Stand-in for Unity's engine services (Unity engine, not available here): Time, Input, Screen, SystemInfo,
// Application, PlayerPrefs (in memory), Resources (from the game's Resources folder), Debug, Gizmos (no drawing),
// coroutine yield instructions, inspector attributes and the enums the scripts name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)Host.now; } }
		public static float unscaledTime { get { return (float)Host.now; } }
		/// <summary>
		/// In this stub this equals the host clock, like time; Unity's realtimeSinceStartup is
		/// wall-clock time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)Host.now; } }
		public static float deltaTime { get; internal set; }
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return Host.keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Host.keys.Contains(key) && !Host.lastKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !Host.keys.Contains(key) && Host.lastKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return Host.mouse[button]; }
		public static bool GetMouseButtonUp(int button) { return !Host.mouse[button] && Host.lastMouse[button]; }
		public static Vector3 mousePosition { get { return Host.MousePosition; } }
		public static Vector3 acceleration { get { return Host.Acceleration; } }
		public static int touchCount { get { return Host.Touches.Count; } }
		public static Touch GetTouch(int index) { return Host.Touches[index]; }

		public static float GetAxis(string axisName)
		{
			float value;
			return Host.axesResetFrame != Host.frame && Host.Axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static void ResetInputAxes()
		{
			Host.axesResetFrame = Host.frame;
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Screen
	{
		public static int width { get { return Host.ScreenWidth; } }
		public static int height { get { return Host.ScreenHeight; } }
		public static ScreenOrientation orientation { get { return Host.Orientation; } }
	}

	public static class SystemInfo
	{
		public static DeviceType deviceType { get { return Host.DeviceType; } }
		public static int systemMemorySize { get { return Host.SystemMemorySize; } }
	}

	public static class Application
	{
		/// <summary>
		/// This stub gives a fresh temp folder per process; Unity gives a fixed per-app folder that
		/// persists between runs.
		/// </summary>
		public static readonly string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data-" + Environment.ProcessId);
		public static SystemLanguage systemLanguage { get { return Host.Language; } }

		public static void LoadLevel(string name) { Host.LoadLevel(name); }
		public static void LoadLevel(int index) { Host.LoadLevel(index.ToString()); }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Prefs are kept only in memory for this process, unlike Unity, which saves them to disk.
		/// </summary>
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void DeleteAll() { prefs.Clear(); }
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return get(key, defaultValue); }

		static T get<T>(string key, T defaultValue)
		{
			object value;
			return prefs.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			string key = type.Name + ":" + path;
			Object found;
			if (!cache.TryGetValue(key, out found) || !found)
				cache[key] = found = load(Path.Combine(AppContext.BaseDirectory, "Resources", path), type);
			return found;
		}

		/// <summary>
		/// Here a .prefab file is text listing component type names, one per line, and .mat and
		/// .ttf files give empty assets with no shader or glyph data; Unity loads serialized
		/// assets.
		/// </summary>
		static Object load(string file, Type type)
		{
			string name = Path.GetFileName(file);
			if ((type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && File.Exists(file + ".prefab"))
			{
				var prefab = new GameObject(name, true);
				foreach (string line in File.ReadAllLines(file + ".prefab").Where(l => l.Trim().Length > 0))
					prefab.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("UnityEngine." + line.Trim()) ?? a.GetType(line.Trim())).First(t => t != null));
				return typeof(Component).IsAssignableFrom(type) ? (Object)prefab.GetComponent(type) : prefab;
			}
			if (File.Exists(file + ".png"))
			{
				var texture = new Texture2D(2, 2) { name = name };
				texture.LoadImage(File.ReadAllBytes(file + ".png"));
				if (type != typeof(GUITexture))
					return type.IsAssignableFrom(typeof(Texture2D)) ? texture : null;
				var prefab = new GameObject(name, true);
				GUITexture gt = prefab.AddComponent<GUITexture>();
				gt.texture = texture;
				gt.pixelInset = new Rect(0, 0, texture.width, texture.height);
				return gt;
			}
			if (File.Exists(file + ".mat") && type.IsAssignableFrom(typeof(Material)))
				return new Material((Shader)null) { name = name };
			if (File.Exists(file + ".ttf") && type.IsAssignableFrom(typeof(Font)))
				return new Font { name = name, material = new Material((Shader)null) { name = name } };
			return null;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { write(string.Empty, message); }
		/// <summary>
		/// The context object is ignored here; Unity uses it to highlight that object in the
		/// editor.
		/// </summary>
		public static void Log(object message, Object context) { write(string.Empty, message); }
		public static void LogWarning(object message) { write("Warning: ", message); }
		public static void LogError(object message) { write("Error: ", message); }
		public static void LogException(Exception exception) { write("Error: ", exception); }
		public static void LogException(Exception exception, Object context) { write("Error: ", exception); }
		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static void write(string kind, object message)
		{
			string line = kind + message;
			Host.Log.Add(line);
			Console.WriteLine(line);
		}
	}

	// draws nothing: there is no editor view here
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal System.Collections.IEnumerator routine;
		internal bool done, atEndOfFrame;
		internal int frame;
		internal double time;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public sealed class HideInInspector : Attribute { }
	public sealed class SerializeField : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	public enum KeyCode
	{
		/// <summary>
		/// Values here follow declaration order, unlike Unity's KeyCode, which fixes them (Space is
		/// 32), so casts from numbers differ.
		/// </summary>
		None, Tab, Space, A, F, I, L, R, T, Y, Alpha1, Alpha2, Alpha3, Alpha4,
		UpArrow, DownArrow, RightArrow, LeftArrow, Mouse0
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	/// <summary>
	/// Fewer languages, with other numeric values, than Unity's SystemLanguage, so casts from
	/// numbers differ.
	/// </summary>
	public enum SystemLanguage { English, French, German, Italian, Spanish, Unknown }
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
}
