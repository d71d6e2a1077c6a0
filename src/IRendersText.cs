using UnityEngine;

/// <summary>
/// Denotes a control that renders text sprites that need to know
/// when the underlying font texture is changed, etc.
/// </summary>
public interface IRendersText
{

    /// <summary>
    /// Invoked when an upstream component has changed the underlying
    /// font texture and it is available for use on text sprites
    /// </summary>
    void UpdateFontInfo();

}
