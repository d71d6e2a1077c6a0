using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This interface allows alternative input sources for multi-touch devices to be 
/// implemented and used by the GUIManager. This may be required for certain platforms
/// or devices if the GUIManager is unable to automatically retrieve the needed information
/// from the Unity API
/// </summary>
public interface IDFTouchInputSource
{

    /// <summary>
    /// The number of currently active touches
    /// </summary>
    int TouchCount { get; }

    /// <summary>
    /// A list of dfTouchInfo objects which contain data about all active touches
    /// </summary>
    IList<dfTouchInfo> Touches { get; }

    /// <summary>
    /// Will be called each frame update
    /// </summary>
    void Update();

    /// <summary>
    /// Returns the dfTouchInfo object associated with the given index
    /// </summary>
    dfTouchInfo GetTouch(int index);

}
