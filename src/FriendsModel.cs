using System;
using System.Collections.Generic;

/**
 * Хранит информацию, нужную для отображения в панели друзей
 */
public class FriendsModel
{
	private IDictionary<string, SocialProfile> m_profileModels;
	/// <summary>
	/// Starts true so the first update treats every level as changed.
	/// </summary>
	private bool m_isLevelsChanged = true;

	public FriendsModel()
	{
		m_profileModels = new Dictionary<string, SocialProfile>();
	}

	/**
	 * Получает информацию о пользователях из SocialStorage
	 */
	public void SetProfiles(ICollection<SocialProfile>profiles)
	{
		foreach (SocialProfile p in profiles) {
			if (m_profileModels.ContainsKey(p.id)) {
				UpdateUser(p);
			} else {
				AddUser(p);
			}
		}
	}

	/**
	 * true, если хоть один уровень из новой информации отличается от сохраненного ранее
	 */
	public bool isLevelsChanged {
		get { return m_isLevelsChanged; }
	}

	public void Clear()
	{
		m_profileModels.Clear();
		ClearFlags();
	}

	public void ClearFlags()
	{
		m_isLevelsChanged = false;
		foreach (SocialProfile mis in m_profileModels.Values) {
			mis.ClearFlags();
		}
	}

	/**
	 * Возвращает список SocialProfile, отсортированных по уровню.
	 * 
	 * В "первой" позиции - самый высокий уровень.
	 */
	public IList<SocialProfile> GetSortedUsers()
	{
		List<SocialProfile> list = new List<SocialProfile>(m_profileModels.Values);
		list.Sort(LevelComparer);
		return list;
	}

	public IList<SocialProfile> GetUnsortedUsers()
	{
		return new List<SocialProfile>(m_profileModels.Values);
	}

	private int LevelComparer(SocialProfile p1, SocialProfile p2)
	{
		// Negated comparison sorts descending, highest level first; List.Sort is unstable, so
		// equal levels may swap between sorts.
		return -p1.levelNum.CompareTo(p2.levelNum);
	}

	/**
	 * Возвращает SocialProfile для заданной userId или null, если пользователя
	 * с таким userId еще нет.
	 */
	public SocialProfile GetUser(string userId)
	{
		SocialProfile m = null;
		if (userId != null) {
			m_profileModels.TryGetValue(userId, out m);
		}
		return m;
	}

	/**
	 * Модифицирует существующего пользователя с модификацией полей. 
	 * Если profile == null - ничего не делает.
	 */
	public bool UpdateUser(SocialProfile profile)
	{
		if (profile != null) {
			SocialProfile m = GetUser(profile.id);
			if (m != null && m.Update(profile)) {
				if (m.isModifiedLevel) {
					m_isLevelsChanged = true;
				}
				return true;
			}
		}
		return false;
	}

	/**
	 * Добавляет нового пользователя с отметками об изменениях 
	 * всех полей. Если profile == null - ничего не сделает.
	 */
	public void AddUser(SocialProfile profile)
	{
		if (profile != null) {
			// Stores a copy, so later changes to the caller's profile do not reach the model
			// except through UpdateUser.
			SocialProfile m = new SocialProfile(profile);
			// A new user counts as a level change because the sorted order must be rebuilt.
			m_profileModels[m.id] = m;
			m_isLevelsChanged = true;
		}
	}

	/**
	 * Возвращает список всех userId, которые на данный момент есть в модели
	 */
	public IList<string> GetFriendIds()
	{
		return new List<string>(m_profileModels.Keys);
	}

}
