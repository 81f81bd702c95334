// Stand-in for the game engine's service API: Input (touches and keys injected by the host),
// PlayerPrefs (memory plus an optional file), Resources, Debug, Application and Social.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
	}

	// Input injected by EngineHost.Tap/Key holds for exactly one frame.
	public static class Input
	{
		internal static readonly List<Touch> pendingTouches = new List<Touch>();
		internal static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
		static readonly List<Touch> touches = new List<Touch>();
		static readonly List<KeyCode> keys = new List<KeyCode>();

		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

		internal static void BeginFrame()
		{
			touches.AddRange(pendingTouches);
			keys.AddRange(pendingKeys);
			pendingTouches.Clear();
			pendingKeys.Clear();
		}
		internal static void EndFrame() { touches.Clear(); keys.Clear(); }
		internal static void Clear() { EndFrame(); pendingTouches.Clear(); pendingKeys.Clear(); }
	}

	// Ints, floats and strings in memory; written to EngineHost.PlayerPrefsFile (when set) on every change.
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) { values[key] = value; Save(); }
		public static void SetFloat(string key, float value) { values[key] = value; Save(); }
		public static void SetString(string key, string value) { values[key] = value ?? ""; Save(); }
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static void DeleteKey(string key) { values.Remove(key); Save(); }
		public static void DeleteAll() { values.Clear(); Save(); }

		// One "type<TAB>key<TAB>value" line per key (type i, f or s), with \ escapes.
		public static void Save()
		{
			string file = EngineHost.PlayerPrefsFile;
			if (file == null) return;
			var sb = new StringBuilder();
			foreach (var kv in values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string text = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(file, sb.ToString());
		}

		// Replaces the prefs in memory with the file's (a missing file leaves them as they are).
		internal static void LoadFile(string file)
		{
			if (!File.Exists(file)) return;
			values.Clear();
			foreach (string line in File.ReadAllLines(file))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), text = Unescape(parts[2]);
				if (parts[0] == "i" && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) values[key] = i;
				else if (parts[0] == "f" && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) values[key] = f;
				else if (parts[0] == "s") values[key] = text;
			}
		}

		internal static void Clear() { values.Clear(); }

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}

	// A registered prefab, or a file under EngineHost.ResourcesFolder named `path` plus one extension.
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object => Load(path) as T;
		public static Object Load(string path)
		{
			if (cache.TryGetValue(path, out Object o) && o != null) return o;
			if (Engine.prefabBuilders.TryGetValue(path, out Func<GameObject> build))
				o = Engine.Deferred(() => EngineHost.MakePrefab(build()));
			else
				o = FromFile(path);
			if (o != null) cache[path] = o;
			return o;
		}

		static Object FromFile(string path)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string dir = Path.Combine(EngineHost.ResourcesFolder, path.Substring(0, path.Length - name.Length));
			if (!Directory.Exists(dir)) return null;
			var files = new List<string>(Directory.GetFiles(dir));
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				if (Path.GetFileNameWithoutExtension(f) != name) continue;
				switch (Path.GetExtension(f).ToLowerInvariant())
				{
					// The texture is always 0 by 0 here, since the image file is never read,
					// unlike Unity, which loads the real pixels and size.
					case ".png": case ".jpg": return new Texture2D(0, 0) { name = name };
					case ".wav": case ".ogg": case ".mp3": return new AudioClip(name);
				}
			}
			return null;
		}

		internal static void Forget(string path) { cache.Remove(path); }
		internal static void Clear() { cache.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Print(message?.ToString() ?? "Null"); }
		/// <summary>
		/// Warnings and errors are printed and recorded exactly like plain log lines, with no level
		/// attached, unlike Unity's console, which keeps the three apart.
		/// </summary>
		public static void LogWarning(object message) { Print(message?.ToString() ?? "Null"); }
		public static void LogError(object message) { Print(message?.ToString() ?? "Null"); }
		public static void LogException(Exception e)
		{
			Console.WriteLine(e);
			EngineHost.Printed.Add(e.GetType().Name + ": " + e.Message);
		}

		internal static void Print(string line)
		{
			Console.WriteLine(line);
			EngineHost.Printed.Add(line);
		}
	}

	public static class Application
	{
		/// <summary>
		/// Nothing is opened, and only a line is printed and recorded, unlike Unity, which hands
		/// the URL to the system.
		/// </summary>
		public static void OpenURL(string url) { Debug.Print("Open URL: " + url); }
	}

	// Local stand-in for the platform's leaderboards and achievements, kept in memory.
	public static class Social
	{
		sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }
			public string userName => "Player";
			public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
		}

		static LocalUser user = new LocalUser();
		static readonly List<string> boards = new List<string>();
		static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		static readonly List<string> achievements = new List<string>();
		static readonly Dictionary<string, double> progress = new Dictionary<string, double>();

		public static ILocalUser localUser => user;

		// Keeps the best score per board.
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!user.authenticated) { callback?.Invoke(false); return; }
			if (!scores.ContainsKey(board)) { boards.Add(board); scores[board] = score; }
			else if (score > scores[board]) scores[board] = score;
			callback?.Invoke(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!user.authenticated) { callback?.Invoke(false); return; }
			if (!Social.progress.ContainsKey(achievementID)) achievements.Add(achievementID);
			Social.progress[achievementID] = progress;
			callback?.Invoke(true);
		}

		// One line per board, then one per unlocked (100 %) achievement.
		public static void ShowLeaderboardUI()
		{
			foreach (string b in boards) Debug.Print("Leaderboard " + b + ": " + scores[b].ToString(CultureInfo.InvariantCulture));
			foreach (string a in achievements)
				if (progress[a] >= 100.0) Debug.Print("Achievement " + a + ": " + progress[a].ToString(CultureInfo.InvariantCulture));
		}

		internal static void Clear()
		{
			user = new LocalUser();
			boards.Clear();
			scores.Clear();
			achievements.Clear();
			progress.Clear();
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		string userName { get; }
	}
}
