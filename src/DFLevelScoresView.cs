/*
 * Shows a horizontal strip of scores for one level. ShowScoresForLevel records the level, requests
 * scores and clears old rows. UpdateView later receives the results and ignores them if they are
 * for another level or the parent panel is hidden. Otherwise it merges in the player's own score,
 * adds one tagged row per entry that has a known profile, and remembers the player's row. A
 * coroutine then scrolls to that row, sets the scrollbar or centers the rows, and fades the panel
 * in, while HidePanel fades it out before CleanUp removes the tagged rows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DFLevelScoresView : MonoBehaviour {
	/// <summary>
	/// Marks the rows created here, so clearing removes only those and leaves other children of the
	/// scroll panel in place.
	/// </summary>
	private const string TAG = "f";
	private const string ScrollPanel = "ScrollPanel";
	private const string LabelScore = "LabelScore";
	private const string LabelFirstName = "LabelFirstName";
	private const string LabelLastName = "LabelLastName";
	private const string WebSprite = "WebSprite";
	
	public GameObject friendLevelScorePrefab;
	
	private dfPanel m_panel;
	private dfScrollPanel m_scrollPanel;
	private dfControl m_meControl;
	private int m_level;
	
	// Use this for initialization
	void Start () {
		m_panel = GetComponent<dfPanel>();
		m_scrollPanel = m_panel.Find<dfScrollPanel>(ScrollPanel);
	}
	
	void HandleIsVisibleChanged(dfControl control, bool value) {
		if (value && m_meControl != null && m_scrollPanel.Controls.Contains(m_meControl)) {
			m_scrollPanel.ScrollIntoView(m_meControl);
		}
	}
	
	public void ShowScoresForLevel(int level) {
		m_level = level;
		
		// Load and show all stuff.
		CommonSpace.instance.socialConnect.RequestScoresForLevel(level);
		
		ClearView();
	}
	
	public void UpdateView(int level, IList<LevelScoreData> scoreDataList) {
		// Make sure we do not cycle through all the data before spending time on updating.
		print("UpdateView level=" + level + ", m_panel.IsVisible=" + m_panel.IsVisible + ", m_level=" + m_level + ", m_panel.Parent.IsVisible=" + m_panel.Parent.IsVisible);
		if (level != m_level || !m_panel.Parent.IsVisible)
			return;
		
		// Make panel visible now.
		m_panel.Opacity = 0f;
		m_panel.Show();
		
		scoreDataList = AddMyScore(level, scoreDataList);
		
		print("UpdateView " + scoreDataList.Count);
		
		SocialStorage socialStorage = CommonSpace.instance.socialConnect.socialStorage;
		string id = socialStorage.myId;
		ClearView();
		
		m_scrollPanel.SuspendLayout();
		
		// Populate view.
		foreach (LevelScoreData levelScoreData in scoreDataList) {
			SocialProfile profile = socialStorage.FindProfile(levelScoreData.socialId);
			
			// Entries without a stored profile get no row.
			if (profile == null)
				continue;
			
			dfControl c = AddFriendView(levelScoreData, profile);
			
			// Check if this is the user.
			if (profile.id == id)
				m_meControl = c;
		}
		
		m_scrollPanel.ResumeLayout();
		StartCoroutine(ArrangeScrollPanel());
	}
	
	IList<LevelScoreData> AddMyScore(int level, IList<LevelScoreData> scoreDataList) {
		string id = CommonSpace.instance.socialConnect.socialStorage.myId;
		
		int score = Mathf.RoundToInt(CommonSpace.instance.levelsRubySystem.GetScoreForLevel(level));
		LevelScoreData myData = new LevelScoreData(id, score);
		
		// Works on a copy, so the caller's list is left unchanged.
		IList<LevelScoreData> filteredList = new List<LevelScoreData>(scoreDataList);
		bool added = false;
		// Walks from the lowest entry upward, assuming descending order, and inserts after the
		// last entry that beats the player. With scores 90, 70, 50 and a player score of 60, index
		// 1 holds 70, so the player goes at index 2. With a player score of 70, the player goes at
		// index 1, ahead of the equal score. If no entry beats the player, the player goes first.
		for (int i = filteredList.Count - 1; i >= 0; --i) {
			if (myData.score < filteredList[i].score) {
				filteredList.Insert(i + 1, myData);
				added = true;
				break;
			}
		}
		if (!added) {
			filteredList.Insert(0, myData);
		}
		return filteredList;
	}
	
	void ClearView() {
		m_scrollPanel.SuspendLayout();
		
		// Iterates backwards because each removal shifts the later indices.
		for (int i = m_scrollPanel.Controls.Count - 1; i >= 0; --i) {
			dfControl c = m_scrollPanel.Controls[i];
			if (c.Tag == TAG) {
				m_scrollPanel.RemoveControl(c);
				Destroy(c.gameObject);
			}
		}
		
		m_scrollPanel.Reset();
		
		m_scrollPanel.ResumeLayout();
	}
	
	dfControl AddFriendView(LevelScoreData lsd, SocialProfile sp) {
		dfControl c = m_scrollPanel.AddPrefab(friendLevelScorePrefab) as dfButton;
		PositionControl(c);
		c.Tag = TAG;
		UpdateScore(c, lsd.score);
		UpdatePicture(c, sp.pictureUrl);
		UpdateFirstName(c, sp.firstName);
		UpdateLastName(c, sp.lastName);
		return c;
	}
	
	void PositionControl(dfControl c) {
		int CELL_SPACE = 1;
		int CELL_OFFSET = 1;
		// ZOrder serves as the slot index: a width of 100 and a ZOrder of 3 give x = (100 + 2) * 3
		// + 1 = 307.
		c.RelativePosition = new Vector2((c.Width + CELL_SPACE + CELL_OFFSET) * c.ZOrder + CELL_SPACE, 0);
	}
	
	void UpdatePicture(dfControl c, string pictureUrl) {
		c.Find<dfWebSprite>(WebSprite).URL = pictureUrl;
	}
	
	void UpdateFirstName(dfControl c, string firstName) {
		c.Find<dfLabel>(LabelFirstName).Text = firstName;
	}
	
	void UpdateLastName(dfControl c, string lastName) {
		c.Find<dfLabel>(LabelLastName).Text = lastName;
	}
	
	void UpdateScore(dfControl c, int score) {
		c.Find<dfLabel>(LabelScore).Text = score.ToString();
	}
	
	IEnumerator ArrangeScrollPanel() {
		// Do stuff when it finish so it looks nice.
		yield return new WaitForEndOfFrame();
		// Scroll to my score.
		if (m_meControl != null)
			m_scrollPanel.ScrollIntoView(m_meControl);
		// Check if the scrollbar should be shown.
		ShowHideScrollbar();
		if (!m_scrollPanel.HorzScrollbar.IsVisible)
			m_scrollPanel.CenterChildControls();
		
		yield return new WaitForEndOfFrame();
		ShowPanel();
	}
	
	void ShowHideScrollbar() {
		bool showHorizontalScroll = false;
		if (m_scrollPanel.Controls.Count > 0) {
			// Get last item. Used to calculate the scroll width.
			dfControl c = m_scrollPanel.Controls[m_scrollPanel.Controls.Count - 1];
			// The right edge of the last child is taken as the content width. A child at 307 with
			// width 100 gives 407, and the scrollbar shows only when its ScrollSize is below that.
			float scrollSize = c.RelativePosition.x + c.Width;
			showHorizontalScroll = m_scrollPanel.HorzScrollbar.ScrollSize < scrollSize;
			
			// Update MaxValue to show the full list.
			m_scrollPanel.HorzScrollbar.MaxValue = scrollSize;
		}
		m_scrollPanel.HorzScrollbar.IsVisible = showHorizontalScroll;
	}
	
	void ShowPanel() {
		// Cancels running fades so a pending hide does not compete with the fade-in.
		LeanTween.cancel(m_panel.gameObject);
		LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.5f).setOnUpdateParam(m_panel);
	}
	
	public void HidePanel() {
		if (m_panel.IsVisible) {
			LeanTween.cancel(m_panel.gameObject);
			LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f)
				.setOnUpdateParam(m_panel)
					.setOnComplete(() => {CleanUp();});
		} else {
			CleanUp();
		}
	}
	
	void CleanUp() {
		m_panel.IsVisible = false;
		m_scrollPanel.SuspendLayout();
		
		for (int i = m_scrollPanel.Controls.Count - 1; i >= 0; --i) {
			dfControl c = m_scrollPanel.Controls[i];
			if (c.Tag == TAG) {
				m_scrollPanel.RemoveControl(c);
				Destroy(c.gameObject);
			}
		}
		
		m_scrollPanel.ResumeLayout();
		// Cleared so that no removed row is kept as the player's row.
		m_meControl = null;
	}
}
