/*
 * Maps a fixed 480-unit logical width onto the device screen through a lazily created singleton;
 * the logical height follows from the screen's aspect ratio.
 */
using UnityEngine;

public class ScreenSettings {
	
	public const float SCREEN_WIDTH = 480;

	public static float width {
		get {
			return SCREEN_WIDTH;
		}
	}
	
	private static float SCREEN_HEIGHT = 800;
	
	/// <summary>
	/// Returns 800 until the instance is first created, because Init rewrites the backing field.
	/// </summary>
	public static float height {
		get {
			return SCREEN_HEIGHT;
		}
	}
	
	private static ScreenSettings s_instance;
	
	public static ScreenSettings instance {
		get {
			if(s_instance == null) {
				s_instance = new ScreenSettings();
			}
			return s_instance;
		}
	}
	
	private bool m_initialized = false;
	private float m_factor = 1.0f;
	
	/// <summary>
	/// Prevents a default instance of the <see cref="ScreenSettings"/> class from being created.
	/// </summary>
	private ScreenSettings() {
		Init();
	}
	
	public void Init() {
		if(!m_initialized) {
			m_initialized = true;
			
			// Example: a 1080x1920 screen gives factor 2.25 and logical height about 853.3.
			m_factor = Screen.width / SCREEN_WIDTH;			
			SCREEN_HEIGHT = Screen.height / m_factor;
		}
	}
	
	public void SetGuiMatrix() {		
		GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3(m_factor, m_factor, 1.0f)); 		
	}

	public float factor {
		get { return m_factor; }
	}
}
