using UnityEngine;

/// <summary>
/// Denotes a Control that is capable of rendering multiple dfRenderData objects
/// during the Render() stage
/// </summary>
public interface IDFMultiRender
{

    /// <summary>
    /// Returns a list of RenderData objects that make up the current Control.
    /// </summary>
    /// <returns>Returns a list of RenderData objects</returns>
    dfList<dfRenderData> RenderMultiple();

}
