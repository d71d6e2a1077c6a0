// Stand-in for Daikon Forge GUI (dfGUI, UI library): dfControl, the base of every control.
// The control tree is the transform tree: Parent is the dfControl on the parent transform, Controls
// the dfControls on the child transforms, in their order. Nothing is drawn; visual values are kept as set.
// Events bubble as in dfGUI: Click and KeyUp go to the control, then to each parent, raising the
// event and "signalling" the method of that name (by reflection) on the components, until the args
// are Used. MouseDown and MouseUp are never raised: no pointer reaches an undrawn control.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum dfPivotPoint { TopLeft = 0, MiddleCenter = 4 }

public abstract class dfControl : MonoBehaviour, IDFControlHost
{
	public int zindex = -1;

	internal bool m_isVisible = true;
	bool m_autoLayout;
	bool m_isEnabled = true;
	bool m_isInteractive = true;
	object m_tag;
	Vector3 m_relativePosition;
	Vector2 m_size = new Vector2(100f, 30f);
	float m_opacity = 1f;
	Color m_color = Color.white;
	dfPivotPoint m_pivot = dfPivotPoint.TopLeft;

	public event MouseEventHandler Click;
	public event MouseEventHandler MouseDown;
	public event MouseEventHandler MouseUp;
	public event KeyPressHandler KeyUp;
	public event PropertyChangedEventHandler<bool> IsVisibleChanged;

	// ------------------------------------------------------------------ tree

	public dfControl Parent
	{
		get { return transform.parent != null ? transform.parent.GetComponent<dfControl>() : null; }
	}

	[NonSerialized] ControlList m_controls;

	public IList<dfControl> Controls
	{
		get
		{
			if (m_controls == null) m_controls = new ControlList(transform);
			m_controls.Follow();
			return m_controls;
		}
	}

	// dfGUI's own list of the children: read again from the transform's children when they changed.
	// As in dfGUI, setting an index puts that child there (it may stand in its old slot too until that
	// one is set), and the transform's children take the list's order.
	sealed class ControlList : Collection<dfControl>
	{
		readonly Transform m_transform;
		readonly List<Transform> m_seen = new List<Transform>();

		public ControlList(Transform transform) { m_transform = transform; }

		public void Follow()
		{
			if (m_seen.SequenceEqual(m_transform.m_children)) return;
			Items.Clear();
			foreach (Transform t in m_transform.m_children) {
				dfControl c = t.GetComponent<dfControl>();
				if (c != null) Items.Add(c);
			}
			Seen();
		}

		protected override void SetItem(int index, dfControl item)
		{
			base.SetItem(index, item);
			List<Transform> children = m_transform.m_children;
			int n = 0;
			foreach (dfControl c in Items) {
				int at = children.IndexOf(c.transform);
				if (at >= n) {
					children.RemoveAt(at);
					children.Insert(n++, c.transform);
				}
			}
			Seen();
		}

		void Seen()
		{
			m_seen.Clear();
			m_seen.AddRange(m_transform.m_children);
		}
	}

	public object Tag { get { return m_tag; } set { m_tag = value; } }

	public dfGUIManager GUIManager
	{
		get
		{
			for (Transform t = transform; t != null; t = t.parent) {
				dfGUIManager m = t.GetComponent<dfGUIManager>();
				if (m != null) return m;
			}
			return dfGUIManager.s_last;
		}
	}

	public T AddControl<T>() where T : dfControl
	{
		return (T)AddControl(typeof(T));
	}

	public dfControl AddControl(Type controlType)
	{
		GameObject go = new GameObject(controlType.Name);
		go.layer = gameObject.layer;
		go.transform.parent = transform;
		dfControl child = (dfControl)go.AddComponent(controlType);
		AddControl(child);
		return child;
	}

	public void AddControl(dfControl child)
	{
		if (child.transform.parent != transform) child.transform.parent = transform;
		bool taken = false;
		foreach (dfControl c in Controls)
			if (c != child && c.zindex == child.zindex) taken = true;
		if (child.zindex == -1 || taken) child.zindex = MaxChildZOrder(child) + 1;
	}

