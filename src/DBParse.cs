/*
 * Keeps one player's progress in two Parse records and queries friends' records for leaderboards.
 * One record holds last level and total stars, and the other holds a score per level under keys
 * such as "L5". Both records are found by the social id stored under a key that the constructor
 * picks from the network name. Save calls need the record loaded first; when it is missing they
 * only start a load, which creates the record if the query finds none. Interlocked flags allow one
 * load-or-save chain per record and one query per leaderboard kind. ContinueWith callbacks may run
 * on another thread, so game-side effects are queued through UnityThreadExecutor.AddOnUpdate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Parse;

public class DBParse {
	private const string KEY_USER_ID_FACEBOOK = "fb";
	private const string KEY_USER_ID_VKONTAKTE = "vk";

	public const string CLASS_NAME_USER_LEVEL = "GameData";
	public const string CLASS_NAME_USER_SCORES = "GameScores";

	public const string KEY_LAST_LEVEL = "lvl";
	public const string KEY_TOTAL_STARS = "stars";
	public const string KEY_LEVEL_DATE = "dt";
	public const string KEY_LEVEL = "l";
	
	public const int LIMIT_FRIENDS = 30;
	/// <summary>
	/// Field that holds the player's social id in both record classes; the constructor switches it
	/// to the VK key when the network is "VK".
	/// </summary>
	public readonly string KEY_USER_ID = KEY_USER_ID_FACEBOOK;

	private ParseObject m_myObject;
	private ParseObject m_myScoresObject;
	private int m_isLongOpMyObject; // only 1 simultaneous long operation
	private int m_isLongOpMyScores; // only 1 simultaneous long operation
	/// <summary>
	/// Set to 0 when SaveLevel starts a save, and set to 1 on the main thread once that save
	/// succeeds.
	/// </summary>
	private int m_isScoreUpdated;
	/// <summary>
	/// 1 while a LoadLevels query is in flight, so repeated calls return early.
	/// </summary>
	private int m_isScoresRequesting;
	private int m_isLevelScoresRequesting;

	/// <summary>
	/// UnityThreadExecutor is initialized first because later callbacks queue main-thread work
	/// through its instance. Any network name other than "VK" keeps the Facebook key.
	/// </summary>
	public DBParse (string socialNetwork) {
		UnityThreadExecutor.Init();

		KEY_USER_ID = KEY_USER_ID_FACEBOOK;
		if(socialNetwork == "VK") {
			KEY_USER_ID = KEY_USER_ID_VKONTAKTE;
		}
	}

	public bool isScoreUpdated {
		get {
			return m_isScoreUpdated == 1;
		}
	}
	
	public bool isScoreRequesting {
		get {
			return m_isScoresRequesting == 1;
		}
	}

	/// <summary>
	/// Stamps the current UTC time and the level onto the level record. Without a loaded record it
	/// only starts LoadMyObject, so this date and level are dropped until a later call. A cancelled
	/// save is ignored silently.
	/// </summary>
	public void SaveDate(string socialId, int level) {
		if(socialId == null || socialId.Length == 0) {
			return;
		}

		if(m_myObject != null) {
			DateTime dt = DateTime.UtcNow;
			m_myObject[KEY_LEVEL_DATE] = dt;
			m_myObject[KEY_LEVEL] = level;
			m_myObject.SaveAsync().ContinueWith(t => {
				if (t.IsCanceled) {
				} else if (t.IsFaulted) {
					AggregateException exc = t.Exception;
					Debug.LogError("DBParse.SaveDate " + exc);
				} else {
					Debug.Log("DBParse.SaveDate OK: "+socialId+", "+dt+", "+level);
				}
			});
		} else {
			LoadMyObject(socialId);
		}
	}

	/// <summary>
	/// Returns early while another load or create is running, or when the cached record already
	/// belongs to this id.
	/// </summary>
	public void LoadMyObject (string socialId) {
		if(socialId == null || socialId.Length == 0 || m_isLongOpMyObject == 1) {
			return;
		}
		if(m_myObject != null && m_myObject.Get<string>(KEY_USER_ID) == socialId) {
			return;
		}

		m_myObject = null;
		Interlocked.Exchange(ref m_isLongOpMyObject, 1);

		ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_LEVEL)
			.WhereEqualTo(KEY_USER_ID, socialId);
		query.FirstOrDefaultAsync().ContinueWith(t => {
			if (t.IsCanceled) {
				Debug.Log("DBParse.LoadMyObject cancel");
				Interlocked.Exchange(ref m_isLongOpMyObject, 0);
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.LoadMyObject "+exc);
				Interlocked.Exchange(ref m_isLongOpMyObject, 0);
			} else {
				Debug.Log("DBParse.LoadMyObject SUCCESS");
				ParseObject po = t.Result;
				if(po != null) {
					m_myObject = po;
					Interlocked.Exchange(ref m_isLongOpMyObject, 0);
				} else {
					// The flag has to be 0 before CreateMyObject runs, because CreateMyObject
					// returns early while it is 1.
					Interlocked.Exchange(ref m_isLongOpMyObject, 0);
					CreateMyObject(socialId);
				}
			}
		});
	}
	
	/// <summary>
	/// Saves a new record with last level and stars at 0, and caches it only if the save succeeds.
	/// The flag is cleared on every outcome, so a failed create can be retried by a later
	/// LoadMyObject.
	/// </summary>
	private void CreateMyObject(string socialId) {
		Debug.Log("DBParse.CreateMyObject socialId="+socialId);

		if(socialId == null || socialId.Length == 0 || m_isLongOpMyObject == 1) {
			return;
		}
		Interlocked.Exchange(ref m_isLongOpMyObject, 1);

		m_myObject = null;
		ParseObject newObject = new ParseObject(CLASS_NAME_USER_LEVEL);
		newObject[KEY_USER_ID] = socialId;
		newObject[KEY_LAST_LEVEL] = 0;
		newObject[KEY_TOTAL_STARS] = 0;
		newObject.SaveAsync().ContinueWith(t => {
			if (t.IsCanceled) {
				Debug.Log("DBParse.CreateMyObject cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.CreateMyObject "+exc);
			} else {
				Debug.Log("DBParse.CreateMyObject SUCCESS");
				m_myObject = newObject;
			}
			Interlocked.Exchange(ref m_isLongOpMyObject, 0);
		});
	}

	/// <summary>
	/// Writes level and stars into the cached record. isScoreUpdated stays false until a successful
	/// save, then turns true on the main thread together with Backup.instance.socialScoreForUpdate
	/// being reset to -1. Without a loaded record these values are not written; only a load is
	/// started.
	/// </summary>
	public void SaveLevel(string socialId, int level, int totalStars) {
		if(socialId == null || socialId.Length == 0) {
			return;
		}

		if(m_myObject != null) {
			Interlocked.Exchange(ref m_isScoreUpdated, 0);
			m_myObject[KEY_LAST_LEVEL] = level;
			m_myObject[KEY_TOTAL_STARS] = totalStars;
			m_myObject.SaveAsync().ContinueWith(t => {
				if (t.IsCanceled) {
				} else if (t.IsFaulted) {
					AggregateException exc = t.Exception;
					Debug.LogError("DBParse.SaveLevel " + exc);
				} else {
					Debug.Log("DBParse.SaveLevel OK: "+socialId+", "+level+", "+totalStars);
					UnityThreadExecutor.instance.AddOnUpdate(() => {
						Interlocked.Exchange(ref m_isScoreUpdated, 1);
						Backup.instance.socialScoreForUpdate = -1;
					});
				}
			});
		} else {
			LoadMyObject(socialId);
		}
	}

	/// <summary>
	/// Fetches level records for the given ids, highest last level first and capped at
	/// LIMIT_FRIENDS (30), and passes them to UpdateFriendsScores on the main thread. If the user
	/// is no longer logged in when that callback runs, the results are discarded.
	/// </summary>
	public void LoadLevels(IList<string> socialIds, SocialConnect socialConnect) {
		if(m_isScoresRequesting == 1 || socialIds.Count == 0) {
			return;
		}
		ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_LEVEL)
			.WhereContainedIn(KEY_USER_ID, socialIds)
			.OrderByDescending(KEY_LAST_LEVEL)
				.Limit(LIMIT_FRIENDS)
				;
		Interlocked.Exchange(ref m_isScoresRequesting, 1);
		query.FindAsync().ContinueWith(t => {
			Interlocked.Exchange(ref m_isScoresRequesting, 0);
			if (t.IsCanceled) {
				Debug.Log("DBParse.LoadLevels cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.LoadLevels "+exc);
			} else {
				UnityThreadExecutor.instance.AddOnUpdate(() => {
					if(socialConnect.isLoggedIn) {
						IEnumerable<ParseObject> results = t.Result;
						IList<ScoreData> data = new List<ScoreData>();
						foreach (ParseObject po in results) {
							ScoreData scoreData = new ScoreData(
								po.Get<string>(KEY_USER_ID),
								po.Get<int>(KEY_LAST_LEVEL),
								po.Get<int>(KEY_TOTAL_STARS)
							);
							data.Add(scoreData);
						}

						socialConnect.UpdateFriendsScores(data);
					}
				});
			}
		});
	}

	/// <summary>
	/// Uploads the scores that LevelsRubySystem reports as not socially saved. It refetches the
	/// server record first, then writes a score only where the field is missing or lower. For
	/// example, a stored "L3" of 120 stays when the local score is 100 and becomes 150 when the
	/// local score is 150. Scores are marked saved and the levels persisted only after a successful
	/// save. Without a cached record it loads or creates one, and that step calls this method
	/// again.
	/// </summary>
	public void UpdateLevelsScores(string socialId, LevelsRubySystem levelsStarsSystem) {
		Debug.Log("1 UpdateLevelsScores "+socialId+", "+m_isLongOpMyScores);
		if(socialId == null || socialId.Length == 0 || m_isLongOpMyScores == 1) {
			return;
		}

		IList<LevelScore> lst = levelsStarsSystem.FindSocialNotSaved();

		Debug.Log("2 UpdateLevelsScores "+socialId+", "+lst.Count);

		if(lst.Count == 0) {
			return;
		}

		if(m_myScoresObject != null) {
			Interlocked.Exchange(ref m_isLongOpMyScores, 1);

			m_myScoresObject.FetchAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					Interlocked.Exchange(ref m_isLongOpMyScores, 0);
					AggregateException exc = t.Exception;
					Debug.LogError("DBParse.UpdateLevelsScores FetchAsync " + exc);
				} else {
					Debug.Log("DBParse.UpdateLevelsScores FetchAsync SUCCESS");
					bool needToSave = false;
					foreach(LevelScore score in lst) {
						// Level 7 maps to field "L7".
						string key = "L"+score.levelNum;
						if(!m_myScoresObject.ContainsKey(key) || m_myScoresObject.Get<int>(key) < score.score) {
							m_myScoresObject[key] = score.score;
							needToSave = true;
						}
					}

					// When no field was raised, nothing is saved and the scores stay unmarked, so
					// the next call offers them again.
					if(needToSave) {
						m_myScoresObject.SaveAsync().ContinueWith(t1 => {
							Interlocked.Exchange(ref m_isLongOpMyScores, 0);
							if (t1.IsFaulted) {
								AggregateException exc = t1.Exception;
								Debug.LogError("DBParse.UpdateLevelsScores SaveAsync " + exc);
							} else {
								Debug.Log("DBParse.UpdateLevelsScores SaveAsync SUCCESS");
								UnityThreadExecutor.instance.AddOnUpdate(() => {
									foreach(LevelScore score in lst) {
										score.SocialSaved();
									}
									levelsStarsSystem.SaveLevels();
								});
							}
						});
					} else {
						Interlocked.Exchange(ref m_isLongOpMyScores, 0);
					}
				}
			});

		} else {
			LoadMyScoresObject(socialId, levelsStarsSystem);
		}
	}

	/// <summary>
	/// The flag is cleared at the start of the callback so that the queued UpdateLevelsScores or
	/// CreateMyScoresObject call is not blocked by it. A found record is cached, and an empty
	/// result leads to creating one.
	/// </summary>
	public void LoadMyScoresObject (string socialId, LevelsRubySystem levelsStarsSystem) {
		if(socialId == null || socialId.Length == 0 || m_isLongOpMyScores == 1) {
			return;
		}
		if(m_myScoresObject != null && m_myScoresObject.Get<string>(KEY_USER_ID) == socialId) {
			return;
		}

		Interlocked.Exchange(ref m_isLongOpMyScores, 1);
		m_myScoresObject = null;

		ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_SCORES)
			.WhereEqualTo(KEY_USER_ID, socialId);
		query.FirstOrDefaultAsync().ContinueWith(t => {
			Interlocked.Exchange(ref m_isLongOpMyScores, 0);
			if (t.IsCanceled) {
				Debug.Log("DBParse.LoadMyScoresObject cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.LoadMyScoresObject "+exc);
			} else {
				Debug.Log("DBParse.LoadMyScoresObject SUCCESS");
				ParseObject po = t.Result;
				if(po != null) {
					m_myScoresObject = po;
					UnityThreadExecutor.instance.AddOnUpdate(() => {
						UpdateLevelsScores(socialId, levelsStarsSystem);
					});
				} else {
					UnityThreadExecutor.instance.AddOnUpdate(() => {
						CreateMyScoresObject(socialId, levelsStarsSystem);
					});
				}
			}
		});
	}
	
	/// <summary>
	/// The record starts with only the social id. MakeAllNotSaved runs before the save, and after a
	/// successful save the record is cached and UpdateLevelsScores is queued to fill it.
	/// </summary>
	private void CreateMyScoresObject(string socialId, LevelsRubySystem levelsStarsSystem) {
		Debug.Log("DBParse.CreateMyScoresObject socialId="+socialId);

		if(socialId == null || socialId.Length == 0 || m_isLongOpMyScores == 1) {
			return;
		}
		Interlocked.Exchange(ref m_isLongOpMyScores, 1);
		levelsStarsSystem.MakeAllNotSaved ();

		m_myScoresObject = null;
		ParseObject newObject = new ParseObject(CLASS_NAME_USER_SCORES);
		newObject[KEY_USER_ID] = socialId;

		newObject.SaveAsync().ContinueWith(t => {
			Interlocked.Exchange(ref m_isLongOpMyScores, 0);
			if (t.IsCanceled) {
				Debug.Log("DBParse.CreateMyScoresObject cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.CreateMyScoresObject "+exc);
			} else {
				Debug.Log("DBParse.CreateMyScoresObject SUCCESS");
				m_myScoresObject = newObject;
				UnityThreadExecutor.instance.AddOnUpdate(() => {
					UpdateLevelsScores(socialId, levelsStarsSystem);
				});
			}
		});
	}
	
	/// <summary>
	/// Fetches the top 4 scores for one level from records that have field "L"+level (level 12 uses
	/// "L12"), highest first. An empty id list skips the query but still delivers an empty list, so
	/// the caller always gets a reply.
	/// </summary>
	public void LoadLevelScores(int level, IList<string> socialIds, SocialConnect socialConnect) {
		Debug.Log("1 DBParse.LoadLevelScores socialIds="+Helper.ToString<string>(socialIds)+", m_isLevelScoresRequesting ="+m_isLevelScoresRequesting);

		if(m_isLevelScoresRequesting == 1) {
			return;
		}

		Debug.Log("2 DBParse.LoadLevelScores socialIds="+Helper.ToString<string>(socialIds));

		if(socialIds.Count == 0) {
			Interlocked.Exchange(ref m_isLevelScoresRequesting, 0);
			UnityThreadExecutor.instance.AddOnUpdate(() => {
				if(socialConnect.isLoggedIn) {
					IList<LevelScoreData> data = new List<LevelScoreData>();
					socialConnect.UpdateLevelFriendsScores(level, data);
				}
			});
			return;
		}

		string FIELD = "L"+level;

		ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_SCORES)
			.WhereContainedIn(KEY_USER_ID, socialIds)
				.WhereExists(FIELD)
			.OrderByDescending(FIELD)
				.Limit(4)
				;
		Interlocked.Exchange(ref m_isLevelScoresRequesting, 1);
		query.FindAsync().ContinueWith(t => {
			Interlocked.Exchange(ref m_isLevelScoresRequesting, 0);
			if (t.IsCanceled) {
				Debug.Log("DBParse.LoadLevelScores cancel");
			} else if (t.IsFaulted) {
				AggregateException exc = t.Exception;
				Debug.LogError("DBParse.LoadLevelScores "+exc);
			} else {
				UnityThreadExecutor.instance.AddOnUpdate(() => {
					if(socialConnect.isLoggedIn) {
						IEnumerable<ParseObject> results = t.Result;
						IList<LevelScoreData> data = new List<LevelScoreData>();
						foreach (ParseObject po in results) {
							LevelScoreData scoreData = new LevelScoreData(
								po.Get<string>(KEY_USER_ID),
								po.Get<int>(FIELD)
								);
							data.Add(scoreData);
							Debug.Log("DBParse.LoadLevelScores OK: "+ scoreData);
						}
						
						socialConnect.UpdateLevelFriendsScores(level, data);
					}
				});
			}
		});
	}

	/// <summary>
	/// Removes every field starting with "L" from the cached scores record and saves without
	/// checking the result. The keys are copied first so that removal does not run while the
	/// record's own key collection is being enumerated.
	/// </summary>
	public void ResetPassedScores() {
		if(m_myScoresObject != null) {
			IList<string> keys = new List<string>(m_myScoresObject.Keys);
			for(int i=keys.Count-1; i>=0; i--) {
				string key = keys[i];
				if(key.StartsWith("L")) {
					m_myScoresObject.Remove(key);
				}
			}
			m_myScoresObject.SaveAsync();
		}
	}
}

/// <summary>
/// Class with no members besides an empty constructor.
/// </summary>
public class ParseData {
	public ParseData() {
	}
}

/// <summary>
/// One friend's level record as built by LoadLevels: social id, last level and total stars.
/// </summary>
public class ScoreData {
	public ScoreData(string socialId, int lastLevel, int totalStars) {
		m_socialId = socialId;
		m_lastLevel = lastLevel;
		m_totalStars = totalStars;
	}

	public string socialId {
		get {
			return m_socialId;
		}
	}

	public int lastLevel {
		get {
			return m_lastLevel;
		}
	}

	public int totalStars {
		get {
			return m_totalStars;
		}
	}

	public override string ToString () {
		return string.Format ("[ScoreData: socialId={0}, lastLevel={1}, totalStars={2}]", m_socialId, m_lastLevel, m_totalStars);
	}

	private string m_socialId;
	private int m_lastLevel;
	private int m_totalStars;
}

/// <summary>
/// One friend's score for a single level, built by LoadLevelScores; the level number travels
/// separately in UpdateLevelFriendsScores.
/// </summary>
public class LevelScoreData {
	public LevelScoreData(string socialId, int score) {
		m_socialId = socialId;
		m_score = score;
	}

	public string socialId {
		get {
			return m_socialId;
		}
	}

	public int score {
		get {
			return m_score;
		}
	}

	public override string ToString () {
		return string.Format ("[ScoreData: socialId={0}, score={1}]", m_socialId, m_score);
	}

	private string m_socialId;
	private int m_level;
	private int m_score;
}
