// The scene composition: the preload scenes and GameScene, built in code
// (no scene file). Objects are created in the order their Awake and Start must run.
using System;
using UnityEngine;

public static partial class Scenes
{
	public const string PRELOAD = "Preload";
	public const string SPLASH = "Splash";
	public const string GAME = "GameScene";

	public static void Register()
	{
		Engine.RegisterScene(PRELOAD, BuildPreload);
		Engine.RegisterScene(SPLASH, BuildSplash);
		Engine.RegisterScene(GAME, BuildGame);
	}

	static void BuildPreload()
	{
		GameObject cam = Go("Main Camera", null, "MainCamera");
		cam.AddComponent<Camera>();
		GameObject go = Go("Preloader", null);
		go.AddComponent<Preloader>().loadTexture = new Texture2D(64, 64);
	}

	static void BuildSplash()
	{
		GameObject cam = Go("Main Camera", null, "MainCamera");
		cam.AddComponent<Camera>();
		Go("Splash", null).AddComponent<Splash>();
	}

	// ------------------------------------------------------------------ helpers

	static GameObject Go(string name, Transform parent)
	{
		return Go(name, parent, null);
	}

	static GameObject Go(string name, Transform parent, string tag)
	{
		GameObject go = new GameObject(name);
		if (parent != null) {
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
		}
		if (tag != null) {
			go.tag = tag;
		}
		return go;
	}

	static GameObject Go(string name, Transform parent, Vector3 localPos)
	{
		GameObject go = Go(name, parent, null);
		go.transform.localPosition = localPos;
		return go;
	}

	// A prefab: an object outside the scene (no Awake, not found by Find); Instantiate gives an
	// active clone that wakes up.
	static GameObject Asset(GameObject go)
	{
		Engine.RegisterPrefab(null, go);
		return go;
	}

	static GameObject Asset(string path, GameObject go)
	{
		Engine.RegisterPrefab(path, go);
		return go;
	}

	static GameObject Blank(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>();
		return Asset(go);
	}

	static GameObject[] Blanks(string name, int n)
	{
		GameObject[] a = new GameObject[n];
		for (int i = 0; i < n; i++) {
			a[i] = Blank(name + "_" + (i + 1));
		}
		return a;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = Go(name, parent.transform);
		go.AddComponent<MeshRenderer>();
		return go;
	}

	// ---------- UI

	// The UI is laid out on a 480 x 800 grid and scaled to the game's virtual screen, 960 high: the game's
	// own positions are on that screen (its board starts at 210, its tutorial text goes to 620 or 880).
	const float SCALE = 1.2f;

	static T Ui<T>(Component parent, string name, float x, float y, float w, float h) where T : dfControl
	{
		GameObject go = Go(name, parent.transform);
		T c = go.AddComponent<T>();
		c.Size = new Vector2(w, h) * SCALE;
		c.RelativePosition = new Vector3(x, y, 0) * SCALE;
		return c;
	}

	static dfPanel Panel(Component parent, string name, float x, float y, float w, float h)
	{
		return Ui<dfPanel>(parent, name, x, y, w, h);
	}

	static T Hidden<T>(T c) where T : dfControl
	{
		c.IsVisible = false;
		return c;
	}

	// the inspector's AutoLayout: the children flow in rows (the shop, lists of friends; the booster bar keeps one)
	static T Flow<T>(T c) where T : dfControl
	{
		c.AutoLayout = true;
		return c;
	}

	static dfButton Button(Component parent, string name, string text, float x, float y, float w, float h)
	{
		dfButton b = Ui<dfButton>(parent, name, x, y, w, h);
		b.Text = text;
		return b;
	}

	// Each public field of the type gets make(its name), unless that is null.
	static void Fill(Component target, Type type, Func<string, object> make)
	{
		foreach (System.Reflection.FieldInfo f in target.GetType().GetFields()) {
			object value = f.FieldType == type ? make(f.Name) : null;
			if (value != null) {
				f.SetValue(target, value);
			}
		}
	}

	// Buttons from (name, text) pairs, perRow a row, each w x h with a step of dx, dy from x, y.
	static void Buttons(Component parent, string[] pairs, int perRow, float x, float y, float dx, float dy, float w, float h)
	{
		for (int i = 0; i < pairs.Length / 2; i++) {
			Button(parent, pairs[2 * i], pairs[2 * i + 1], x + (i % perRow) * dx, y + (i / perRow) * dy, w, h);
		}
	}

	static dfLabel Label(Component parent, string name, string text, float x, float y, float w, float h)
	{
		dfLabel l = Ui<dfLabel>(parent, name, x, y, w, h);
		l.Text = text;
		return l;
	}

	static dfSprite Sprite(Component parent, string name)
	{
		return Ui<dfSprite>(parent, name, 0, 0, 64, 64);
	}

	static dfCheckbox Checkbox(Component parent, string name, float x, float y)
	{
		return Ui<dfCheckbox>(parent, name, x, y, 200, 30);
	}

	// A UI prefab (for AddPrefab): a root control, kept out of the scene.
	static T UiAsset<T>(string name, float w, float h) where T : dfControl
	{
		GameObject go = new GameObject(name);
		T c = go.AddComponent<T>();
		c.Size = new Vector2(w, h) * SCALE;
		return c;
	}
}