	public dfControl AddPrefab(GameObject prefab)
	{
		if (prefab.GetComponent<dfControl>() == null) throw new InvalidCastException();
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.layer = gameObject.layer;
		dfControl control = go.GetComponent<dfControl>();
		AddControl(control);
		return control;
	}

	public void RemoveControl(dfControl child)
	{
		if (child.transform.parent == transform) child.transform.parent = null;
	}

	public bool Contains(dfControl child)
	{
		if (child == null) return false;
		for (Transform t = child.transform; t != null; t = t.parent)
			if (t == transform) return true;
		return false;
	}

	public dfControl Find(string Name) { return FindIn(this, Name, typeof(dfControl)); }
	public T Find<T>(string Name) where T : dfControl { return (T)FindIn(this, Name, typeof(T)); }

	// dfGUI order: the control itself, its children, then each child's subtree.
	static dfControl FindIn(dfControl c, string name, Type type)
	{
		if (c.name == name && type.IsInstanceOfType(c)) return c;
		IList<dfControl> children = c.Controls;
		foreach (dfControl child in children)
			if (child.name == name && type.IsInstanceOfType(child)) return child;
		foreach (dfControl child in children) {
			dfControl r = FindIn(child, name, type);
			if (r != null) return r;
		}
		return null;
	}

	int MaxChildZOrder(dfControl except)
	{
		int max = -1;
		foreach (dfControl c in Controls)
			if (c != except && c.zindex > max) max = c.zindex;
		return max;
	}

	// ------------------------------------------------------------------ visibility

