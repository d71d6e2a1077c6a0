using UnityEngine;

/// <summary>
/// Called when the selection moves back to the default selected control
/// </summary>
[dfEventCategory( "Focus" )]
public delegate void FocusEventHandler( dfControl control, dfFocusEventArgs args );

/// <summary>
/// Called when the specified control triggers a FocusGained or FocusLost event
/// </summary>
[dfEventCategory( "General" )]
public delegate void ControlCallbackHandler( dfControl control );

/// <summary>
/// Called when the value of a control property changes
/// </summary>
[dfEventCategory( "Properties" )]
public delegate void ValueChangedEventHandler<T>( object sender, T value );

/// <summary>
/// Called when the value of a control property changes
/// </summary>
[dfEventCategory( "Properties" )]
public delegate void PropertyChangedEventHandler<T>( dfControl control, T value );

/// <summary>
/// Called when a child control is added or removed from a container
/// </summary>
[dfEventCategory( "Child Controls" )]
public delegate void ChildControlEventHandler( dfControl container, dfControl child );

/// <summary>
/// Called when an object is dragged over a control
/// 
/// Defined each of the event args in the order in which they are called:
/// 
///   dragStart()     = Called each time the user successfully picks up a control to begin
///                     a drag operation. If a control takes ownership of the current drag
///                     it should call args.Use() to ensure that other controls do not 
///                     accidentally acquire it
///   
///   dragEnter()     = Called on the control the first time the currently picked up item comes 
///                     within the control's bounds while dragging
///   
///   dragOver()      = Called on the control the continuously as long as the control has 
///                     been given the drag event and remains there
///   
///   dragLeave()     = Called on the drag target when the user has moved the dragged item
///                     over a new control that wants the drag event
///   
///   dragEnd()       = Called once for the user drags the item, either to finish or cancel the drag operation 
///                     (including if the user presses the ESC key)
/// </summary>
[dfEventCategory( "Drag and Drop" )]
public delegate void DragEventHandler( dfControl control, dfDragEventArgs dragEvent );

/// <summary>
/// Called when a key is pressed and the control has focus
/// </summary>
[dfEventCategory( "Keyboard Input" )]
public delegate void KeyPressHandler( dfControl control, dfKeyEventArgs keyEvent );

/// <summary>
/// Called when a mouse event occurs within the control's bounds
/// </summary>
[dfEventCategory( "Mouse Input" )]
public delegate void MouseEventHandler( dfControl control, dfMouseEventArgs mouseEvent );
/// <summary>
/// Called when a touch event occurs within the control's bounds
/// </summary>
[dfEventCategory( "Mouse Input" )]
public delegate void ControlMultiTouchEventHandler( dfControl control, dfTouchEventArgs touchData);

/// <summary>
/// Called when an animation related event occurs
/// </summary>
[dfEventCategory( "Animation Events" )]
public delegate void TweenNotification( dfTweenPlayableBase sender );
