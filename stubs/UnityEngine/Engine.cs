// Stand-in for UnityEngine (engine): the driver that runs scenes and frames (used by the host and tests).
// What works for real: MonoBehaviour messages by reflection (Awake/OnEnable at load in creation order, Start before the first
// Update, Update/LateUpdate/OnGUI honouring enabled and SetActive, OnDisable/OnDestroy, OnApplicationPause, OnMouse* from a ray
// of Camera.main through Input.mousePosition onto box/sphere colliders); objects, tags, Find, components, Instantiate (deep clone
// with reference remapping), deferred Destroy, DontDestroyOnLoad; Transform TRS through the hierarchy and the vector/quaternion
// maths; camera projections (orthographic and perspective) and Physics/Collider.Raycast; Time (game time, frameTime per Frame);
// coroutines (null, WaitForSeconds, WaitForEndOfFrame, nested, Coroutine, WWW, AsyncOperation); Invoke/InvokeRepeating; Input set
// by SetMouse/PressKey; PlayerPrefs in <dataDir>/playerprefs.json; Resources from resourcesDir and registered prefabs; LoadLevelAsync
// over registered scenes; IMGUI records drawn texts and answers PressGui. Plain: rendering, materials, meshes, audio, animation,
// particles, text meshes (they only keep values), GUI layout/drawing, WWW (fails with "no network"), touches (none).
// Prefabs: RegisterPrefab(path or null, obj) turns obj's hierarchy into an asset (no messages, not found by Find); build them in a builder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameTime = 1f / 30f;

		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Object> s_prefabs = new Dictionary<string, Object>();
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static List<GameObject> s_pendingAwake;
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<string> s_guiTexts = new List<string>();
		static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_methods = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();
		static string s_pendingLoad;
		static AsyncOperation s_pendingLoadOp;
		static string s_guiPress;
		static bool s_quit;
		static string s_dataDir, s_resourcesDir;
		static Collider s_hover, s_pressed;

		internal static float s_time, s_deltaTime = 1f / 30f;
		internal static int s_frameCount;

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time, repeat;
		}

		// ---------------------------------------------------------------- public driver API

		public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

		public static void RegisterPrefab(string path, Object prefab)
		{
			if (path != null) s_prefabs[path] = prefab;
			GameObject go = prefab as GameObject;
			if (go == null && prefab is Component) go = ((Component)prefab).gameObject;
			if (go != null) MakeAsset(go);
		}

		public static void LoadScene(string name)
		{
			Action build;
			if (!s_scenes.TryGetValue(name, out build)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
				return;
			}
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroy && (go.hideFlags & HideFlags.DontSave) == 0) DestroyNow(go);
			s_pendingAwake = new List<GameObject>();
			try {
				build();
			} catch (Exception e) {
				Debug.LogException(e);
			}
			List<GameObject> list = s_pendingAwake;
			s_pendingAwake = null;
			AwakeAndEnable(list);
		}

		public static void Frame()
		{
			// Each frame advances time by exactly frameTime, whatever real time has passed, unlike
			// Unity, where deltaTime is the measured length of the last frame; at the default
			// 1/30, 30 calls make exactly one second of game time.
			s_deltaTime = frameTime;
			s_time += frameTime;
			s_frameCount++;
			Input.BeginFrame();
			ProcessMouse();

			// one list for the frame: a behaviour added later in it is not started, so no pass below takes it
			List<MonoBehaviour> all = Behaviours(null, 0);
			foreach (MonoBehaviour mb in all) {
				if (!mb.m_enabledSent || mb.m_started || mb.m_destroyed) continue;
				mb.m_started = true;
				IEnumerator e = CallMessage(mb, "Start") as IEnumerator;
				if (e != null) StartCoroutine(mb, e);
			}
			Send(all, "Update");
			RunLater();
			RunCoroutines(false);
			RunInvokes();
			Send(all, "LateUpdate");

			s_guiTexts.Clear();
			Event.current = new Event();
			// OnGUI runs once per frame against one fresh Event, unlike Unity, which calls it
			// several times per frame for layout, repaint and input events.
			foreach (MonoBehaviour mb in all) {
				// one enabled during this frame gets its Start (next frame) before its first OnGUI
				if (!mb.m_enabledSent || !mb.m_started || mb.m_destroyed || FindMethod(mb.GetType(), "OnGUI", 0) == null) continue;
				GUI.BeginOnGUI();
				CallMessage(mb, "OnGUI");
			}
			s_guiPress = null;
			s_guiTypeFrom = null;

			RunCoroutines(true);

			if (s_destroyQueue.Count > 0) {
				var due = s_destroyQueue.FindAll(p => Due(p.Value));
				s_destroyQueue.RemoveAll(p => Due(p.Value));
				foreach (var p in due) if (!Object.IsNull(p.Key)) DestroyNow(p.Key);
			}

			if (s_pendingLoad != null) {
				string scene = s_pendingLoad;
				AsyncOperation op = s_pendingLoadOp;
				s_pendingLoad = null;
				s_pendingLoadOp = null;
				LoadScene(scene);
				op.m_progress = 1f;
				op.m_done = true;
			}
		}

		public static bool quitRequested { get { return s_quit; } }

		// game time t has come (with a rounding tolerance)
		static bool Due(float t) { return s_time + 1e-4f >= t; }

		// Runs `action` after the Updates of a later frame; the service stand-ins answer through it, as their
		// SDKs answer on a later frame. An exception is printed, as from a message.
		public static void Later(Action action)
		{
			lock (s_later) s_later.Add(new KeyValuePair<int, Action>(s_frameCount, action));
		}
		static readonly List<KeyValuePair<int, Action>> s_later = new List<KeyValuePair<int, Action>>();

		static void RunLater()
		{
			List<KeyValuePair<int, Action>> due;
			lock (s_later) {
				due = s_later.FindAll(p => p.Key < s_frameCount);
				s_later.RemoveAll(p => p.Key < s_frameCount);
			}
			foreach (var p in due) {
				try {
					p.Value();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		public static void SetMouse(Vector3 screenPos, bool held) { Input.SetMouse(screenPos, held); }
		public static void PressKey(KeyCode key) { Input.PressKey(key); }
		// "TEXT#N" presses the N-th (from 1) button drawn with TEXT in that frame
		public static void PressGui(string text)
		{
			int n, i = text.LastIndexOf('#');
			if (i > 0 && int.TryParse(text.Substring(i + 1), out n) && n > 0) {
				s_guiPress = text.Substring(0, i);
				s_guiPressSkip = n - 1;
			} else {
				s_guiPress = text;
				s_guiPressSkip = 0;
			}
		}
		static int s_guiPressSkip;
		// at the next OnGUI, the immediate-mode text field now holding `current` ("" for an empty one) answers `text`
		public static void TypeGui(string current, string text)
		{
			s_guiTypeFrom = current;
			s_guiTypeTo = text;
		}
		static string s_guiTypeFrom, s_guiTypeTo;
		internal static string ConsumeGuiType(string text)
		{
			if (s_guiTypeFrom == null || s_guiTypeFrom != (text ?? "")) return text;
			s_guiTypeFrom = null;
			return s_guiTypeTo;
		}
		public static IList<string> guiTexts { get { return s_guiTexts.AsReadOnly(); } }

		public static void SetPaused(bool paused)
		{
			foreach (MonoBehaviour mb in Behaviours("OnApplicationPause", 1))
				if (mb.m_awoken && !mb.m_destroyed && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnApplicationPause", paused);
		}

		public static IEnumerable<GameObject> allObjects { get { return s_objects.FindAll(g => !g.m_destroyed); } }

		public static string dataDir
		{
			get
			{
				if (s_dataDir == null) {
					string d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					if (string.IsNullOrEmpty(d)) d = Path.Combine(Directory.GetCurrentDirectory(), "device");
					d = Path.GetFullPath(d);
					Directory.CreateDirectory(d);
					s_dataDir = d;
				}
				return s_dataDir;
			}
		}

		public static string resourcesDir
		{
			get
			{
				if (s_resourcesDir == null) {
					string d = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
					if (string.IsNullOrEmpty(d)) d = FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory) ?? "Resources";
					s_resourcesDir = Path.GetFullPath(d);
				}
				return s_resourcesDir;
			}
		}

		static string FindUp(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent) {
				string r = Path.Combine(d.FullName, "Resources");
				if (Directory.Exists(r)) return r;
			}
			return null;
		}

		// ---------------------------------------------------------------- object model

		internal static List<GameObject> LiveObjects() { return s_objects; }
		internal static Object FindPrefab(string path) { Object o; return s_prefabs.TryGetValue(path, out o) ? o : null; }
		internal static void RequestQuit() { s_quit = true; }

		internal static AsyncOperation RequestLoad(string name)
		{
			AsyncOperation op = new AsyncOperation();
			s_pendingLoad = name;
			s_pendingLoadOp = op;
			return op;
		}

		internal static bool ConsumeGuiPress(string text)
		{
			if (s_guiPress == null || text == null || s_guiPress != text) return false;
			if (s_guiPressSkip > 0) { s_guiPressSkip--; return false; }
			s_guiPress = null;
			return true;
		}
		internal static void RecordGuiText(string text) { if (!string.IsNullOrEmpty(text)) s_guiTexts.Add(text); }

		static void MakeAsset(GameObject go)
		{
			go.m_isAsset = true;
			s_objects.Remove(go);
			if (s_pendingAwake != null) s_pendingAwake.Remove(go);
			foreach (Transform c in go.transform.m_children) MakeAsset(c.gameObject);
		}

		internal static void Register(List<GameObject> gos)
		{
			foreach (GameObject go in gos) {
				go.m_registered = true;
				s_objects.Add(go);
			}
			if (s_pendingAwake != null) s_pendingAwake.AddRange(gos);
			else AwakeAndEnable(gos);
		}

		static bool Deferred(GameObject go)
		{
			return go.m_isAsset || !go.m_registered || (s_pendingAwake != null && s_pendingAwake.Contains(go));
		}

		static void AwakeAndEnable(List<GameObject> gos)
		{
			foreach (GameObject go in gos)
				if (!go.m_destroyed && !go.m_isAsset && go.activeInHierarchy)
					foreach (Component c in go.m_components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && !mb.m_awoken && !mb.m_destroyed) DoAwake(mb);
					}
			foreach (GameObject go in gos)
				if (!go.m_destroyed && !go.m_isAsset)
					foreach (Component c in go.m_components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null) RefreshEnabled(mb);
					}
		}

		static void DoAwake(MonoBehaviour mb)
		{
			mb.m_awoken = true;
			CallMessage(mb, "Awake");
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || Deferred(c.gameObject) || !c.gameObject.activeInHierarchy) return;
			DoAwake(mb);
			RefreshEnabled(mb);
		}

		internal static void RefreshEnabled(MonoBehaviour mb)
		{
			if (mb.m_gameObject == null || Deferred(mb.m_gameObject)) return;
			bool want = mb.m_awoken && !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
			if (want == mb.m_enabledSent) return;
			mb.m_enabledSent = want;
			CallMessage(mb, want ? "OnEnable" : "OnDisable");
		}

		internal static void ActivationChanged(GameObject root)
		{
			if (Deferred(root) || root.m_destroyed) return;
			var list = new List<GameObject>();
			Subtree(root, list);
			foreach (GameObject go in list) {
				bool active = go.activeInHierarchy;
				foreach (Component c in go.m_components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_destroyed) continue;
					if (active && !mb.m_awoken) DoAwake(mb);
					RefreshEnabled(mb);
					if (!active) StopCoroutines(mb, null);
				}
			}
		}

		static void Subtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform c in go.transform.m_children.ToArray()) Subtree(c.gameObject, list);
		}

		internal static void ScheduleDestroy(Object obj, float t) { s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, s_time + t)); }

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null) {
				var list = new List<GameObject>();
				Subtree(go, list);
				foreach (GameObject g in list)
					foreach (Component c in g.m_components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_enabledSent && !mb.m_destroyed) { mb.m_enabledSent = false; CallMessage(mb, "OnDisable"); }
					}
				foreach (GameObject g in list)
					foreach (Component c in g.m_components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_awoken && !mb.m_destroyed) CallMessage(mb, "OnDestroy");
					}
				foreach (GameObject g in list) {
					foreach (Component c in g.m_components) {
						c.m_destroyed = true;
						if (c is MonoBehaviour) Forget((MonoBehaviour)c);
					}
					g.m_destroyed = true;
				}
				s_objects.RemoveAll(g => g.m_destroyed);
				Transform p = go.transform.m_parent;
				if (p != null) p.m_children.Remove(go.transform);
				return;
			}
			Component comp = obj as Component;
			if (comp != null) {
				if (comp is Transform) { DestroyNow(comp.gameObject); return; }
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null) {
					if (mb.m_enabledSent) { mb.m_enabledSent = false; CallMessage(mb, "OnDisable"); }
					if (mb.m_awoken) CallMessage(mb, "OnDestroy");
					Forget(mb);
				}
				comp.m_destroyed = true;
				if (comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
				return;
			}
			obj.m_destroyed = true;
		}

		static void Forget(MonoBehaviour mb)
		{
			StopCoroutines(mb, null);
			s_invokes.RemoveAll(i => i.owner == (object)mb);
		}

		// ---------------------------------------------------------------- messages

		// the behaviours having the message `message` with `args` parameters (null: all)
		static List<MonoBehaviour> Behaviours(string message, int args)
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects)
				foreach (Component c in go.m_components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && (message == null || FindMethod(mb.GetType(), message, args) != null)) list.Add(mb);
				}
			return list;
		}

		static void Send(List<MonoBehaviour> all, string message)
		{
			foreach (MonoBehaviour mb in all)
				if (mb.m_enabledSent && mb.m_started && !mb.m_destroyed && FindMethod(mb.GetType(), message, 0) != null) CallMessage(mb, message);
		}

		// The instance methods named `name` (public or not, not generic) of the type and its bases below
		// MonoBehaviour, the most derived first; cached. The messages here and dfGUI's signals look them up.
		internal static List<MethodInfo> Methods(Type type, string name)
		{
			Dictionary<string, List<MethodInfo>> byName;
			if (!s_methods.TryGetValue(type, out byName)) s_methods[type] = byName = new Dictionary<string, List<MethodInfo>>();
			List<MethodInfo> list;
			if (!byName.TryGetValue(name, out list)) {
				byName[name] = list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && !mi.IsGenericMethodDefinition) list.Add(mi);
			}
			return list;
		}

		static MethodInfo FindMethod(Type type, string name, int args)
		{
			foreach (MethodInfo m in Methods(type, name))
				if (m.GetParameters().Length == args) return m;
			return null;
		}

		internal static object CallMessage(MonoBehaviour mb, string name, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null) return null;
			try {
				return m.Invoke(mb, args);
			} catch (TargetInvocationException e) {
				if (!(e.InnerException is ExitGUIException)) Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}

		internal static void SendMouse(Collider c, string message)
		{
			if (c == null || c.m_destroyed) return;
			foreach (Component comp in c.gameObject.m_components.ToArray()) {
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && mb.gameObject.activeInHierarchy) CallMessage(mb, message);
			}
		}

		static void ProcessMouse()
		{
			Collider hit = null;
			Camera cam = Camera.main;
			if (cam != null) {
				RaycastHit h;
				if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out h, float.PositiveInfinity)) hit = h.collider;
			}
			if (hit != s_hover) {
				if (s_hover != null) SendMouse(s_hover, "OnMouseExit");
				s_hover = hit;
				if (hit != null) SendMouse(hit, "OnMouseEnter");
			}
			if (Input.GetMouseButtonDown(0)) {
				s_pressed = hit;
				if (hit != null) SendMouse(hit, "OnMouseDown");
			}
			if (Input.GetMouseButtonUp(0)) {
				Collider p = s_pressed;
				s_pressed = null;
				if (p != null) {
					SendMouse(p, "OnMouseUp");
					if (p == hit) SendMouse(p, "OnMouseUpAsButton");
				}
			}
		}

		// ---------------------------------------------------------------- coroutines and invokes

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner.m_destroyed || !owner.gameObject.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_root = routine;
			co.m_stack.Push(routine);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while (!co.m_done) {
				if (co.m_stack.Count == 0) { co.m_done = true; break; }
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					co.m_done = true;
					break;
				}
				if (co.m_done) break;
				if (!moved) { co.m_stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
				co.m_wait = y;
				WaitForSeconds ws = y as WaitForSeconds;
				co.m_waitUntil = ws != null ? s_time + ws.m_seconds : 0f;
				co.m_stepFrame = s_frameCount;
				return;
			}
			s_coroutines.Remove(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.m_wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || co.m_stepFrame == s_frameCount) return false;
			if (w is WaitForSeconds) return Due(co.m_waitUntil);
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray()) {
				if (co.m_done) continue;
				if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; s_coroutines.Remove(co); continue; }
				if (Ready(co, endOfFrame)) Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in s_coroutines.ToArray()) {
				if (co.m_owner != (object)owner) continue;
				if (routine != null && co.m_root != routine) continue;
				co.m_done = true;
				s_coroutines.Remove(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			Invocation i = new Invocation();
			i.owner = owner;
			i.method = method;
			i.time = s_time + time;
			i.repeat = repeat;
			s_invokes.Add(i);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(i => i.owner == (object)owner && i.method == method);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_invokes.ToArray()) {
				if (!s_invokes.Contains(i) || !Due(i.time)) continue;
				if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
				if (!i.owner.gameObject.activeInHierarchy) continue;
				if (i.repeat > 0) i.time += i.repeat;
				else s_invokes.Remove(i);
				CallMessage(i.owner, i.method);
			}
		}
	}
}
