// Stand-in for UnityEngine (engine): Debug, Application, PlayerPrefs (file in the data folder), Resources (Resources/ folder + registered prefabs), WWW (no network), Android Java bridge.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e)
		{
			if (e == null) return;
			StringBuilder sb = new StringBuilder();
			sb.Append(e.GetType().Name).Append(": ").Append(e.Message);
			if (e.StackTrace != null) {
				string[] lines = e.StackTrace.Split('\n');
				// Only the first four stack-trace lines are printed, while Unity logs the whole
				// trace.
				for (int i = 0; i < lines.Length && i < 4; i++) sb.Append('\n').Append(lines[i].TrimEnd());
			}
			Console.WriteLine(sb.ToString());
		}
	}


	public static class Application
	{
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(name); }
		public static void Quit() { Engine.RequestQuit(); }
		public static string persistentDataPath { get { return Engine.dataDir; } }
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s_store;
		static string FilePath { get { return Path.Combine(Engine.dataDir, "playerprefs.json"); } }

		static Store Data
		{
			get
			{
				if (s_store == null) {
					s_store = new Store();
					if (File.Exists(FilePath)) {
						try {
							s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
						} catch (Exception e) {
							Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
						}
					}
				}
				return s_store;
			}
		}

		static void Remove(string key) { Data.ints.Remove(key); Data.strings.Remove(key); }

		public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		/// <summary>
		/// Every Set and DeleteKey writes the file at once, while Unity keeps changes in memory
		/// until Save is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
		public static void Save()
		{
			string tmp = FilePath + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
			File.Move(tmp, FilePath, true);
		}
	}

	public class TextAsset : Object
	{
		string m_text;
		internal TextAsset(string name, string text) { this.name = name; m_text = text; }
		public string text { get { return m_text; } }
		public override string ToString() { return m_text; }
	}

	public static class Resources
	{
		static readonly string[] s_imageExt = { ".png", ".jpg", ".jpeg", ".psd", ".tga" };

		static string FindFile(string path)
		{
			string baseName = Path.Combine(Engine.resourcesDir, path.Replace('/', Path.DirectorySeparatorChar));
			if (File.Exists(baseName + ".txt")) return baseName + ".txt";
			string dir = Path.GetDirectoryName(baseName);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(baseName) + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			return files.Length > 0 ? files[0] : null;
		}

		static bool IsImage(string file) { return Array.IndexOf(s_imageExt, Path.GetExtension(file).ToLowerInvariant()) >= 0; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			Object o = Engine.FindPrefab(path);
			if (o != null) {
				if (type.IsInstanceOfType(o)) return o;
				GameObject go = o as GameObject;
				if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			}
			// Any texture request gives a new blank 1x1 texture, even when no such file exists,
			// while Unity returns null for a missing asset.
			if (type == typeof(Texture2D) || type == typeof(Texture)) {
				Texture2D t = new Texture2D(1, 1);
				t.name = Path.GetFileName(path);
				return t;
			}
			// Types other than Object and TextAsset, such as AudioClip, give null here even when a
			// matching file exists, while Unity would load that asset.
			if (type != typeof(Object) && type != typeof(TextAsset)) return null;
			string file = FindFile(path);
			if (file == null || IsImage(file)) return null;
			return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			string dir = Path.Combine(Engine.resourcesDir, path.Replace('/', Path.DirectorySeparatorChar));
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir)) {
				string[] files = Directory.GetFiles(dir);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string f in files)
					if (!IsImage(f) && !f.EndsWith(".meta")) list.Add(new TextAsset(Path.GetFileNameWithoutExtension(f), File.ReadAllText(f)) as T);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Does nothing, while Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.m_done = true; op.m_progress = 1f; return op; }
	}

	public sealed class WWW
	{
		readonly int m_doneFrame;
		public WWW(string url, byte[] postData, Hashtable headers) { m_doneFrame = Time.frameCount + 1; }
		public bool isDone { get { return Time.frameCount >= m_doneFrame; } }
		public string error { get { return isDone ? "no network" : null; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		readonly Hashtable m_headers = new Hashtable();
		public WWWForm() { m_headers["Content-Type"] = "application/x-www-form-urlencoded"; }
		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public Hashtable headers { get { return m_headers; } }
		public byte[] data
		{
			get
			{
				var parts = new List<string>();
				foreach (var f in m_fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""));
				return Encoding.UTF8.GetBytes(string.Join("&", parts));
			}
		}
	}

	public class AndroidJavaObject
	{
		internal string m_value;
		internal AndroidJavaObject() { }
		public T Call<T>(string methodName, params object[] args)
		{
			// Only getCanonicalPath is answered, with the path stored in m_value, and every other
			// call returns default(T) without doing anything, while Unity would run the Java
			// method.
			if (typeof(T) == typeof(string) && methodName == "getCanonicalPath") return (T)(object)m_value;
			return default(T);
		}
		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && methodName == "getExternalStorageDirectory") {
				AndroidJavaObject o = new AndroidJavaObject();
				o.m_value = Engine.dataDir;
				return (T)(object)o;
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base() { }
	}
}
