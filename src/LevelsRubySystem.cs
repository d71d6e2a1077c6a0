/*
 * Tracks each level's best score and star count, plus a pool of rubies earned from stars, and
 * stores both through Backup. Init must run first: it builds the factors table, then loads the
 * ruby counts and then the level map. SaveLevelAndAddRubies credits only star gains to the free
 * pool. ConsumeBonus moves a fixed batch of free rubies to the used count.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelsRubySystem {
	
	public const int BONUS_RUBIES = 6;

	/// <summary>
	/// Rubies earned and not yet spent; m_usedRubies holds those spent, so their sum stays the same
	/// when a bonus is consumed.
	/// </summary>
	private int m_freeRubies;
	private int m_usedRubies;

	/// <summary>
	/// Keyed by level number; null until Init, Reset or the first stored score creates it.
	/// </summary>
	private IDictionary<int, LevelScore> m_mapLevelsScores;

	private LevelsRubyFactorsTable m_table;
	
	public LevelsRubySystem() {
	}

	public void Init() {
		m_table = new LevelsRubyFactorsTable(); 
		LoadRubies();
		LoadLevels();
	}
	
	public void ClearTable() {
		if(m_table != null) {
			m_table.Clear();
		}
	}
	
	public bool SaveLevelAndAddRubies(int level, int score, int stars) {
		int rubies = SaveLevel(level, score, stars);
		return rubies > 0;
	}
	
	public LevelsRubyFactorsTable levelsStarsFactorTable {
		get {
			return m_table;
		}
	}
		
	public bool isReadyForBonus {
		get {
			return m_freeRubies >= BONUS_RUBIES;
		}
	}
	
	public int freeRubies {
		get { 
			return m_freeRubies;
		}
	}
	
	public int totalRubies {
		get {
			return m_freeRubies + m_usedRubies;			
		} 
	}
		
	/// <summary>
	/// Example: 8 free and 0 used become 2 free and 6 used, are saved, and true is returned; with 5
	/// free nothing changes and false is returned.
	/// </summary>
	public bool ConsumeBonus() {
		bool consumed = false;
		if(m_freeRubies >= BONUS_RUBIES) {
			m_freeRubies -= BONUS_RUBIES;
			m_usedRubies += BONUS_RUBIES;
			consumed = true;
			SaveRubies();
		}
		return consumed;
	}
	
	public LevelScore GetLevelScore(int levelNum) {
		// Returns null for a level never stored, and also before the map exists.
		return m_mapLevelsScores == null || !m_mapLevelsScores.ContainsKey(levelNum) ? null : m_mapLevelsScores[levelNum];
	}
	
	public int GetStarsForLevel(int levelNum) {
		LevelScore score = GetLevelScore(levelNum);
		return score == null ? 0 : score.rubies;
	}
	
	public float GetScoreForLevel(int levelNum) {
		LevelScore score = GetLevelScore(levelNum);
		return score == null ? 0 : score.score;
	}
	
	public IList<LevelScore> FindSocialNotSaved() {
		IList<LevelScore> result = new List<LevelScore>();
		if(m_mapLevelsScores != null) {
			foreach(KeyValuePair<int, LevelScore> e in m_mapLevelsScores) {			
				LevelScore score = e.Value;
				if(score.isSocialNotSaved) {
					result.Add(score);
				}
			}
		}		
		return result;
	}
	
	public void MakeAllNotSaved() {
		foreach(KeyValuePair<int, LevelScore> e in m_mapLevelsScores) {
			LevelScore score = e.Value;
			score.SocialNotSaved();
		}		
		SaveLevels();
	}
	
	/// <summary>
	/// Replaces the map with a new empty one and writes both empty records, so the stored data
	/// matches the zeroed state.
	/// </summary>
	public void Reset() {
		m_freeRubies = 0;
		m_usedRubies = 0;
		
		m_mapLevelsScores = new Dictionary<int, LevelScore>();
		
		ClearTable();
		
		SaveLevels();		
		SaveRubies();		
	}
	
	private void AddLevelScore(LevelScore levelScore) {
		if(m_mapLevelsScores == null) {
			m_mapLevelsScores = new Dictionary<int, LevelScore>();
		}
		m_mapLevelsScores[levelScore.levelNum] = levelScore;
	}
	
	/// <summary>
	/// Returns the star gain. A new level adds all its stars; an improved score or star count adds
	/// only the difference, e.g. 2 stored and 3 earned adds 1. A better score with fewer stars
	/// keeps the stored stars and adds nothing.
	/// </summary>
	private int SaveLevel(int levelNum, int score, int stars) {
		int addStars = 0;

		LevelScore levelScore = GetLevelScore(levelNum);
		
		if(levelScore == null) {
			addStars = stars;
			// The last argument is true only when this first score is positive.
			levelScore = new LevelScore(levelNum, score, stars, score > 0);
			AddLevelScore(levelScore);
			AddStars(stars);			
			SaveLevels();
		}
		else if(score > levelScore.score || stars > levelScore.rubies) {
			int currentStars = levelScore.rubies;
			int newStars = Mathf.Max(stars, currentStars);
			addStars = newStars - currentStars;
			
			levelScore.UpdateScoreStars(score, newStars);
			AddStars(addStars);
			SaveLevels();
		}
		else if(levelScore.score > 0) {
			levelScore.SocialNotSaved();
		}
		
		return addStars;
	}
	
	private void AddStars(int count) {
		m_freeRubies += count;
		
		if(count != 0) {
			SaveRubies();
		}
	}
	
	private bool AddStarsForLevel(int level, int stars) {	
		int currentStars = GetStarsForLevel(level);
		// Clamped at zero so a lower star count never removes rubies; e.g. 3 stored and 1 given
		// adds nothing.
		int addStars = Mathf.Max(0, stars - currentStars); 
		
		if(addStars > 0) {
			AddStars(addStars);
		}
		return addStars > 0;
	}
		
	public void SaveLevels() {
		if(m_mapLevelsScores != null) {
			IList<object> levelScores = new List<object>(m_mapLevelsScores.Count);
			
			foreach(KeyValuePair<int, LevelScore> e in m_mapLevelsScores) {
				levelScores.Add(e.Value.ToDict());
			}
			
			// All records go under the single key ls, which LoadLevels reads back.
			IDictionary<string, object> dict = new Dictionary<string, object>{ { "ls", levelScores } };
			
			PersistentData d = new PersistentData(dict);
			
			Backup.instance.SaveLevelsScores(d);
		}
	}

	private void LoadLevels() {		
		m_mapLevelsScores = new Dictionary<int, LevelScore>();
		
		PersistentData d = Backup.instance.LoadLevelsScores();
		if(d != null) {
			// A missing key or a wrong type is logged, and any records read before the failure
			// stay in the map.
			try {
				IList<object> levelScores = (IList<object>)d.dict["ls"];
				foreach(System.Object o in levelScores) {
					LevelScore levelScore = LevelScore.FromDict(o as IDictionary<string, object>);
					if(levelScore != null) {
						m_mapLevelsScores[levelScore.levelNum] = levelScore;
					}
				}
			}
			catch(System.Exception e) {
				Debug.LogException(e);
			}
		}
	}
		
	private void SaveRubies() {
		IDictionary<string, object> dict = new Dictionary<string, object>{ { "used_st", m_usedRubies }, { "free_st", m_freeRubies } };		
		PersistentData d = new PersistentData(dict);
		Backup.instance.SaveRubies(d);
	}

	private void LoadRubies() {
		PersistentData d = Backup.instance.LoadRubies();
		if(d != null) {
			// Reads the same keys SaveRubies writes; with no saved record both counts keep their
			// current values.
			m_freeRubies = Helper.ToInt(d.dict["free_st"]);
			m_usedRubies = Helper.ToInt(d.dict["used_st"]);
		}
	}
	
}
