// Stand-in for Daikon Forge GUI (dfGUI, UI library): dfGUIManager (the UI root: modal stack, render
// camera, virtual screen size) and dfInputManager (control under the mouse, keys to the focused control).
using System.Collections.Generic;
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
	static readonly Stack<dfControl> s_modalStack = new Stack<dfControl>();
	internal static dfGUIManager s_last;
	internal static dfControl s_activeControl;

	Camera m_renderCamera;
	int m_fixedHeight = 800;

	public Camera RenderCamera
	{
		get
		{
			if (m_renderCamera == null) m_renderCamera = GetComponentInChildren<Camera>();
			if (m_renderCamera == null) m_renderCamera = Camera.main;
			return m_renderCamera;
		}
		set { m_renderCamera = value; }
	}

	public int FixedHeight { get { return m_fixedHeight; } set { m_fixedHeight = value; } }

	void Awake()
	{
		s_last = this;
		if (GetComponent<dfInputManager>() == null) gameObject.AddComponent<dfInputManager>();
	}

	// The virtual screen: FixedHeight tall, as wide as the screen's aspect gives.
	public Vector2 GetScreenSize()
	{
		float aspect = (float)Screen.width / Screen.height;
		return new Vector2(m_fixedHeight * aspect, m_fixedHeight);
	}

	public float PixelsToUnits() { return 2f / m_fixedHeight; }

	public static void PushModal(dfControl control) { s_modalStack.Push(control); }

	public static void PopModal()
	{
		if (s_modalStack.Count > 0) s_modalStack.Pop();
	}

	public static dfControl GetModalControl()
	{
		while (s_modalStack.Count > 0 && s_modalStack.Peek() == null) s_modalStack.Pop(); // destroyed with its scene
		return s_modalStack.Count > 0 ? s_modalStack.Peek() : null;
	}
}

public class dfInputManager : MonoBehaviour
{
	internal static dfControl s_controlUnderMouse;

	// Set while a click is delivered; nothing is under the mouse otherwise (nothing is drawn).
	public static dfControl ControlUnderMouse { get { return s_controlUnderMouse; } }

	// Keys go to the focused control (dfGUIManager's active control), bubbling up as KeyUp.
	void Update()
	{
		dfControl focused = dfGUIManager.s_activeControl;
		if (focused == null || !focused.IsVisible) return;
		if (Input.GetKeyUp(KeyCode.Return)) focused.OnKeyUp(new dfKeyEventArgs(focused, KeyCode.Return));
	}
}
