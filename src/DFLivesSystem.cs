/*
 * Drives a lives panel built from dfPanel controls. It shows the lives count and the countdown to
 * the next life from the LivesSystem object found by tag, and its buy button opens a purchase
 * dialog. Start must run first: it caches the child controls by name, subscribes
 * HandleLivesChanged to both LivesChanged and LivesAdded, and only then sets m_isInitialized.
 * While the panel is hidden, lives events are skipped; when it becomes visible,
 * HandleVisibleChanged pulls a fresh event from LivesSystem so the display catches up.
 */
using UnityEngine;
using System;

public class DFLivesSystem : MonoBehaviour
{
	const string ButtonBuy = "ButtonBuy";

	const string LabelLives = "LabelLives";
	const string ProgressLife = "ProgressLife";
	const string LabelProgressLife = "LabelProgressLife";
	const string SpriteLife = "SpriteLife";

	const string PanelBuyLife = "PanelBuyLife";
	const string ButtonBuyLife = "ButtonBuyLife";
	const string ButtonCancel = "ButtonCancel";

	dfPanel m_panel;

	dfButton m_buttonBuy;
	
	dfLabel m_labelLives;
	dfProgressBar m_progress;
	dfLabel m_progressLabel;
	dfSprite m_spriteLife;
	
	LivesSystem m_livesSystem;
	
	/// <summary>
	/// Set last in Start; until then HandleLivesChanged returns at once, so no event can reach
	/// controls that are not yet cached.
	/// </summary>
	bool m_isInitialized = false;

	void Start () 
	{		
		m_livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();

		m_panel = GetComponent<dfPanel>();

		m_buttonBuy = m_panel.Find<dfButton>(ButtonBuy);
		
		m_spriteLife = m_panel.Find<dfSprite>(SpriteLife);

		m_labelLives = m_panel.Find<dfLabel>(LabelLives);
		m_progress = m_panel.Find<dfProgressBar>(ProgressLife);
		m_progressLabel = m_panel.Find<dfLabel>(LabelProgressLife);
		// The bar and its label start hidden and are shown only when LivesSystem reports a life is
		// growing.
		m_progress.Hide();
		ShowProgress(false, 0);

		m_livesSystem.LivesChanged += HandleLivesChanged;
		m_livesSystem.LivesAdded += HandleLivesChanged;
		
		if (m_livesSystem.isLoaded) 
		{
			m_labelLives.Text = m_livesSystem.lives.ToString();
			
			if (m_livesSystem.lifeIsGrowing)
			{
				m_progress.Show();
				
				m_progress.MaxValue = m_livesSystem.newLifeGrowIntervalSec;
				// The bar fills toward the interval. With a 600 s interval and 150 s left, Value
				// is 450 of 600. A negative remaining time is clamped to 0, which shows the bar
				// full.
				int temp = Mathf.Max(0, m_livesSystem.GetSecToNewLife());
				m_progress.Value =  m_livesSystem.newLifeGrowIntervalSec - temp;
				ShowProgress(true, temp);
			}
		}
		else
		{
			m_labelLives.Text = string.Empty;
		}

		m_panel.IsVisibleChanged += HandleVisibleChanged;
		
		m_buttonBuy.Click += OnButtonBuyClick;

		m_isInitialized = true;
	}

	void ShowProgress(bool show, int sec)
	{
		if (show)
		{
			m_progressLabel.Show();
			// Hours appear only from one hour up: 3600 s gives "1:00:00", while 3599 s gives
			// "59:59".
			var secnd = (sec >= 3600) ? true : false;
			m_progressLabel.Text = ToTimer(sec, secnd);
		}
		else
			m_progressLabel.Hide();
	}
	
	void HandleVisibleChanged(dfControl control, bool value) 
	{
		if (value)
			HandleLivesChanged(m_livesSystem.GetLivesSystemEvent());
	}

	MapController GetMapController()
	{
		return GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapController>();
	}
	
	void OnButtonBuyClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// The lambda re-enables the map once the dialog reports a result. If another dialog is
		// already on screen, nothing is shown, the map stays enabled and the button is not
		// animated.
		if (ShowBuyDialogOnMap(false, () => 
        {
			GetMapController().EnableMap(true);
        }))
		{
			GetMapController().EnableMap(false);
			
			// Cancelling first stops a new punch tween from stacking on one still running after a
			// quick second click.
			LeanTween.cancel(m_buttonBuy.gameObject);
			LeanTween.scale(m_buttonBuy.gameObject, m_buttonBuy.transform.localScale * 2f, 0.8f).setEase(LeanTweenType.punch);
		}	
	}

    /// <summary>
    /// Returns false and shows nothing while another dialog is on screen. The callback runs after
    /// OnBoughtLivesOnMap each time the dialog reports a result, successful or not.
    /// </summary>
    public bool ShowBuyDialogOnMap(bool isAutoLives, Action callback)
    {
        if (MenuController.instance.IsDialogOnScreen())
        {
            return false;
        }

        DFBuy buyDialog = MenuController.instance.dfBuy.GetComponent<DFBuy>();

        DFBuy.OnBoughtDelegate bought = (success, count) =>
            {
                OnBoughtLivesOnMap(success, count);
                if (callback != null)
                {
                    callback();
                }
            };

        buyDialog.SetBuyType(true, isAutoLives, false, InventoryType.Bomb, 3, bought);
        buyDialog.Show();

        return true;
    }

	void OnBoughtLivesOnMap(bool success, int count)
	{
		if (success)
		{
			m_livesSystem.AddBoughtLife(count);
		}
	}
	
	void HandleLivesChanged(LivesSystemEvent e)
	{
		// A hidden panel is brought up to date later by HandleVisibleChanged.
		if (!m_isInitialized || !m_panel.IsVisible)
			return;

		m_labelLives.Text = e.lives.ToString();

		// Uses the same countdown arithmetic as Start, but takes the values from the event instead
		// of querying LivesSystem.
		m_progress.IsVisible = e.isGrowing;
		if (e.isGrowing) 
		{
			m_progress.MaxValue = e.intervalSec;
			int temp = Mathf.Max(0, e.secondsLast);
			m_progress.Value = e.intervalSec - temp;
			ShowProgress(true, temp);
		} 
		else
			ShowProgress(false, 0);
		
		// The life sprite's tween plays only when the event reports lives were added.
		if (e.added > 0) 
			m_spriteLife.GetComponent<dfTweenVector2>().Play();
	}

	static string ToTimer(int sec, bool withHours)
	{
		// int.MaxValue seconds yields empty text rather than a time.
		if (sec == int.MaxValue)
			return string.Empty;

		var time = System.TimeSpan.FromSeconds(sec);
		if(withHours)
			return string.Format("{0:0}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
		else
			return string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
	}
}
