// Stand-in for Daikon Forge GUI (dfGUI, UI library): event argument types and the event category
// attribute used by src/dfEvents.cs.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public class dfEventCategoryAttribute : Attribute
{
	public string Category { get; private set; }
	public dfEventCategoryAttribute(string category) { Category = category; }
}

public class dfControlEventArgs
{
	public dfControl Source { get; internal set; }
	public bool Used { get; private set; }
	internal dfControlEventArgs(dfControl source) { Source = source; }
	public void Use() { Used = true; }
}

public class dfMouseEventArgs : dfControlEventArgs
{
	public dfMouseEventArgs(dfControl source) : base(source) { }
}

public class dfKeyEventArgs : dfControlEventArgs
{
	public KeyCode KeyCode { get; set; }
	public dfKeyEventArgs(dfControl source, KeyCode key) : base(source) { KeyCode = key; }
}

public class dfFocusEventArgs : dfControlEventArgs
{
	internal dfFocusEventArgs(dfControl source) : base(source) { }
}

public class dfDragEventArgs : dfControlEventArgs
{
	internal dfDragEventArgs(dfControl source) : base(source) { }
}

public class dfTouchEventArgs : dfMouseEventArgs
{
	internal dfTouchEventArgs(dfControl source) : base(source) { }
}

public class dfTouchInfo { }

/// <summary>
/// dfRenderData has no members in this stub; dfGUI's carries the vertex, triangle and UV lists a
/// control renders.
/// </summary>
public class dfRenderData { }

public class dfList<T> : System.Collections.Generic.List<T> { }
