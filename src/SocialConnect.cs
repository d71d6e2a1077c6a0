/*
 * Connects the game to one social network chosen by the storage's key: FB uses the Facebook SDK
 * and VK uses VKCommunicator. Initialization is asynchronous; OnInitComplete marks the object
 * ready and, if a user is already signed in, stores the id, requests friends and loads the user's
 * objects through DBParse. Friend lists come from network callbacks and friend scores from
 * DBParse; both are written into SocialStorage before the open menu panels are refreshed. A
 * pending score is kept in Backup.socialScoreForUpdate, where a negative value means nothing is
 * pending.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Facebook;

// ~ RU:
// ключи - id пользователей Facebook (то что называют uid)

public class SocialConnect {
	
	/// <summary>
	/// Both intervals are in seconds of Time.time: friends are fetched again after 10 minutes,
	/// scores after 3.
	/// </summary>
	private const float GET_FRIENDS_INTERVAL_SEC = 10.0f * 60; // Повторение запроса друзей соц.сети
	private const float GET_SCORES_INTERVAL_SEC = 3.0f * 60; // Повторение запроса очков

	private readonly string SOCIAL_NETWORK;
	private readonly bool isFacebook;
	private readonly bool isVKontakte;
	
	private bool m_isLoggingIn = false;
	private bool m_isLoggedIn = false;
	
	/// <summary>
	/// Set by Logout; Update polls until the network reports signed out, then finishes the logout.
	/// </summary>
	private bool m_waitLogout = false;
	
	private bool m_isInitialized = false;
	private bool m_isScoreUpdated = false;
	private bool m_isFriendsRequesting = false;
	private bool m_isScoresRequesting = false;
		
	private float m_getNextFriendsTime = 0;	
	private float m_getNextScoresTime = 0;
	
	private SocialStorage m_socialStorage;
	private DBParse m_dbParse;
		
	// RU:
	// принимает обертку для сохранения локальных данных текущей социальной сети - SocialStorage
	public SocialConnect (SocialStorage socialStorage) {
		// Only the keys FB and VK select a network; any other key leaves the object uninitialized,
		// so Login and Logout do nothing.
		SOCIAL_NETWORK = socialStorage.SOCIAL_NETWORK_KEY;
		isFacebook = SOCIAL_NETWORK == "FB";
		isVKontakte = SOCIAL_NETWORK == "VK";
		
		m_dbParse = new DBParse(SOCIAL_NETWORK);
		m_socialStorage = socialStorage;
		
		if(isFacebook) {
			try {
				FB.Init(OnFacebookInitComplete);
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}
		else if(isVKontakte) {
			VKCommunicator.Instance.EnsureInitialized(OnVKontakteInitComplete);
		}
	}

	// RU: переход на новый уровень - сохраняем в Parse
	public void UpdateLevelDate(int level) {
		if (m_isLoggedIn) {
			m_dbParse.SaveDate(m_socialStorage.myId, level);
		}
	}

	// RU: пройден уровень - сохраняем в Parse
	public void UpdatePassedLevel(int levelNum, int totalStars) {
		int score = SocialProfile.ToScore(levelNum, totalStars);
		
		// Recorded before the sign-in check, so the score is kept for TryUpdateScore even when
		// nothing is sent now.
		Backup.instance.socialScoreForUpdate = score;

		if(m_isLoggedIn) {
			m_dbParse.SaveLevel(m_socialStorage.myId, levelNum, totalStars);
			
			m_socialStorage.SetMyScore(score);			
			UpdateFriendsView();			
		}
	}

	// RU: в Parse не только счет пользователя, но и время проведенное в игре, поэтому нужно сбрасывать так
	public void ResetLevelScores() {
		m_dbParse.ResetPassedScores();
	}
	
	public bool IsAllLoaded() {
		return m_socialStorage.isFriendsReceived && m_socialStorage.isScoresReceived;
	}

	public void TryUpdateScore() {		
		// Resends the pending score only once DBParse reports isScoreUpdated; a negative value is
		// skipped.
		if(m_isLoggedIn && m_dbParse.isScoreUpdated) {
			int score = Backup.instance.socialScoreForUpdate;
			if(score >= 0) {
				int levelNum; 
				int totalStars;			
				SocialProfile.FromScore(score, out levelNum, out totalStars);
				m_dbParse.SaveLevel(m_socialStorage.myId, levelNum, totalStars);
			}
		}
	}
	
	public void UpdateLevelsScores(LevelsRubySystem levelsStarsSystem) {
		m_dbParse.UpdateLevelsScores(m_socialStorage.myId, levelsStarsSystem);
	}
	
	private bool IsNetLoggedIn() {
		if(isFacebook) {
			return FB.IsLoggedIn;
		}
		if(isVKontakte) {
			return VKCommunicator.Instance.isLoggedIn;
		}
		return false;		
	}
	
	public void Update() {		
		if(m_waitLogout) {
			if(!IsNetLoggedIn()) {
				OnLogoutComplete();
			}
		}
	}
	
	// RU:
	// вызываем в меню каждый раз (уже после GetUserFriends()), 
	// когда таймер заему или когда первый раз в игре (m_socialStorage.isFriendsReceived == false)
	public void TryRequestData() {
		if(m_isLoggedIn) {
			// The first request ignores the timer because the storage has no data yet; after that
			// the timer alone decides.
			if(!m_socialStorage.isFriendsReceived || Time.time >= m_getNextFriendsTime) {
				RequestFriends();
			}
			
			if(!m_socialStorage.isScoresReceived || Time.time >= m_getNextScoresTime) {
				RequestScoresFromParse();
			}
		}
	}
	
	public void Login() {
		if(!m_isInitialized || m_isLoggingIn || m_isLoggedIn) {
			return;
		}
		// Only Facebook has a login path; for VK this method returns without changing state.
		if(isFacebook) {
			m_isLoggingIn = true;
			// FB.Init is called again, and the login starts from its completion handler, after
			// OnInitComplete has run.
			FB.Init(OnFacebookInitCompleteAndLogIn);
		}
	}
	
	public void Logout() {		
		if(!m_isInitialized || !m_isLoggedIn) {
			return;
		}
		
		if(isFacebook) {
			// m_isLoggedIn drops at once, but storage is cleared only when Update sees the network
			// signed out.
			FB.Logout();
			m_isLoggedIn = false;
			m_waitLogout = true;			
		}
		
	}

	public bool isInitialized {
		get { return m_isInitialized; }
	}
	
	public bool isLoggingIn {
		get { return m_isLoggingIn; }
	}
	
	public bool isLoggedIn {
		get { return m_isLoggedIn; }
	}
	
	public SocialStorage socialStorage {
		get { return m_socialStorage; }
	}

		
///#.private

	private void OnVKontakteInitComplete(bool success, string applicationId, string viewerId) {
		if(isVKontakte) {
			OnInitComplete(viewerId, success);
		}
	}
	
	private void OnVKontakteMeAndFriends(string type, bool success, System.Collections.Generic.Dictionary<string, VKUserData> users, object tag) {
		if(isVKontakte) {
			// Cleared before the sign-in check so a response arriving after logout does not block
			// later friend requests.
			m_isFriendsRequesting = false;			
			if(!m_isLoggedIn) {
				return;
			}
			m_socialStorage.SetVKontakteMeAndAppFriends(users);
			
			RequestScoresFromParse();
			UpdateFriendsView();
		}
	}
	
	private void OnLogoutComplete() {
		m_waitLogout = false;
		
		// Reads the network state again instead of assuming false.
		m_isLoggedIn = IsNetLoggedIn();
		
		m_socialStorage.Clear();
		
		UpdateView();
		UpdateFriendsView();
	}
	
	private void InitScoreUpdated() {
		if(!m_isScoreUpdated) {
			// True only when no score is pending; once true, it stays true here.
			m_isScoreUpdated = Backup.instance.socialScoreForUpdate < 0;
		}
	}
		
	// RU: вызывается изначально
	private void OnFacebookInitComplete() {
		if(isFacebook) {
			try {
			} catch(Exception e) {
				Debug.LogException(e);
			}
			OnInitComplete(FB.UserId, FB.IsLoggedIn);
		}
	}
	
	private void OnFacebookInitCompleteAndLogIn() {
		OnInitComplete(FB.UserId, FB.IsLoggedIn);
		FB.Login(string.Empty, OnFacebookLogin);
	}
	
	private void OnInitComplete(string userId, bool isLoggedIn) {
		m_isInitialized = true;
		
		if(isLoggedIn) {
			InitScoreUpdated();
			m_isLoggedIn = true;
			m_socialStorage.myId = userId;
			UpdateView();
			RequestFriends();
			m_dbParse.LoadMyObject(userId);
			m_dbParse.LoadMyScoresObject(userId, CommonSpace.instance.levelsRubySystem);
		}
	}
	
	// RU: запрашиваем друзей: список, данные 
	private void OnFacebookLogin(FBResult result) {
		// Cleared whatever the outcome, so Login can be tried again after a failure.
		m_isLoggingIn = false;
		m_isLoggedIn = FB.IsLoggedIn;
		
		UpdateView();
		
		if(!m_isLoggedIn) {
			ShowLoginError();
		} else {
			InitScoreUpdated();
			
			m_socialStorage.myId = FB.UserId;
			RequestFriends();
			m_dbParse.LoadMyObject(FB.UserId);
			m_dbParse.LoadMyScoresObject(FB.UserId, CommonSpace.instance.levelsRubySystem);
			
			if (Settings.isPlayerVersion) {
				CommonSpace.instance.backOffice.GameAnaliticsLoginFB();
			}
		}
	}
	
	private void OnFacebookFriends(FBResult result) {	
		m_isFriendsRequesting = false;
		if(!m_isLoggedIn || result == null) {
			return;
		}
		
		Debug.Log("OnFriends: " + result.Error + ", " + result.Text);
		m_socialStorage.SetFacebookFriendsFromJsonString(result.Text);
		RequestScoresFromParse();
		UpdateFriendsView();
	}

	private void OnFacebookScores(FBResult result) {
		m_isScoresRequesting = false;		
		if(!m_isLoggedIn || result == null) {
			return;
		}
		
		m_socialStorage.UpdateFacebookScoresFromJsonString(result.Text);
						
		UpdateFriendsView();
	}
	
	private void OnFacebookPictures(FBResult result) {
		// Pictures and friends share one busy flag, so while either request is pending the other
		// is refused.
		m_isFriendsRequesting = false;
		if(!m_isLoggedIn || result == null) {
			return;
		}
		
		m_socialStorage.UpdateFacebookPicturesFromJsonString(result.Text);
		
		UpdateFriendsView();		
	}
	
	private void OnFacebookUpdateScore(FBResult result) {
		// Only a response without an error sets the pending score to -1; on failure the value
		// stays pending.
		if(result.Error == null) {
			m_isScoreUpdated = true;
			Backup.instance.socialScoreForUpdate = -1;
		}
	}
	
	private void OnFacebookDeleteScore(FBResult result) {
		if(result.Error == null) {
			m_isScoreUpdated = true;
			Backup.instance.socialScoreForUpdate = -1;
		}
	}
	
///#.end
///#.private;Parse
		
	private void RequestScoresFromParse() {
		IList<string> userIdsAll = m_socialStorage.GetFriendIds(false);
		m_dbParse.LoadLevels(userIdsAll, this);
		
		// The next refresh is scheduled when the request is sent, not when it answers.
		m_getNextScoresTime = Time.time + GET_SCORES_INTERVAL_SEC;
	}
		
	/// <summary>
	/// Results that arrive after logout are dropped rather than stored.
	/// </summary>
	public void UpdateFriendsScores(IList<ScoreData> scoreDataList) {
		if(!m_isLoggedIn) {
			return;
		}
		
		m_socialStorage.ScoresFromScoreData(scoreDataList);
		
		UpdateFriendsView();
	}
	
	public void RequestScoresForLevel(int level) {
		if(!m_isLoggedIn || level <= 0) {
			return;
		}
		IList<string> userIdsFriends = m_socialStorage.GetFriendIds(true);
		m_dbParse.LoadLevelScores(level, userIdsFriends, this);
	}
	
	/// <summary>
	/// Per-level results bypass SocialStorage and go straight to the game panel.
	/// </summary>
	public void UpdateLevelFriendsScores(int level, IList<LevelScoreData> scoreDataList) {
		if(!m_isLoggedIn || level <= 0) {
			return;
		}
		UpdateLevelScoresView(level, scoreDataList);
	}
	
///#.end
	
///#.private;FB
	
	public void RequestPictureFor(IList<string> userIds) {
		if(m_isFriendsRequesting) {
			return;
		}
		
		if(isFacebook) {
			StringBuilder sb = new StringBuilder("SELECT uid, pic_square FROM user WHERE ");
			// Example: ids 11 and 12 build WHERE uid=11 OR uid=12; the ids are joined unquoted,
			// and the whole query is URL-escaped into an FQL path.
			for(int i=0, n=userIds.Count-1; i<=n; i++) {
				sb.Append("uid=").Append(userIds[i]);
				if(i < n) {
					sb.Append(" OR ");
				}
			}			
			string url = "/fql?q=" + WWW.EscapeURL(sb.ToString());
			
			try {
				FB.API(url, Facebook.HttpMethod.GET, OnFacebookPictures);
				// The busy flag is set only after FB.API returns without throwing, and the catch
				// resets it.
				m_isFriendsRequesting = true;
			} catch(Exception e) {
				Debug.LogException(e);
				m_isFriendsRequesting = false;
			}
		}
	}
	
	private void RequestFriends() {
		if(m_isFriendsRequesting) {
			return;
		}
		
		if(isFacebook) {
			// Selects the user and those friends who use the app, in one FQL query.
			string requestString = "/fql?q=" + WWW.EscapeURL(
				"SELECT uid, first_name, last_name, pic_square FROM user " + 
				"WHERE (uid = me() OR uid IN (SELECT uid2 FROM friend WHERE uid1 = me())) " + 
				"AND is_app_user=1 "
			);
			try {
				FB.API(requestString, Facebook.HttpMethod.GET, OnFacebookFriends);
				m_isFriendsRequesting = true;
				// On Facebook the refresh timer starts only when the call is issued without error;
				// on VK it is set before the call.
				m_getNextFriendsTime = Time.time + GET_FRIENDS_INTERVAL_SEC;
			} catch(Exception e) {
				Debug.LogException(e);
				m_isFriendsRequesting = false;
			}
		} 
		else if(isVKontakte) {
			m_isFriendsRequesting = true;
			
			m_getNextFriendsTime = Time.time + GET_FRIENDS_INTERVAL_SEC;			
			
			VKCommunicator.Instance.RequestMeAndAppFriends(new VKCallbackUserData(OnVKontakteMeAndFriends), null);
		}		
	}
	
	private void RequestFacebookScores() {
		if(m_isScoresRequesting) {
			return;
		}
		
		// Reads the app's score list with the user and score fields.
		string requestString = "/" + FB.AppId + "/scores?fields=user,score";
		
		try {
			FB.API(requestString, Facebook.HttpMethod.GET, OnFacebookScores);
			m_isScoresRequesting = true;
		} catch(Exception e) {
			Debug.LogException(e);
			m_isScoresRequesting = false;
		}
	}
			
	private void RequestFacebookUpdateScore(int score) {
		// Reset first, so the flag becomes true again only after a successful response.
		m_isScoreUpdated = false;
		
		// A positive score is posted; zero or a negative score deletes the user's score, and both
		// report to OnFacebookUpdateScore.
		if(score > 0) {			
			string requestString = "/" + FB.UserId + "/scores";
			try {
				FB.API(requestString, Facebook.HttpMethod.POST, OnFacebookUpdateScore, new Dictionary<string, string>() { { "score", score.ToString() } });	
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}
		else {
			string requestString = "/" + FB.UserId + "/scores";
			try {
				FB.API(requestString, Facebook.HttpMethod.DELETE, OnFacebookUpdateScore);	
			} catch(Exception e) {
				Debug.LogException(e);
			}			
		}
	}
	
///#.end	
	
	private void UpdateFriendsView() {
		// Each panel is refreshed only if MenuController currently holds it, so calls with no menu
		// open do nothing.
		if(MenuController.instance.dfFriends != null) {
			MenuController.instance.dfFriends.GetComponent<DFFriends>().UpdateFriendsView();
		}
		if(MenuController.instance.dfGame != null) {
			MenuController.instance.dfGame.GetComponent<DFGameEvents>().UpdateFriendsView();
		}				
	}
	
	private void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList) {
		if(MenuController.instance.dfGame != null) {
			MenuController.instance.dfGame.GetComponent<DFGameEvents>().UpdateLevelScoresView(level, scoreDataList);
		}				
	}
	
	private void UpdateView() {
		if(MenuController.instance.dfOptions != null) {
			MenuController.instance.dfOptions.GetComponent<DFOptions>().UpdateFBView();						
		}
	}

	/// <summary>
	/// The error appears on each of these three panels that currently exists.
	/// </summary>
	private void ShowLoginError() {
		if(MenuController.instance.dfFriends != null) {
			MenuController.instance.dfFriends.GetComponent<DFFriends>().ShowFBLoginError();
		}
		
		if(MenuController.instance.dfMapMenu != null) {
			MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>().ShowFBLoginError();
		}
		
		if(MenuController.instance.dfOptions != null) {
			MenuController.instance.dfOptions.GetComponent<DFOptions>().ShowFBLoginError();
		}		
	}
}
