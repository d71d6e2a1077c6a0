/*
 * Turns a press-and-hold on the control it is attached to into a request to show the shared
 * DFToolTip for m_toolTipType. Start makes the control interactive and subscribes to its mouse
 * events. Holding past WAIT_DURATION, or releasing, calls ShowToolTip, which fetches the tooltip
 * from MenuController once and calls Show with this control.
 */
using UnityEngine;

public class DFToolTipHandler : MonoBehaviour 
{
	public const float WAIT_DURATION = 1f;

	public ToolTipType m_toolTipType;

	private dfControl m_control;
	private float m_timeAtButtonDown;
	private bool m_isPressed = false;
	private DFToolTip m_toolTip;

	private void Start () 
	{
        m_control = GetComponent<dfControl>();     
		if (m_control != null)
        {
            m_control.IsInteractive = true;
			m_control.MouseDown += OnMouseDown;	
			m_control.MouseUp += OnMouseUp;	
        }
	}
	
	private void Update () 
	{
		if(m_isPressed)
		{
			// m_isPressed stays set until mouse up, so once the one-second wait passes,
			// ShowToolTip is called again on every frame until release.
			if(Time.time - m_timeAtButtonDown > WAIT_DURATION)
			{
				ShowToolTip();
			}
		}
    }

	private void ShowToolTip()
	{
		if(!IsInside()) return;

        // The DFToolTip reference is resolved on first use and then reused.
        if(m_toolTip == null)
			m_toolTip = MenuController.instance.dfToolTip.GetComponent<DFToolTip>();
        
		m_toolTip.Show(m_toolTipType, m_control);
    }

	private void OnMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
	{
		m_timeAtButtonDown = Time.time;
		m_isPressed = true;
	}

	private void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if(m_isPressed)
		{
			m_isPressed = false;
			ShowToolTip();
		}
	}


	private bool IsInside()
	{
		return false;
	}
}