	public bool IsVisible
	{
		get
		{
			dfControl p = Parent;
			return m_isVisible && (p == null || p.IsVisible);
		}
		set
		{
			if (value == m_isVisible) return;
			bool before = IsVisible;
			m_isVisible = value;
			bool now = IsVisible;
			if (now != before) RaiseIsVisibleChanged(now);
		}
	}

	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }

	// Raised on every control whose effective visibility changed: this one, then the descendants
	// whose own flag is set (a hidden child stays hidden, so nothing changes below it).
	void RaiseIsVisibleChanged(bool value)
	{
		Signal(gameObject, "OnIsVisibleChanged", new object[] { this, value });
		if (IsVisibleChanged != null) IsVisibleChanged(this, value);
		if (IsVisible != value) return; // changed again by a handler; that change notified the subtree
		foreach (dfControl c in Controls)
			if (c.m_isVisible) c.RaiseIsVisibleChanged(value);
	}

	public bool IsEnabled { get { return m_isEnabled; } set { m_isEnabled = value; } }
	public void Disable() { m_isEnabled = false; }
	public bool IsInteractive { get { return m_isInteractive; } set { m_isInteractive = value; } }

	public void Focus() { dfGUIManager.s_activeControl = this; }

	// ------------------------------------------------------------------ input

	public void DoClick()
	{
		dfControl prev = dfInputManager.s_controlUnderMouse;
		dfInputManager.s_controlUnderMouse = this;
		try {
			OnClick(new dfMouseEventArgs(this));
		} finally {
			dfInputManager.s_controlUnderMouse = prev;
		}
	}

	protected internal virtual void OnClick(dfMouseEventArgs args)
	{
		for (dfControl c = this; c != null && !args.Used; c = c.Parent) {
			if (c.Click != null) c.Click(c, args);
			Signal(c.gameObject, "OnClick", new object[] { c, args });
		}
	}

	protected internal virtual void OnKeyUp(dfKeyEventArgs args)
	{
		for (dfControl c = this; c != null && !args.Used; c = c.Parent) {
			if (c.KeyUp != null) c.KeyUp(c, args);
			Signal(c.gameObject, "OnKeyUp", new object[] { c, args });
		}
	}

	// Calls `eventName` on this control's components, then on each parent's, with the same args.
	protected internal void SignalHierarchy(string eventName, params object[] args)
	{
		for (dfControl c = this; c != null; c = c.Parent) Signal(c.gameObject, eventName, args);
	}

	// dfGUI's Signal: the method of that name (public or not) on every enabled component of
	// `target` whose parameters take `args`, or that takes none.
	internal static void Signal(GameObject target, string eventName, object[] args)
	{
		if (!target.activeInHierarchy) return;
		foreach (Component c in target.m_components.ToArray()) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_destroyed || !mb.enabled) continue;
			MethodInfo m = FindMethod(mb.GetType(), eventName, args);
			if (m == null) continue;
			try {
				m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	static MethodInfo FindMethod(Type type, string name, object[] args)
	{
		MethodInfo noArgs = null;
		foreach (MethodInfo m in Engine.Methods(type, name)) {
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) {
				if (noArgs == null) noArgs = m;
				continue;
			}
			if (ps.Length != args.Length) continue;
			bool ok = true;
			for (int i = 0; i < ps.Length && ok; i++) {
				Type pt = ps[i].ParameterType;
				ok = args[i] == null ? !pt.IsValueType : pt.IsInstanceOfType(args[i]);
			}
			if (ok) return m;
		}
		return noArgs;
	}

	// ------------------------------------------------------------------ layout (kept, not drawn)

	public Vector3 RelativePosition
	{
		get { return m_relativePosition; }
		set
		{
			m_relativePosition = value;
			// place the transform as dfGUI does (top-left pivot), so world/viewport points follow
			dfGUIManager m = GUIManager;
			float p2u = m != null ? m.PixelsToUnits() : 2f / 800f;
			Vector3 local = new Vector3(value.x, -value.y, 0f);
			if (Parent == null && m != null && transform.parent == m.transform) {
				Vector2 screen = m.GetScreenSize();
				local += new Vector3(-screen.x * 0.5f, screen.y * 0.5f, 0f);
			}
			transform.localPosition = local * p2u;
		}
	}

	public Vector3 Position
	{
		get { return new Vector3(m_relativePosition.x, -m_relativePosition.y, m_relativePosition.z); }
		set { RelativePosition = new Vector3(value.x, -value.y, value.z); }
	}

	public Vector3 GetAbsolutePosition()
	{
		Vector3 pos = Vector3.zero;
		for (dfControl c = this; c != null; c = c.Parent) pos += c.m_relativePosition;
		return pos;
	}

	public Vector2 Size { get { return m_size; } set { m_size = value; } }
	public float Width { get { return m_size.x; } set { m_size = new Vector2(value, m_size.y); } }
	public float Height { get { return m_size.y; } set { m_size = new Vector2(m_size.x, value); } }
	public float Opacity { get { return m_opacity; } set { m_opacity = value; } }
	public Color Color { get { return m_color; } set { m_color = value; } }
	public dfPivotPoint Pivot { get { return m_pivot; } set { m_pivot = value; } }

	public int ZOrder { get { return zindex; } set { zindex = value; } }

	public void BringToFront()
	{
		dfControl p = Parent;
		if (p != null) zindex = p.MaxChildZOrder(this) + 1;
	}

	public void SendToBack()
	{
		dfControl p = Parent;
		if (p == null) return;
		foreach (dfControl c in p.Controls)
			if (c != this && c.zindex >= 0) c.zindex++;
		zindex = 0;
	}

	public void Invalidate() { }
	public void SuspendLayout() { }
	public void ResumeLayout() { ResetLayout(); }

	// The scene's flow layout (AutoLayout of a dfScrollPanel or dfPanel): the visible children go left to
	// right in Controls order, FlowPadding around each, on a new row where the width is used up (unless a
	// scroll panel keeps one row), less the scroll panel's scroll position.
	public bool AutoLayout { get { return m_autoLayout; } set { m_autoLayout = value; } }

	public void ResetLayout()
	{
		if (!m_autoLayout) return;
		dfScrollPanel scroll = this as dfScrollPanel;
		RectOffset pad = scroll != null ? scroll.FlowPadding : new RectOffset();
		Vector2 from = scroll != null ? scroll.ScrollPosition : Vector2.zero;
		float x = 0, y = 0, rowHeight = 0;
		foreach (dfControl c in Controls) {
			if (!c.m_isVisible) continue;
			if (x > 0 && x + c.Width + pad.horizontal > Width && (scroll == null || scroll.WrapLayout)) {
				x = 0;
				y += rowHeight;
				rowHeight = 0;
			}
			c.RelativePosition = new Vector3(x + pad.left - from.x, y + pad.top - from.y);
			x += c.Width + pad.horizontal;
			rowHeight = Mathf.Max(rowHeight, c.Height + pad.top + pad.bottom);
		}
	}
}
