using UnityEngine;
using System.Linq;

/// <summary>
/// Tiles are reused: the panel sets the index, then passes the matching list item to display.
/// </summary>
public interface IDFVirtualScrollingTile
{

    /// <summary>
    /// This property is set by the ScrollPanel so that the tile
    /// knows which item from the list it is supposed to display
    /// </summary>
    int VirtualScrollItemIndex { get; set; }

    /// <summary>
    /// When the ScrollPanel finds a viable candidate for displaying
    /// a new item in view it will call this method. The tile must then
    /// update itself to display the new list item.
    /// </summary>
    /// <param name="backingListItem">The item from the backing list that must be displayed</param>
    void OnScrollPanelItemVirtualize( object backingListItem );

    /// <summary>
    /// Returns a reference to itself as a dfPanel control
    /// </summary>
    /// <returns></returns>
    dfPanel GetDfPanel();
    
}
