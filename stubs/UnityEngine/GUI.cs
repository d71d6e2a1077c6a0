// Stand-in for UnityEngine (engine): immediate-mode GUI. Records drawn texts into Engine.guiTexts; a Button/Toggle/SelectionGrid
// item whose text Engine.PressGui named answers pressed at the next OnGUI. Layout and drawing are no-ops.
using System;

namespace UnityEngine
{
	public class ExitGUIException : Exception { }

	public sealed class Event
	{
		public static Event current { get; set; }
		/// <summary>
		/// Does nothing here, unlike Unity, where Use marks the event as used so that later
		/// controls ignore it.
		/// </summary>
		public void Use() { }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		internal static GUIContent Of(string s) { return new GUIContent(s ?? ""); }
		internal static GUIContent Of(Texture t) { return new GUIContent(t); }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		internal string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), onHover = new GUIStyleState();
		public RectOffset padding = new RectOffset();
		public TextAnchor alignment;
		public int fontSize;
		public FontStyle fontStyle;

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			normal = Copy(other.normal); hover = Copy(other.hover); onHover = Copy(other.onHover);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle;
		}
		static GUIStyleState Copy(GUIStyleState s) { GUIStyleState c = new GUIStyleState(); c.background = s.background; c.textColor = s.textColor; return c; }

		float CharW { get { return (fontSize > 0 ? fontSize : 13) * 0.6f; } }
		float LineH { get { return (fontSize > 0 ? fontSize : 13) * 1.3f; } }

		// no word wrap: one line
		public float CalcHeight(GUIContent content, float width) { return LineH + padding.vertical; }
		/// <summary>
		/// Estimates the width from the character count at 0.6 of the font size (13 when unset),
		/// plus horizontal padding, with min equal to max; Unity measures the glyphs instead. For
		/// example, "abc" at the default size gives 3 × 7.8 = 23.4 plus padding.
		/// </summary>
		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			string t = content != null ? content.text ?? "" : "";
			minWidth = maxWidth = t.Length * CharW + padding.horizontal;
		}
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle box = Named("box"), button = Named("button"), label = Named("label");

		static GUIStyle Named(string n) { GUIStyle s = new GUIStyle(); s.name = n; return s; }

		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in new GUIStyle[] { box, button, label })
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return Named(styleName);
		}
	}

	// layout is a no-op, so an option keeps nothing
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_default, s_skin;
		public static GUISkin skin { get { return s_skin ?? (s_default ?? (s_default = new GUISkin())); } set { s_skin = value; } }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool changed { get; set; }
		public static bool enabled { get; set; } = true;

		internal static void BeginOnGUI()
		{
			s_skin = null;
			matrix = Matrix4x4.identity;
			enabled = true;
			changed = false;
		}

		internal static void Draw(GUIContent c) { if (c != null) Engine.RecordGuiText(string.IsNullOrEmpty(c.text) && c.image != null ? c.image.name : c.text); }
		internal static bool Pressed(GUIContent c)
		{
			if (c == null) return false;
			bool p = Engine.ConsumeGuiPress(c.text) || (string.IsNullOrEmpty(c.text) && c.image != null && Engine.ConsumeGuiPress(c.image.name));
			if (p) changed = true;
			return p;
		}
		internal static bool DoButton(GUIContent c) { Draw(c); return Pressed(c); }
		internal static bool DoToggle(bool value, GUIContent c) { Draw(c); return Pressed(c) ? !value : value; }
		internal static int DoGrid(int selected, GUIContent[] items)
		{
			int result = selected;
			if (items == null) return result;
			foreach (GUIContent c in items) Draw(c);
			for (int i = 0; i < items.Length; i++) if (Pressed(items[i])) { result = i; break; }
			return result;
		}
		internal static GUIContent[] Contents(string[] items) { return items == null ? null : Array.ConvertAll(items, GUIContent.Of); }
		internal static GUIContent[] Contents(Texture[] items) { return items == null ? null : Array.ConvertAll(items, GUIContent.Of); }

		public static void Label(Rect position, string text) { Draw(GUIContent.Of(text)); }
		public static void Label(Rect position, Texture image) { }
		public static void Label(Rect position, GUIContent content) { Draw(content); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw(GUIContent.Of(text)); }

		public static void Box(Rect position, string text) { Draw(GUIContent.Of(text)); }
		public static void Box(Rect position, string text, GUIStyle style) { Draw(GUIContent.Of(text)); }

		public static bool Button(Rect position, string text) { return DoButton(GUIContent.Of(text)); }
		public static bool Button(Rect position, Texture image) { return DoButton(GUIContent.Of(image)); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(content); }

		public static bool Toggle(Rect position, bool value, string text) { return DoToggle(value, GUIContent.Of(text)); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return DoToggle(value, GUIContent.Of(text)); }

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return DoGrid(selected, Contents(texts)); }
		public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount) { return DoGrid(selected, Contents(images)); }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) { return DoGrid(selected, content); }

		public static string TextField(Rect position, string text) { return DoText(text); }
		internal static string DoText(string text) { text = Engine.ConsumeGuiType(text); Draw(GUIContent.Of(text)); return text; }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
		/// <summary>
		/// The scroll position comes back unchanged, since nothing here ever moves it, unlike
		/// Unity, where dragging or the wheel can.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void EndScrollView(bool handleScrollWheel) { }

		static Rect DoWindow(int id, Rect rect, WindowFunction func, GUIContent title)
		{
			Draw(title);
			if (func != null) func(id);
			return rect;
		}
		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { return DoWindow(id, clientRect, func, GUIContent.Of(text)); }

		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float h) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxHeight(float h) { return new GUILayoutOption(); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw(GUIContent.Of(text)); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Draw(GUIContent.Of(text)); }

		public static void Box(string text, params GUILayoutOption[] options) { GUI.Draw(GUIContent.Of(text)); }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(GUIContent.Of(text)); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return GUI.DoButton(GUIContent.Of(image)); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.DoButton(content); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.DoToggle(value, GUIContent.Of(text)); }

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.DoGrid(selected, GUI.Contents(texts)); }
		public static int SelectionGrid(int selected, GUIContent[] content, int xCount, params GUILayoutOption[] options) { return GUI.DoGrid(selected, content); }
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoGrid(selected, GUI.Contents(texts)); }

		public static string TextArea(string text, params GUILayoutOption[] options) { return GUI.DoText(text); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return Engine.ConsumeGuiType(password); }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public static class GUILayoutUtility
	{
		/// <summary>
		/// Always the fixed rect (0, 0, 1, 1), unlike Unity, which gives the rect of the last
		/// layout control.
		/// </summary>
		public static Rect GetLastRect() { return new Rect(0, 0, 1, 1); }
	}

	public static class GUIUtility
	{
		public static void ExitGUI() { throw new ExitGUIException(); }
		/// <summary>
		/// Returns the point unchanged and ignores GUI.matrix, unlike Unity, which maps it through
		/// the inverse GUI matrix and the current group offsets.
		/// </summary>
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return screenPoint; }
	}
}
