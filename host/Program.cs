// The start: a console program that does the engine's part. It registers the scenes (Scenes.cs),
// loads the first one, runs frames and takes typed commands from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string first = Scenes.PRELOAD;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--scene" && i + 1 < args.Length) {
				first = args[++i];
			}
		}
		// the device locale: the code parses numbers and dates with the current culture
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Scenes.Register();
		Engine.LoadScene(first);

		string line;
		while (!Engine.quitRequested && (line = Console.In.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			Console.WriteLine("> " + line);
			if (line == "quit") {
				break;
			}
			try {
				Run(line);
			} catch (Exception e) {
				Console.WriteLine("host: " + e.GetType().Name + ": " + e.Message);
			}
			Console.Out.Flush();
		}
		if (Engine.quitRequested) {
			Console.WriteLine("host: the program quit");
		}
		return 0;
	}

	static string Word(string line, out string rest)
	{
		int i = line.IndexOf(' ');
		if (i < 0) {
			rest = string.Empty;
			return line;
		}
		rest = line.Substring(i + 1).Trim();
		return line.Substring(0, i);
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.quitRequested; i++) {
			Engine.Frame();
		}
	}

	// one frame with the pointer at p, the button held or not
	static void MouseFrame(Vector3 p, bool held)
	{
		Engine.SetMouse(p, held);
		Frames(1);
	}

	public static void Run(string line)
	{
		string rest;
		string cmd = Word(line, out rest);
		string[] a = rest.Length > 0 ? rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
		switch (cmd) {
		case "wait":
			Frames(Mathf.Max(1, Mathf.RoundToInt(Num(a[0]) / Engine.frameTime)));
			break;
		case "click": {
			dfControl c = FindControl(rest, true);
			if (c == null) {
				return;
			}
			if (!IsShown(c)) {
				Console.WriteLine("host: " + rest + " is not visible");
				return;
			}
			dfControl top = TopAt(c.GetAbsolutePosition() + (Vector3)(c.Size * 0.5f));
			if (top == null) {
				Console.WriteLine("host: nothing to touch at " + rest);
				return;
			}
			top.DoClick();
			Frames(1);
			break;
		}
		case "tap": {
			Vector3 p = new Vector3(Num(a[0]), Num(a[1]), 0);
			// the pointer comes over the point first, then presses (OnMouseEnter before OnMouseDown)
			MouseFrame(p, false);
			MouseFrame(p, true);
			MouseFrame(p, false);
			break;
		}
		case "drag": {
			Vector3 p1 = new Vector3(Num(a[0]), Num(a[1]), 0);
			Vector3 p2 = new Vector3(Num(a[2]), Num(a[3]), 0);
			MouseFrame(p1, false);
			MouseFrame(p1, true);
			const int steps = 5;
			for (int i = 1; i <= steps; i++) {
				MouseFrame(p1 + (p2 - p1) * (i / (float)steps), true);
			}
			// a drag that starts on a UI scroll panel scrolls it by the drag's distance
			for (dfControl o = UIRoot() != null ? TopAt(UiPoint(p1)) : null; o != null; o = o.Parent) {
				dfScrollPanel panel = o as dfScrollPanel;
				if (panel != null) {
					panel.ScrollPosition -= (Vector2)(UiPoint(p2) - UiPoint(p1));
					break;
				}
			}
			MouseFrame(p2, false);
			break;
		}
		case "key":
			Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
			Frames(2);
			break;
		case "gui":
			Engine.PressGui(rest);
			Frames(1);
			break;
		case "type": {
			string text;
			string name = Word(rest, out text);
			dfControl c = FindControl(name, false);
			if (c == null) {
				// an immediate-mode text field, named by the text it holds ("" for an empty one)
				Engine.TypeGui(name == "\"\"" ? "" : name, text);
				Frames(1);
				return;
			}
			dfTextbox box = c as dfTextbox;
			if (box == null) {
				box = c.GetComponent<dfTextbox>();
			}
			if (box == null) {
				Console.WriteLine("host: " + name + " is no text box");
				return;
			}
			box.Text = text;
			break;
		}
		case "select": {
			// clicks the item TEXT (or number N) of the list box NAME
			string item;
			dfListbox list = FindControl(Word(rest, out item), true) as dfListbox;
			if (list == null) {
				return;
			}
			int index = Array.IndexOf(list.Items, item);
			list.SelectedIndex = index >= 0 ? index : int.Parse(item);
			list.DoClick();
			Frames(1);
			break;
		}
		case "pause":
			Engine.SetPaused(true);
			break;
		case "resume":
			Engine.SetPaused(false);
			break;
		case "sleep":
			// real time passes with no frames (e.g. while in the background)
			System.Threading.Thread.Sleep((int)(Num(a[0]) * 1000));
			break;
		case "show":
			Show();
			break;
		case "prefs":
			Console.WriteLine(Prefs(rest));
			break;
		default:
			Console.WriteLine("host: unknown command " + cmd);
			break;
		}
	}

	// ------------------------------------------------------------------ UI controls

	static GameObject UIRoot()
	{
		return GameObject.Find("/UI Root");
	}

	// IsVisible is the control's own flag and its parents'
	static bool IsShown(dfControl c)
	{
		return c.gameObject.activeInHierarchy && c.IsVisible;
	}

	static string PathOf(Transform t, Transform root)
	{
		string s = t.name;
		for (Transform p = t.parent; p != null && p != root; p = p.parent) {
			s = p.name + "/" + s;
		}
		return s;
	}

	static void Collect(Transform t, List<dfControl> all)
	{
		for (int i = 0; i < t.childCount; i++) {
			Transform c = t.GetChild(i);
			dfControl ctl = c.GetComponent<dfControl>();
			if (ctl != null) {
				all.Add(ctl);
			}
			Collect(c, all);
		}
	}

	// What a finger on the UI point p touches: the last visible control in `show` order (children over
	// their parent, later siblings over earlier ones) whose rectangle, and each of its scroll panels',
	// holds that point; null for none.
	static dfControl TopAt(Vector3 p)
	{
		dfControl top = null;
		List<dfControl> all = new List<dfControl>();
		Collect(UIRoot().transform, all);
		foreach (dfControl o in all) {
			bool reached = IsShown(o) && Holds(o, p);
			for (dfControl s = o.Parent; s != null && reached; s = s.Parent) {
				reached = !(s is dfScrollPanel) || Holds(s, p);
			}
			if (reached) {
				top = o;
			}
		}
		return top;
	}

	static bool Holds(dfControl o, Vector3 p)
	{
		Vector3 q = o.GetAbsolutePosition();
		return new Rect(q.x, q.y, o.Width, o.Height).Contains(p);
	}

	// the UI point (top-left origin, the UI's virtual units) of the screen pixel p (bottom-left origin)
	static Vector3 UiPoint(Vector3 p)
	{
		float k = UIRoot().GetComponent<dfGUIManager>().FixedHeight / (float)Screen.height;
		return new Vector3(p.x * k, (Screen.height - p.y) * k, 0);
	}

	// A path under "UI Root" (MapMenu/ButtonPlay), or the name of one visible control.
	public static dfControl FindControl(string name, bool report)
	{
		GameObject root = UIRoot();
		if (root == null) {
			if (report) Console.WriteLine("host: no UI Root");
			return null;
		}
		List<dfControl> all = new List<dfControl>();
		Collect(root.transform, all);
		if (name.Contains("/")) {
			// PATH#N: the N-th control (from 1, in `show` order) of several with the same path
			int nth = 1;
			int hash = name.LastIndexOf('#');
			if (hash > 0) {
				nth = int.Parse(name.Substring(hash + 1));
				name = name.Substring(0, hash);
			}
			foreach (dfControl c in all) {
				if (PathOf(c.transform, root.transform) == name && --nth == 0) {
					return c;
				}
			}
			if (report) Console.WriteLine("host: no control " + name);
			return null;
		}
		List<dfControl> found = new List<dfControl>();
		foreach (dfControl c in all) {
			if (c.name == name && IsShown(c)) {
				found.Add(c);
			}
		}
		if (found.Count == 1) {
			return found[0];
		}
		if (report) {
			if (found.Count == 0) {
				Console.WriteLine("host: no visible control " + name);
			} else {
				StringBuilder sb = new StringBuilder("host: " + found.Count + " visible controls named " + name + ":");
				foreach (dfControl c in found) {
					sb.Append(" " + PathOf(c.transform, root.transform));
				}
				Console.WriteLine(sb.ToString());
			}
		}
		return null;
	}

	static string TextOf(dfControl c)
	{
		if (c is dfLabel) return ((dfLabel)c).Text;
		if (c is dfButton) return ((dfButton)c).Text;
		if (c is dfTextbox) return ((dfTextbox)c).Text;
		if (c is dfListbox) return string.Join(" | ", ((dfListbox)c).Items);
		return null;
	}

	static void Show()
	{
		GameObject root = UIRoot();
		Console.WriteLine("UI:");
		if (root != null) {
			List<dfControl> all = new List<dfControl>();
			Collect(root.transform, all);
			foreach (dfControl c in all) {
				if (IsShown(c)) {
					string text = TextOf(c);
					Console.WriteLine("  " + PathOf(c.transform, root.transform) + " [" + c.GetType().Name + "]" + (text != null ? " \"" + text.Replace("\n", "\\n") + "\"" : ""));
				}
			}
		}
		Console.WriteLine("GUI:");
		foreach (string s in Engine.guiTexts) {
			Console.WriteLine("  \"" + s.Replace("\n", "\\n") + "\"");
		}
		Console.WriteLine("TAP:");
		Camera cam = Camera.main;
		if (cam == null) {
			return;
		}
		foreach (GameObject go in Engine.allObjects) {
			if (!go.activeInHierarchy) {
				continue;
			}
			Collider col = go.GetComponent<Collider>();
			if (col == null || !col.enabled) {
				continue;
			}
			Vector3 p = cam.WorldToScreenPoint(go.transform.position);
			if (p.z <= 0 || p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height) {
				continue;
			}
			// one hit by a ray at that point first (another collider may cover it)
			RaycastHit hit;
			if (Physics.Raycast(cam.ScreenPointToRay(p), out hit, float.PositiveInfinity) && hit.collider != col) {
				continue;
			}
			string name = go.name;
			if (go.transform.parent != null) {
				name = go.transform.parent.name + "/" + name;
			}
			CellView cell = go.GetComponent<CellView>();
			if (cell != null && cell.model != null) {
				name += " r" + cell.model.row + " c" + cell.model.col;
				// what the cell holds: a ball's colour, or an artefact's type and colour
				BoardBalls bb = go.transform.parent != null ? go.transform.parent.GetComponent<BoardBalls>() : null;
				BallModel bm = bb != null ? bb.GetBallModel(cell.model.row, cell.model.col) : null;
				if (bm != null) {
					name += (bm is ArtefactModel ? " " + ((ArtefactModel)bm).type + ":" : " ball:") + bm.colorType;
				}
			}
			// the level editor's cells and walls
			EditorCellView ecell = go.GetComponent<EditorCellView>();
			if (ecell != null && ecell.model != null) {
				EditorCellModel m = ecell.model;
				name += " r" + m.row + " c" + m.col + " type:" + m.type + " mod:" + m.modifier + " spawn:" + m.spawnPoint + " dir:" + m.direction;
			}
			EditorWallView ewall = go.GetComponent<EditorWallView>();
			if (ewall != null) {
				name += " " + ewall;
			}
			// a map point: its level number, and the stars of a level played (LevelStars.ShowStars(n)
			// hides Star1..Star4 up to n; n = 100, all four hidden, is a level not played)
			TextMesh num = go.transform.parent != null ? go.transform.parent.GetComponentInChildren<TextMesh>() : null;
			if (num != null && num.text.Trim().Length > 0) {
				name += " level " + num.text;
			}
			LevelStars stars = go.transform.parent != null ? go.transform.parent.GetComponentInChildren<LevelStars>() : null;
			if (stars != null && stars.transform.childCount == 4 && stars.transform.GetChild(3).gameObject.activeSelf) {
				int n = 0;
				while (n < 3 && !stars.transform.GetChild(n).gameObject.activeSelf) {
					n++;
				}
				name += " stars " + n;
			}
			Console.WriteLine("  " + name + " " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y)
				+ " z=" + go.transform.position.z.ToString("0.0", CultureInfo.InvariantCulture));
		}
	}

	static string Prefs(string key)
	{
		// PlayerPrefs keeps ints and strings apart: a key is one or the other
		string s = PlayerPrefs.GetString(key, null);
		if (s != null) {
			return key + ": " + s;
		}
		int i = PlayerPrefs.GetInt(key, int.MinValue);
		if (i != int.MinValue || PlayerPrefs.GetInt(key, 0) == int.MinValue) {
			return key + ": " + i;
		}
		return key + ": (none)";
	}
}
