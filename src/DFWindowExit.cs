/*
 * Runs a modal exit confirmation window. Show plays a click, darkens the background through the
 * map events, disables map input, pushes the panel as modal and fades it in. Hide undoes these,
 * but the modal is popped and the map re-enabled only when its fade-out completes. Yes quits
 * through the menu controller, while No, Close and Escape only hide the window.
 */
using UnityEngine;

public class DFWindowExit : MonoBehaviour
{
    const string ButtonYes = "ButtonYes";
    const string ButtonNo = "ButtonNo";
    const string ButtonClose = "ButtonClose";
    
    dfPanel m_panel;
    /// <summary>
    /// True from the start of Hide until its fade-out completes.
    /// </summary>
    bool m_isHiding;
    
    MapController m_mapController;
    
    void Start() 
    {
        m_panel = GetComponent<dfPanel>();
        m_panel.Hide();
    }
    
    public void OnKeyEscape()
    {
        Hide();
    }
    
    public void  OnClick(dfControl control, dfMouseEventArgs mouseEvent) 
    {
        switch(mouseEvent.Source.name) 
        {
        case ButtonYes:
            Hide();            
            ExitApp();
            break;
        
        case ButtonNo:
        case ButtonClose:
            Hide();
            break;
        }
    }
    
    public void SetMapController(MapController mapController)
    {
        m_mapController = mapController;
    }

    public void Show()
    {
        // Returns if the window is already shown and not fading out; a window that is mid-hide can
        // be shown again.
        if (!m_isHiding && m_panel.IsVisible) return;
        
        CommonSpace.instance.audioSound.Click();
        
        //DialogBg
        m_mapController.mapEvents.ShowDialogBg(true);
        
        if (m_mapController != null) m_mapController.EnableMap(false);
        
        LeanTween.cancel(m_panel.gameObject);
        // The modal is pushed here (unless an interrupted hide left it on the stack) and popped only
        // after the hide fade completes.
        if (!m_isHiding) dfGUIManager.PushModal(m_panel);
        m_isHiding = false;
        m_panel.Opacity = 0f;
        m_panel.Show();
        LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1f, 0.5f).setOnUpdateParam(m_panel);
    }
    
    public void Hide()
    {
        // Ignored when the window is already hidden.
        if (!m_panel.IsVisible) return;
        
        //DialogBg
        m_mapController.mapEvents.ShowDialogBg(false);
        
        CommonSpace.instance.audioSound.Click();
        
        m_isHiding = true;
        LeanTween.cancel(m_panel.gameObject);
        LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, 0.5f).setOnUpdateParam(m_panel).setOnComplete((x => {
            
            dfGUIManager.PopModal();
            m_panel.Hide();
            
            if (m_mapController != null) { m_mapController.EnableMap(true); }
            m_isHiding = false;
        }));
    }
    
    
    void ExitApp()
    {
        MenuController.instance.Quit();
    }
}
