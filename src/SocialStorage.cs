/*
 * Keeps the profiles of the current user and friends for one social network, keyed by user id, and
 * fills them from Facebook JSON strings, VK user data or ScoreData lists. Each network-specific
 * entry point does nothing unless SOCIAL_NETWORK_KEY matches its network, and the JSON ones log
 * any exception instead of throwing. myId, m_myProfile and CreateAndAddProfile keep the user's own
 * profile linked whether its id is set before or after the profile is created. isFriendsReceived
 * and isScoresReceived report whether a friends or scores update has run since construction or
 * Clear.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SocialStorage  {
    public const string NETWORK_NONE = "XX";
	public const string NETWORK_FACEBOOK = "FB";
    public const string NETWORK_VKONTAKTE = "VK";
    private const string FRIEND_FB_DATA_KEY = "data";

	private const string SCORE_FB_DATA_KEY = "data";
	private const string SCORE_FB_USER_KEY = "user";
	private const string SCORE_FB_ID_KEY = "id";
	private const string SCORE_FB_NAME_KEY = "name";
	private const string SCORE_FB_KEY = "score";

	// net
    public string SOCIAL_NETWORK_KEY { get; private set; }

    // data
    private string m_mySocialId;
    private SocialProfile m_myProfile;
    private IDictionary<string,SocialProfile> m_profiles;
    private bool m_isFriendsReceived;
	private bool m_isScoresReceived;

	/// <summary>
	/// A null or empty key becomes NETWORK_NONE, which no network-specific method accepts.
	/// </summary>
	public SocialStorage(string socialNetworkKey) {
		if (string.IsNullOrEmpty(socialNetworkKey)) {
			socialNetworkKey = NETWORK_NONE;
		}
		SOCIAL_NETWORK_KEY = socialNetworkKey;
		m_profiles = new Dictionary<string, SocialProfile>();
	}

	public bool isFriendsReceived {
		get{ return m_isFriendsReceived; }
	}

	public bool isScoresReceived {
		get{ return m_isScoresReceived; }
	}

	public string myId {
		get { return m_mySocialId; }
		// Looks up the matching profile at once; if it does not exist yet, CreateAndAddProfile
		// links it later when that id is added.
		set {
			m_mySocialId = value;
			m_myProfile = FindProfile(value);
		}
	}
	
	/// <summary>
	/// Removes the profiles and resets both received flags; myId and m_myProfile are left as they
	/// were.
	/// </summary>
	public void Clear() {
		m_profiles.Clear();
		m_isFriendsReceived = false;
		m_isScoresReceived = false;
	}

	/// <summary>
	/// Ignored when there is no own profile or the packed score is unchanged.
	/// </summary>
	public void SetMyScore(int score) {
		if (m_myProfile != null && score != m_myProfile.score) {
			m_myProfile.SetScore(score);
		}
	}
	
	/// <summary>
	/// Profiles are created the first time an id is seen and then filled from VKUserData; entries
	/// with an empty id are skipped. The friends flag is set only when this call is accepted.
	/// </summary>
	public void SetVKontakteMeAndAppFriends(IDictionary<string, VKUserData> users) {
		if (SOCIAL_NETWORK_KEY == NETWORK_VKONTAKTE && users != null) {
			foreach(VKUserData userData in users.Values) {
				string userId = userData.id;
				if (!string.IsNullOrEmpty(userId)) {
					SocialProfile profile = FindProfile(userId);
					if (profile == null) {
						profile = CreateAndAddProfile(userId);
					}
					profile.UpdateUser(userData);
				}
			}
			m_isFriendsReceived = true;
		}
	}
  
    public void SetFacebookFriendsFromJsonString(string json) {
		if (SOCIAL_NETWORK_KEY == NETWORK_FACEBOOK) {
			try {
				SetFacebookFriendsFromJsonData(MiniJSON.Json.Deserialize(json) as IDictionary<string, object>);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
    }
	
    public void UpdateFacebookPicturesFromJsonString(string json) {
		if (SOCIAL_NETWORK_KEY == NETWORK_FACEBOOK) {
			try {
				UpdateFacebookPicturesFromJsonData(MiniJSON.Json.Deserialize(json) as IDictionary<string, object>);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
    }
	
    public void UpdateFacebookScoresFromJsonString(string json) {
		if (SOCIAL_NETWORK_KEY == NETWORK_FACEBOOK) {
			try {
				UpdateFacebookScoresFromJsonData(MiniJSON.Json.Deserialize(json) as IDictionary<string, object>);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
    }

    /// <summary>
    /// Scores for ids with no profile are dropped, since UpdateProfileScore ignores null; the
    /// scores flag is set afterwards regardless.
    /// </summary>
    public void ScoresFromScoreData(IList<ScoreData> scoreDataList) {
         foreach(ScoreData scoreData in scoreDataList) {
             UpdateProfileScore(FindProfile(scoreData.socialId), scoreData.lastLevel, scoreData.totalStars);
         }
         m_isScoresReceived = true;
    }
	
    public IList<string> GetFriendIds(bool excludeMe) {
		// Returns a new list of ids, so callers can change it without touching the stored
		// profiles.
		IList<string> friendIds = new List<string>(m_profiles.Keys);
		if (excludeMe) friendIds.Remove(myId);
		return friendIds;
	}
	
	public SocialProfile FindProfile(string userId) {
		SocialProfile result = null;
		// A null id returns null rather than reaching the dictionary lookup, which would throw on
		// a null key.
		if (userId != null) {
			m_profiles.TryGetValue(userId, out result);
		}
		return result;
	}

	public ICollection<SocialProfile> GetProfilesForFriendsView() {
		// Returns the dictionary's live value collection, so it reflects later additions.
		return m_profiles.Values;
	}

	private void UpdateProfileScore(SocialProfile profile, int lastLevel, int totalStars) {
		UpdateProfileScore(profile, SocialProfile.ToScore(lastLevel, totalStars));
	}

	/// <summary>
	/// For the user's own profile, a non-negative Backup.instance.socialScoreForUpdate wins over
	/// the incoming value, and a negative one means none is pending. E.g. a backup value of 30012
	/// with an incoming 20015 stores 30012.
	/// </summary>
	private void UpdateProfileScore(SocialProfile profile, int scoreValue) {
		if (profile != null) {
			int score = -1;
			if (profile.id == myId) {
				score = Backup.instance.socialScoreForUpdate;
            }
            if(score<0) {
                score = scoreValue;
            }
            profile.SetScore(score);
        }
    }

	private SocialProfile CreateAndAddProfile(string userId) {
		SocialProfile profile = new SocialProfile(userId);
		// The indexer replaces any profile already stored under the same id.
		m_profiles[userId] = profile;
		if (userId == m_mySocialId) {
			m_myProfile = profile;
		}
		return profile;
	}
	
	// facebook

	private IList<object> GetFacebookUserDataObjects(IDictionary<string,object> jsonData) {
		// Facebook user lists sit under "data"; any other shape yields null.
		if (jsonData != null && jsonData.ContainsKey(FRIEND_FB_DATA_KEY)) {
			return jsonData[FRIEND_FB_DATA_KEY] as IList<object>; 
		}
		return null;
	}

    /// <summary>
    /// Creates profiles for unseen ids and overwrites the names and picture of known ones; the
    /// friends flag is set even when no list was found.
    /// </summary>
    private void SetFacebookFriendsFromJsonData(IDictionary<string,object> jsonData) {
		IList<object> dataObjects = GetFacebookUserDataObjects(jsonData);
		if (dataObjects != null) {
		    foreach(object obj in dataObjects) {
			    IDictionary<string,object> userDataObject = obj as IDictionary<string,object>;
			    string userId = SocialProfile.ParseUserID(SOCIAL_NETWORK_KEY, userDataObject);
				if (!string.IsNullOrEmpty(userId)) {
					SocialProfile profile = FindProfile(userId);
					if (profile == null) {
						profile = CreateAndAddProfile(userId);
					}
					profile.UpdateUser(SOCIAL_NETWORK_KEY, userDataObject);
			    }
		    }
		}
		m_isFriendsReceived = true;
    }

    /// <summary>
    /// Only updates the pictures of profiles already known; unknown ids are not added.
    /// </summary>
    private void UpdateFacebookPicturesFromJsonData(IDictionary<string,object> jsonData) {
		IList<object> dataObjects = GetFacebookUserDataObjects(jsonData);
		if (dataObjects != null) {
		    foreach(object obj in dataObjects) {
			    IDictionary<string,object> userDataObject = obj as IDictionary<string,object>;
			    string userId = SocialProfile.ParseUserID(SOCIAL_NETWORK_KEY, userDataObject);
				if (!string.IsNullOrEmpty(userId)) {
					SocialProfile profile = FindProfile(userId);
					if (profile != null) {
						profile.SetPictureUrl(SOCIAL_NETWORK_KEY, userDataObject);
					}
			    }
		    }
		}
    }

    /// <summary>
    /// Each entry's "user" value keys the profile, which is created if missing; a missing "score"
    /// key counts as 0. The scores flag is set even when the data is absent.
    /// </summary>
    private void UpdateFacebookScoresFromJsonData(IDictionary<string,object> fbJsonData) {
	    if (fbJsonData != null && fbJsonData.ContainsKey(SCORE_FB_DATA_KEY)) {
		    IList<object> scoresList = fbJsonData[SCORE_FB_DATA_KEY] as IList<object>;
		    if (scoresList != null) {
                // https://developers.facebook.com/docs/graph-api/reference/v2.0/user/scores
                foreach(object obj in scoresList) {
                    IDictionary<string,object> scoreObj = obj as IDictionary<string,object>;
				    if (scoreObj != null && scoreObj.ContainsKey(SCORE_FB_USER_KEY)) {
					    string userId = scoreObj[SCORE_FB_USER_KEY] as string;
					    SocialProfile profile = FindProfile(userId);
						if (profile == null) {
							profile = CreateAndAddProfile(userId);
                        }
					    int score = 0;
					    if (scoreObj.ContainsKey(SCORE_FB_KEY)) {
						    score = Helper.ToInt(scoreObj[SCORE_FB_KEY]);
					    }
                        UpdateProfileScore(profile, score);
				    }
			    }            
		    }
	    }
	    m_isScoresReceived = true;
    }

}
