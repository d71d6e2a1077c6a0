using UnityEngine;

/// <summary>
/// Denotes an adapter that the GUIManager uses to communicate with the underlying input
/// system. This is currently provided as a way to support NGUI.
/// </summary>
public interface IInputAdapter
{
	
	/// <summary>
	/// Gets a value indicating whether the specified key was pressed
	/// </summary>
	bool GetKeyDown( KeyCode key );
	
	/// <summary>
	/// Gets a value indicating whether the specified key was released
	/// </summary>
	bool GetKeyUp( KeyCode key );
	
	/// <summary>
	/// Gets the current value for the specified input axis
	/// </summary>
	float GetAxis( string axisName );
	
	/// <summary>
	/// Gets the current screen position of the mouse cursor
	/// </summary>
	Vector2 GetMousePosition();
	
	/// <summary>
	/// Gets a value indicating whether the specified mouse button is currently pressed
	/// </summary>
	bool GetMouseButton( int button );
	
	/// <summary>
	/// Gets a value indicating whether the specified mouse button was pressed this frame
	/// </summary>
	bool GetMouseButtonDown( int button );
	
	/// <summary>
	/// Gets a value indicating whether the specified mouse button was released this frame
	/// </summary>
	bool GetMouseButtonUp( int button );
	
}
