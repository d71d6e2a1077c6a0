// Stand-in for the Google Play Games plugin for Unity (namespace GooglePlayGames): never signed in.
// Authenticate calls back false at once; the achievement and leaderboard screens only print a line.
using System;
using UnityEngine;

namespace GooglePlayGames {
	public class PlayGamesPlatform {
		static readonly PlayGamesPlatform s_instance = new PlayGamesPlatform();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get { return s_instance; } }

		public void Authenticate(Action<bool> callback, bool silent) {
			Debug.Log("PlayGamesPlatform.Authenticate silent=" + silent + ": not signed in");
			if (callback != null) {
				callback(false);
			}
		}

		public bool IsAuthenticated() {
			return false;
		}

		public void SignOut() {
			Debug.Log("PlayGamesPlatform.SignOut");
		}

		public void ShowAchievementsUI() {
			Debug.Log("PlayGamesPlatform.ShowAchievementsUI: not signed in");
		}

		public void ShowLeaderboardUI() {
			Debug.Log("PlayGamesPlatform.ShowLeaderboardUI: not signed in");
		}
	}
}
