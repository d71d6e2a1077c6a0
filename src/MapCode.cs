/*
 * Builds a numeric keypad on a dfPanel the first time OnIsVisibleChanged reports its own panel,
 * replacing the panel's children with twelve generated buttons. A click plays a bounce, then
 * appends a digit, clears the code on C, or clears and hides the panel on X. Each case raises
 * CodeChanged with the code and the panel's visibility.
 */
using UnityEngine;

public class MapCode : MonoBehaviour {
	
	public delegate void CodeChangedEventHandler(MapCode mapCode, string code, bool isVisible);
	public event CodeChangedEventHandler CodeChanged;

	private bool m_isInitialized;
	
	private string m_code = string.Empty;
	
	private void Start() {
		
	}
	
	public void OnIsVisibleChanged(dfControl control, bool value) {
		if (!m_isInitialized && control == GetComponent<dfPanel>()) {
			m_isInitialized = true;
			Init();
		}
	}
	
	private void Init() {
		
		var panel = GetComponent<dfPanel>();
		panel.SuspendLayout();
		
		for (int i = panel.Controls.Count - 1; i >= 0; i--) {
			var control = panel.Controls[i];
			Destroy(control.gameObject);
		}
		
		panel.Controls.Clear();
		
		var keys = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
		var pos = new Vector2(2, 2);
		int index = 0;
		
		foreach (var num in keys) {
			// The pre-increment makes every fourth button end its row, giving rows 0-3, 4-7 and 8,
			// 9, C, X.
			MakeButton(panel, num.ToString(), ref pos, ++index % 4 == 0);
		}
		
		MakeButton(panel, "C", ref pos, ++index % 4 == 0);
		MakeButton(panel, "X", ref pos, ++index % 4 == 0);
		
		panel.ResumeLayout();
		
	}
	
	private void MakeButton(dfPanel parent, string tag, ref Vector2 pos, bool isEndOfLine) {
		
		var btn = parent.AddControl<dfButton>() as dfButton;
		
		btn.Size = new Vector2(112, 96);
		btn.Atlas = parent.Atlas;
		btn.BackgroundSprite = "cs_button_gray_reg";
		btn.Click += OnButtonClick;
		btn.Tag = tag;
		btn.Text = tag;
		btn.TextScale = 2;
		
		btn.Pivot = dfPivotPoint.MiddleCenter;
		btn.RelativePosition = (Vector3)pos;
		
		if (isEndOfLine) {
			pos.x = 2;
			pos.y += 2 + btn.Size.y;
		}
		else {
			// Buttons are 112x96 with a 2-unit gap, so the second button sits at x=116 and the
			// second row at y=100.
			pos.x += 2 + btn.Size.x;
		}
		
		dfTweenVector2 tween = btn.gameObject.AddComponent<dfTweenVector2>();
		dfComponentMemberInfo info = new dfComponentMemberInfo();
		info.Component = btn;
		info.MemberName = "Size";
		
		tween.Target = info;
		// The tween shrinks Size from double back to normal over 0.3 s. BringToFront in the click
		// handler keeps the enlarged button drawn above its neighbours.
		tween.StartValue = btn.Size * 2;
		tween.EndValue = btn.Size;
		tween.TweenName = "Bounce";
		tween.LoopType = dfTweenLoopType.Once;
		tween.Length = 0.3f;
		
	}
	
	private void OnButtonClick(dfControl control, dfMouseEventArgs args) {
		
		control.BringToFront();
		control.GetComponent<dfTweenVector2>().Play();
		
		if (control.Tag.ToString() == "C") {
			Clear();
			OnCodeChanged();
		}
		else if (control.Tag.ToString() == "X") {
			Hide();
			OnCodeChanged();
		}
		else {
			m_code += control.Tag;
			OnCodeChanged();
		}
		
		args.Use();
		
	}
	
	protected internal virtual void OnCodeChanged() {
		if (CodeChanged != null) CodeChanged(this, m_code, GetComponent<dfPanel>().IsVisible);
	}
	
	public string code {
		get {
			return m_code;
		}
	}
	
	public void Clear() {
		m_code = string.Empty;
	}
	
	public void Hide() {
		Clear();
		GetComponent<dfPanel>().IsVisible = false;
	}
	
}
