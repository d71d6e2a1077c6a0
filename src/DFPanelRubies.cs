/*
 * Shows the ruby progress of a LevelsRubySystem as "free/6" on a label beside the panel, and holds
 * on to a Show call that arrives before Start has run.
 */
using UnityEngine;

public class DFPanelRubies : MonoBehaviour
{
    public const string PanelRubies = "PanelRubies";
    public const string LabelProgress = "LabelProgress";

    private dfPanel m_panel;
    private dfLabel m_labelProgress;

    private bool m_isInitialized = false;

    private LevelsRubySystem m_system;

    void Start()
    {
        Init();
    }

    private void Init()
    {
        m_panel = GetComponent<dfPanel>();
        // The label is looked up on the panel's parent, not inside the panel itself.
        m_labelProgress = m_panel.Parent.Find<dfLabel>(LabelProgress);
        m_isInitialized = true;
        if (m_system != null) { Show(m_system); m_system = null; }
    }

    //==========================
    // VIEW FUNCTIONS
    //==========================
    public void Show(LevelsRubySystem system)
    {
        // Before Init the system is only stored. Init replays it once and then drops the
        // reference. For example, freeRubies 4 renders as "4/6".
        if (!m_isInitialized) { m_system = system; return; }

        if (m_labelProgress != null)
        {
            m_labelProgress.Text = string.Format("{0}/{1}", system.freeRubies, 6);
        }
    }
}
