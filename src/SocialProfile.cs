/*
 * Holds one social-network user's id, names, picture URL, level and stars, with a modified flag
 * per field that callers read and reset through ClearFlags. The Parse helpers pull fields out of
 * Facebook user dictionaries, and the UpdateUser overloads fill the profile from those
 * dictionaries or from VKUserData. Level and stars are also exposed as one packed score through
 * ToScore and FromScore.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SocialProfile  {
	public readonly string id = string.Empty;
	protected string m_firstName = string.Empty;
	protected string m_lastName = string.Empty;
	protected string m_pictureUrl = string.Empty;
	
	protected int m_levelNum;
	protected int m_stars;
	
	private const string FRIEND_FB_ID_KEY = "uid";
	private const string FRIEND_FB_FIRST_NAME_KEY = "first_name";
	private const string FRIEND_FB_LAST_NAME_KEY = "last_name";
	private const string FRIEND_FB_PICTURE_URL_KEY = "pic_square";

	/// <summary>
	/// Flags start true, so a newly built profile reports isModified until ClearFlags is called.
	/// </summary>
	protected bool m_isModifiedLevel = true;
	protected bool m_isModifiedFirstName = true;
	protected bool m_isModifiedLastName = true;
	protected bool m_isModifiedStars = true;
	protected bool m_isModifiedPictureUrl = true;

	public SocialProfile(string externalId, string firstName, string lastName, string pictureUrl) {
        id = externalId;
		m_firstName = firstName;
		m_lastName = lastName;
		m_pictureUrl = pictureUrl;
	}
	
	public SocialProfile(string externalId) : this(externalId, string.Empty, string.Empty, string.Empty) { 
    }
	
	/// <summary>
	/// Chains to the empty constructor, then takes the id and copies every field through Update;
	/// all flags stay true from their initializers. A null profile leaves an empty id.
	/// </summary>
	public SocialProfile(SocialProfile profile) : this(string.Empty, string.Empty, string.Empty, string.Empty) {
		if (profile != null) {
			id = profile.id;
			Update(profile);
		}
	}

	public bool isModifiedLevel {
		get{ return m_isModifiedLevel; }
	}

	public bool isModifiedStars {
		get{ return m_isModifiedStars; }
	}

	public bool isModifiedFirstName {
		get{ return m_isModifiedFirstName; }
	}

	public bool isModifiedLastName {
		get{ return m_isModifiedLastName; }
	}

	public bool isModifiedPicture {
		get{ return m_isModifiedPictureUrl; }
	}

	public bool isModified {
		get { return m_isModifiedLevel || m_isModifiedFirstName || m_isModifiedLastName 
				|| m_isModifiedStars || m_isModifiedPictureUrl; }
	}
	
	public void ClearFlags() {
		m_isModifiedLevel = false;
		m_isModifiedFirstName = false;
		m_isModifiedLastName = false;
		m_isModifiedStars = false;
		m_isModifiedPictureUrl = false;
	}
	
	/// <summary>
	/// Compares field by field, copying and flagging only values that differ; flags that are
	/// already set are never cleared here. Returns true if any flag is set, including ones set
	/// before this call. Passing null throws on the first field access.
	/// </summary>
	public bool Update( SocialProfile profile ) {
		if (m_levelNum != profile.levelNum) {
			m_levelNum = profile.levelNum;
			m_isModifiedLevel = true;
		}
		if (m_stars != profile.stars) {
			m_stars = profile.stars;
			m_isModifiedStars = true;
		}
		if (m_firstName != profile.firstName) {
			m_firstName = profile.firstName;
			m_isModifiedFirstName = true;
		}
		if (m_lastName != profile.lastName) {
			m_lastName = profile.lastName;
			m_isModifiedLastName = true;
		}
		if (m_pictureUrl != profile.pictureUrl) {
			m_pictureUrl = profile.pictureUrl;
			m_isModifiedPictureUrl = true;
		}
		return isModified;
	}

    /// <summary>
    /// Only Facebook is handled; any other key yields null. A non-string value becomes null through
    /// the as cast, and reading a missing key through the indexer throws.
    /// </summary>
    public static string ParseUserID(string socialNetworkKey, IDictionary<string,object> userData) {
		switch(socialNetworkKey) {
		    case SocialStorage.NETWORK_FACEBOOK:
			    return userData[FRIEND_FB_ID_KEY] as string;

		    default : 	
                return null;
		}
    }

	public static string ParseFirstName(string socialNetworkKey, IDictionary<string,object> userData) {
        string result = null;
        switch(socialNetworkKey) {
		    case SocialStorage.NETWORK_FACEBOOK:
                result = userData[FRIEND_FB_FIRST_NAME_KEY] as string;
                break;
        }
        // Non-Facebook keys and non-string values both end as an empty string rather than null.
        return result ?? string.Empty;
	}

	public static string ParseLastName(string socialNetworkKey, IDictionary<string,object> userData) {
        string result = null;
        switch(socialNetworkKey) {
		    case SocialStorage.NETWORK_FACEBOOK:
                result = userData[FRIEND_FB_LAST_NAME_KEY] as string;
                break;
        }
        return result ?? string.Empty;
	}
	
	public static string ParseUserPictureUrl(string socialNetworkKey, IDictionary<string,object> userData) {
        string result = null;
        switch(socialNetworkKey) {
		    case SocialStorage.NETWORK_FACEBOOK:
                result = userData[FRIEND_FB_PICTURE_URL_KEY] as string;
			    // A URL ending in ".gif" that also contains "static" is discarded, so the profile
			    // gets an empty picture URL instead.
			    if (result != null && result.EndsWith(".gif") && result.Contains("static")) {
				   result = null;
                }
                break;
        }
        return result ?? string.Empty;
	}

	/// <summary>
	/// These setters overwrite fields directly and leave the modified flags untouched, unlike
	/// Update.
	/// </summary>
	public SocialProfile UpdateUser(string socialNetworkKey, IDictionary<string,object> userData) {
		SetFirstName(socialNetworkKey, userData);
		SetLastName(socialNetworkKey, userData);
		SetPictureUrl(socialNetworkKey, userData);
		return this;
	}
	
	/// <summary>
	/// Names are taken as given, possibly null; only a null photo_50 is replaced with an empty
	/// string.
	/// </summary>
	public SocialProfile UpdateUser(VKUserData userData) {
		m_firstName = userData.first_name;
		m_lastName = userData.last_name;
		m_pictureUrl = userData.photo_50 ?? string.Empty;
		return this;
	}

	public void SetPictureUrl(string socialNetworkKey, IDictionary<string,object> userData) {
		m_pictureUrl = ParseUserPictureUrl(socialNetworkKey, userData);
	}

	public void SetFirstName(string socialNetworkKey, IDictionary<string,object> userData) {
		m_firstName = ParseFirstName(socialNetworkKey, userData);
	}

	public void SetLastName(string socialNetworkKey, IDictionary<string,object> userData) {
		m_lastName = ParseLastName(socialNetworkKey, userData);
	}

	public string firstName {
		get{ return m_firstName; }
		set{ m_firstName = value; }
	}

	public string lastName {
		get{ return m_lastName; }
		set{ m_lastName = value; }
	}

	public string pictureUrl {
		get{ return m_pictureUrl; }
	}

	public int levelNum {
		get{ return m_levelNum; }
	}
	
	public int stars {
		get{ return m_stars; }
	}
	
	public int score {
		get{ return ToScore(m_levelNum, m_stars); }
	}

	/// <summary>
	/// Changes level and stars without setting their modified flags.
	/// </summary>
	public void SetScore(int score) {
		int levelNum, stars;
		FromScore(score, out levelNum, out stars);
		SetLevelStars(levelNum, stars);
	}

	public void SetLevelStars(int level, int stars) {
		m_levelNum = level;
		m_stars = stars;
	}

	public override string ToString() {
		return string.Format("[SocialProfile: id={0}, firstName={1}, lastName={2}, pictureUrl={3}, levelNum={4}, stars={5}]",
			id, m_firstName, m_lastName, m_pictureUrl, m_levelNum, m_stars);
	}

	/// <summary>
	/// Stars fill the part above 10000 and the level fills the last four digits, e.g. level 42 with
	/// 105 stars gives 1050042. The pair only comes back intact from FromScore when the level is
	/// between 0 and 9999.
	/// </summary>
	public static int ToScore(int levelNum, int totalStars) {
		return totalStars * 10000 + levelNum;
	}
	
	/// <summary>
	/// Reverses ToScore: 1050042 % 10000 = 42 is the level and 1050042 / 10000 = 105 is the stars.
	/// </summary>
	public static void FromScore(int score, out int levelNum, out int stars) {
		levelNum = score % 10000;
		stars = score / 10000;
	}

}
