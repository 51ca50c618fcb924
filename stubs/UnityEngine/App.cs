// Stand-in for the Unity engine (SceneManager, Resources, Time, Input, KeyCode, Debug, Screen, Application, PlayerPrefs, SystemInfo): plain, written from the game's calls.
// The data folder is GAME_DATA_DIR (default ./gamedata): PlayerPrefs file, device id file, temporaryCachePath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string FName;
		public string name => FName;
		// The scene's root objects (DontDestroyOnLoad ones live apart, as in Unity).
		public GameObject[] GetRootGameObjects() {
			var l = new List<GameObject>();
			foreach(var r in Engine.Roots) if(!r.FDontDestroy && !r.FDestroyed) l.Add(r);
			return l.ToArray();
		}
	}

	public static class SceneManager
	{
		// Done at the end of the current frame (EngineHost.Step), as Unity does.
		public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
		public static Scene GetActiveScene() => new Scene { FName = Engine.SceneName };
	}
}

namespace UnityEngine
{
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => Engine.LoadResource(path, typeof(T)) as T;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime => 0.02f;
		internal static float fixedTime;
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		// Real time since the engine started (a wall clock, as in Unity).
		public static float realtimeSinceStartup => (float)Engine.Clock.Elapsed.TotalSeconds;
	}

	public enum KeyCode { Escape = 27 }

	// Keys come from EngineHost.PressKey (down for one frame); nothing is held.
	public static class Input
	{
		internal static HashSet<KeyCode> Down = new HashSet<KeyCode>(), Pending = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
	}

	// Every line goes to stderr and is kept for EngineHost.Dump.
	public static class Debug
	{
		internal static List<string> Lines = new List<string>();
		static void Write(string prefix, object message) {
			string s = prefix + (message == null ? "Null" : message.ToString());
			lock(Lines) Lines.Add(s);
			Console.Error.WriteLine(s);
		}
		public static void Log(object message) => Write("", message);
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogException(Exception exception) => Write("Exception: ", exception);
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width => 720;
		public static int height => 1280;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	// Stored as an int (TGameData): Unity's values.
	public enum SystemLanguage { English = 10, ChineseSimplified = 40, ChineseTraditional = 41 }

	public static class Application
	{
		internal static string DataDir {
			get {
				string d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				d = Path.GetFullPath(string.IsNullOrEmpty(d) ? "gamedata" : d);
				Directory.CreateDirectory(d);
				return d;
			}
		}
		static string Sub(string n) { string d = Path.Combine(DataDir, n); Directory.CreateDirectory(d); return d; }
		public static bool isEditor => false;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static string temporaryCachePath => Sub("cache");
		public static int targetFrameRate { get; set; } = -1;
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		// Ends the host loop (EngineHost.QuitRequested).
		public static void Quit() { EngineHost.QuitRequested = true; Debug.Log("Application.Quit"); }
	}

	// Kept in GAME_DATA_DIR/playerprefs.txt (one "type key=value" line each, escaped), written on every set and on Save.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> FPrefs;
		static string FileName => Path.Combine(Application.DataDir, "playerprefs.txt");
		static Dictionary<string, object> Prefs {
			get {
				if(FPrefs != null) return FPrefs;
				FPrefs = new Dictionary<string, object>();
				if(File.Exists(FileName))
					foreach(string line in File.ReadAllLines(FileName)) {
						int sp = line.IndexOf(' '), eq = line.IndexOf('=');
						if(sp < 0 || eq < sp) continue;
						string key = Uri.UnescapeDataString(line.Substring(sp + 1, eq - sp - 1)), v = Uri.UnescapeDataString(line.Substring(eq + 1));
						switch(line.Substring(0, sp)) {
							case "i": FPrefs[key] = int.Parse(v, CultureInfo.InvariantCulture); break;
							case "f": FPrefs[key] = float.Parse(v, CultureInfo.InvariantCulture); break;
							default: FPrefs[key] = v; break;
						}
					}
				return FPrefs;
			}
		}
		public static void Save() {
			var lines = new List<string>();
			foreach(var kv in Prefs) {
				string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				lines.Add(t + " " + Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			}
			File.WriteAllLines(FileName, lines);
		}
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
	}

	public static class SystemInfo
	{
		static string FId;
		// A GUID made once and kept in the data folder, so each data folder is one device.
		public static string deviceUniqueIdentifier {
			get {
				if(FId != null) return FId;
				string f = Path.Combine(Application.DataDir, "device_id.txt");
				if(File.Exists(f)) FId = File.ReadAllText(f).Trim();
				if(string.IsNullOrEmpty(FId)) { FId = Guid.NewGuid().ToString("N"); File.WriteAllText(f, FId); }
				return FId;
			}
		}
	}
}
