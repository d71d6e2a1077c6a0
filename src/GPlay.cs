/*
 * Wraps Google Play Games sign-in, sign-out and the achievements and leaderboard screens.
 * Construction starts a silent sign-in only when Settings.isFullVersion is true, and LogIn drops
 * any call made while an authentication is still pending.
 */
using GooglePlayGames;
using UnityEngine;

public class GPlay {

	private bool m_isLoggingIn;

	public GPlay() {
		if(Settings.isFullVersion) {
			Init();
		}
	}
	
	private void Init() {
		PlayGamesPlatform.DebugLogEnabled = true;
		LogIn(true, null);
	}
	
	public void LogIn(bool silent, System.Action callback) {
		if(m_isLoggingIn) {
			return;
		}
		
		m_isLoggingIn = true;
				
		PlayGamesPlatform.Instance.Authenticate((bool success) => {
	        Debug.Log("GPlay.LogIn " + success);
			if(callback != null) {
				callback();
			}			
			// Cleared only after the callback has run, so a new LogIn is accepted only once the
			// previous result has arrived.
			m_isLoggingIn = false;
	    }, silent);
	}
	
	public bool isLoggedIn {
		get {
			return PlayGamesPlatform.Instance.IsAuthenticated();
		}
	}
	
	public void LogOut() {
		PlayGamesPlatform.Instance.SignOut();
	}
		
	public void AchievementUI() {
		PlayGamesPlatform.Instance.ShowAchievementsUI();
	}
	
	public void LiderboardUI() {
		PlayGamesPlatform.Instance.ShowLeaderboardUI();
	}

}
