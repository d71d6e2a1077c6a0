using System;

/// <summary>
/// Offers three ways to add a child: by generic type, by runtime Type, or as an existing instance.
/// AddPrefab adds from a prefab.
/// </summary>
public interface IDFControlHost
{
	/// <summary>
	/// Add a new control of type T to the control and return a
	/// reference to the new object
	/// </summary>
	/// <typeparam name="T">The type that will be created and added to the host control</typeparam>
	T AddControl<T>() where T : dfControl;
	
	/// <summary>
	/// Adds a control of a specified type to the host control and returns a
	/// reference to the new object
	/// </summary>
	/// <param name="controlType">The type of control to create and add</param>
	dfControl AddControl( Type controlType );
	
	/// <summary>
	/// Adds an instance of a control to the host control
	/// </summary>
	/// <param name="child">The control to add to the host</param>
	void AddControl( dfControl child );
	
	/// <summary>
	/// Adds a control to the host that is loaded from the specified prefab
	/// </summary>
	/// <param name="prefab">The prefab to load and add to the control</param>
	dfControl AddPrefab( UnityEngine.GameObject prefab );
	
}
