/*
 * Fills a horizontal scroll panel with one prefab control per friend profile, ordered by level
 * with the highest first. On the first fill it builds every control. When levels change it re-adds
 * the existing controls in the new order. Otherwise it updates changed fields in place, and if new
 * users appear it rebuilds the order and requests their pictures in one batch. Controls are tagged
 * so the removal loops touch only them, and m_mapUserIdControl maps user ids to their controls for
 * reuse. HidePanel fades out and destroys everything so the next update starts from scratch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DFFriendsView : MonoBehaviour
{
	/// <summary>
	/// Tag value set on every friend control so that removal and cleanup skip any other children of
	/// the scroll panel.
	/// </summary>
	private const string TAG = "f";
	private const string ScrollPanel = "ScrollPanel";
	private const string LabelLevel = "LabelLevel";
	private const string LabelStars = "LabelStars";
	private const string LabelFirstName = "LabelFirstName";
	private const string LabelLastName = "LabelLastName";
	private const string WebSprite = "WebSprite";

	public GameObject prefabSocialUser;

	private dfPanel m_panel;
	private dfScrollPanel m_scrollPanel;
	private dfControl m_meControl;
	private IDictionary<string, dfControl> m_mapUserIdControl;
	private bool m_isNeedUpdate;
	private bool m_isFilled;
	private FriendsModel m_friendsModel;

	private void Start()
	{
		m_friendsModel = new FriendsModel();

		m_panel = GetComponent<dfPanel>();
		m_scrollPanel = m_panel.Find<dfScrollPanel>(ScrollPanel);
		m_mapUserIdControl = new Dictionary<string, dfControl>();
		m_scrollPanel.IsVisibleChanged += HandleIsVisibleChanged;
	}

	private void HandleIsVisibleChanged(dfControl control, bool value)
	{
		if (value && m_meControl != null && m_scrollPanel.Controls.Contains(m_meControl)) {
			m_scrollPanel.ScrollIntoView(m_meControl);
		}
	}

	public void SetNeedUpdate()
	{
		m_isNeedUpdate = true;
	}

	public void UpdateView()
	{
		// The request flag is consumed even when friends or scores have not arrived yet, so
		// another SetNeedUpdate is needed before the view can be built.
		if (!m_isNeedUpdate) {
			return;
		}
		m_isNeedUpdate = false;

		SocialStorage storage = CommonSpace.instance.socialStorage;

		m_friendsModel.SetProfiles(storage.GetProfilesForFriendsView());
		if (storage.isFriendsReceived && storage.isScoresReceived) {

			// Opacity is set to 0 before Show so that the fade started by ArrangeScrollPanel
			// begins from transparent.
			if (!m_panel.IsVisible) {
				m_panel.Opacity = 0f;
				m_panel.Show();
			}

			if (!m_isFilled) {
				// Fill view at first time
				m_isFilled = true;
				m_scrollPanel.SuspendLayout();
				m_scrollPanel.Reset();
				foreach (SocialProfile sp in m_friendsModel.GetSortedUsers()) {
					dfControl c = AddNewControl(sp);
					if (sp.id == storage.myId) {
						m_meControl = c;
					}
				}
				m_scrollPanel.ResumeLayout();
				StartCoroutine(ArrangeScrollPanel());
				m_friendsModel.ClearFlags();
			} else if (m_friendsModel.isLevelsChanged) {
				// If levels has changed, need to replace controls (sorting by level)
				m_scrollPanel.SuspendLayout();
				RemoveControlsTemporary();
				foreach (SocialProfile sp in m_friendsModel.GetSortedUsers()) {
					dfControl c = null;
					if (m_mapUserIdControl.ContainsKey(sp.id)) {
						// Update existing controls in new index order
						c = m_mapUserIdControl[sp.id];
						// The control is cleared before being re-added to the panel, and
						// PositionControl then places it from the ZOrder it receives, which
						// follows the sorted order.
						c.zindex = -1;
						UpdateControl(c, sp);
						m_scrollPanel.AddControl(c);
						PositionControl(c);
					} else {
						// Add new persons with levels
						c = AddNewControl(sp);
					}
				}
				m_scrollPanel.ResumeLayout();
				StartCoroutine(ArrangeScrollPanel());
				m_friendsModel.ClearFlags();
			} else {
				IList<string> userIdsForRequestPictures = new List<string>();
				foreach (SocialProfile sp in m_friendsModel.GetUnsortedUsers()) {
					if (m_mapUserIdControl.ContainsKey(sp.id)) {
						// If profile already exists and something in profile is changed, update data
						dfControl c = m_mapUserIdControl[sp.id];
						// Only fields whose modified flag is set are written, so an unchanged
						// profile causes no redraw.
						bool isUpdated = UpdateControl(c, sp);
						if (isUpdated) {
							c.Invalidate();
							// Component graphics will be updated in the Update() function.
							// Immediately after that need to clear modified flags. 
							sp.ClearFlags();
						}
					} else {
						// buffer all user ids to request one bundle with all our guys
						userIdsForRequestPictures.Add(sp.id);
						sp.ClearFlags();
					}
				}

				// Only for new users
				if (userIdsForRequestPictures.Count > 0) {
					// Reload all controls in model order.
					// It's weird, but this is the simplest yet effective way.

					m_scrollPanel.SuspendLayout();
					RemoveControlsTemporary();
					foreach (SocialProfile sp in m_friendsModel.GetSortedUsers()) {
						dfControl c = null;
						if (m_mapUserIdControl.ContainsKey(sp.id)) {
							c = m_mapUserIdControl[sp.id];
							c.zindex = -1;
							m_scrollPanel.AddControl(c);
							PositionControl(c);
						} else {
							c = AddNewControl(sp);
						}
					}
					m_scrollPanel.ResumeLayout();
					StartCoroutine(ArrangeScrollPanel());

					// Request all user ids in the list
					CommonSpace.instance.socialConnect.RequestPictureFor(userIdsForRequestPictures);
				}
			}
		}
	}

	/**
	 * Remove all controls to completely rearrange them
	 */
	private void RemoveControlsTemporary()
	{



		// The loop runs backwards so that removing an item does not shift the indices still to be
		// visited. Removed controls are not destroyed and stay in m_mapUserIdControl for
		// re-adding.
		for (int i = m_scrollPanel.Controls.Count - 1; i >= 0; i--) {
			dfControl c = m_scrollPanel.Controls[i];
			if (c.Tag == TAG) {
				m_scrollPanel.RemoveControl(c);
			}
		}
		m_scrollPanel.Reset();
	}

	/**
	 * Create and layout new control
	 */
	private dfControl AddNewControl(SocialProfile u)
	{
		dfControl c = m_scrollPanel.AddPrefab(prefabSocialUser) as dfButton;
		PositionControl(c);
		m_mapUserIdControl[u.id] = c;
		// The tag is what RemoveControlsTemporary and CleanUp use to recognise this control as a
		// friend entry.
		c.Tag = TAG;

		UpdateLevel(c, u.levelNum);
		UpdateStars(c, u.stars);
		UpdatePicture(c, u.pictureUrl);
		UpdateFirstName(c, u.firstName);
		UpdateLastName(c, u.lastName);

		return c;
	}

	private void PositionControl(dfControl c)
	{
		int offsetX = 2;
		int offsetY = 2;
		// Controls sit in one row, with each slot Width + 4 wide, starting 2 in. For example,
		// Width 100 and ZOrder 3 give x = 104 * 3 + 2 = 314.
		c.RelativePosition = new Vector2((c.Width + offsetX + offsetY) * c.ZOrder + offsetX, 0f);
	}

	private bool UpdateControl(dfControl c, SocialProfile u)
	{
		bool isUpdated = false;

		if (u.isModifiedFirstName) {
			UpdateFirstName(c, u.firstName);
			isUpdated = true;
		}
		if (u.isModifiedLastName) {
			UpdateLastName(c, u.lastName);
			isUpdated = true;
		}
		if (u.isModifiedPicture) {
			UpdatePicture(c, u.pictureUrl);
			isUpdated = true;
		}
		if (u.isModifiedLevel) {
			UpdateLevel(c, u.levelNum);
			isUpdated = true;
		}
		if (u.isModifiedStars) {
			UpdateStars(c, u.stars);
			isUpdated = true;
		}

		return isUpdated;
	}

	private void UpdatePicture(dfControl c, string pictureUrl)
	{
		dfWebSprite sprite = c.Find<dfWebSprite>(WebSprite);
		sprite.URL = pictureUrl;
	}

	private void UpdateFirstName(dfControl c, string firstName)
	{
		dfLabel label = c.Find<dfLabel>(LabelFirstName);
		label.Text = firstName;
	}

	private void UpdateLastName(dfControl c, string lastName)
	{
		dfLabel label = c.Find<dfLabel>(LabelLastName);
		label.Text = lastName;
	}

	private void UpdateStars(dfControl c, int stars)
	{
		dfLabel label = c.Find<dfLabel>(LabelStars);
		// A star count of zero or less hides the label instead of showing "0".
		label.IsVisible = stars > 0;
		if (label.IsVisible) {
			label.Text = stars.ToString();
		}
	}

	private void UpdateLevel(dfControl c, int level)
	{
		dfLabel label = c.Find<dfLabel>(LabelLevel);
		// The level is stored zero-based and shown one-based, so levelNum 0 displays as "1".
		label.Text = (level + 1).ToString();
	}

	private IEnumerator ArrangeScrollPanel()
	{
		// Waiting until the end of the frame lets the resumed layout settle before scrolling,
		// measuring or centering.
		yield return new WaitForEndOfFrame();

		if (m_meControl != null) {
			m_scrollPanel.ScrollIntoView(m_meControl);
		}
		ShowHideScrollbar();

		// Controls are centered only when they all fit without scrolling.
		if (!m_scrollPanel.HorzScrollbar.IsVisible) {
			m_scrollPanel.CenterChildControls();
		}

		ShowPanel();
	}

	private void ShowHideScrollbar()
	{
		bool isVisible = false;
		if (m_scrollPanel.Controls.Count > 0) {
			dfControl lastControl = m_scrollPanel.Controls[m_scrollPanel.Controls.Count - 1];
			// The content extent is the right edge of the last control. With 5 controls of width
			// 100, the last one has ZOrder 4, so x = 418 and the extent is 518; the scrollbar
			// shows if its ScrollSize is below 518.
			float scrollSize = lastControl.RelativePosition.x + lastControl.Width;

			// Attention! Update maxValue before isVisible !
			isVisible = m_scrollPanel.HorzScrollbar.ScrollSize < scrollSize;
			m_scrollPanel.HorzScrollbar.MaxValue = scrollSize;
		}
		m_scrollPanel.HorzScrollbar.IsVisible = isVisible;
	}

	private void ShowPanel()
	{
		LeanTween.cancel(m_panel.gameObject);
		LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.5f)
			.setOnUpdateParam(m_panel);
	}

	public void HidePanel()
	{
		// Clearing the flag makes a queued UpdateView do nothing until the next login refresh
		// calls SetNeedUpdate.
		m_isNeedUpdate = false;
		if (m_panel.IsVisible) {
			LeanTween.cancel(m_panel.gameObject);
			LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f)
				.setOnUpdateParam(m_panel)
				.setOnComplete(CleanUp);
		} else {
			CleanUp();
		}
	}

	private void CleanUp()
	{
		// Clearing the model also drops every stored profile, so the next fill treats all users as
		// new.
		m_friendsModel.Clear();

		m_panel.IsVisible = false;

		// Delete GameObjects to free memory
		m_scrollPanel.SuspendLayout();
		for (int i = m_scrollPanel.Controls.Count - 1; i >= 0; i--) {
			dfControl c = m_scrollPanel.Controls[i];
			if (c.Tag == TAG) {
				m_scrollPanel.RemoveControl(c);
				Destroy(c.gameObject);
			}
		}
		m_scrollPanel.ResumeLayout();

		m_mapUserIdControl.Clear();
		m_meControl = null;
		// With m_isFilled false, the next UpdateView takes the first-fill branch and builds every
		// control again.
		m_isFilled = false;
	}

}
