using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Sound effects. Each effect is a child AudioSource named like its method (Click, Win, ...),
/// found in Start as MusicManager finds its tracks. A missing child is skipped. Nothing plays
/// while muted; isMuted also sets mute on every source.
/// </summary>
public class AudioSound : MonoBehaviour
{
	private IDictionary<string, AudioSource> m_sounds;
	private bool m_isMuted = false;

	private void Start()
	{
		m_sounds = new Dictionary<string, AudioSource>();
		foreach (AudioSource src in this.transform.GetComponentsInChildren<AudioSource>())
		{
			// Only the first source of a name is kept.
			if (!m_sounds.ContainsKey(src.name))
			{
				m_sounds[src.name] = src;
			}
			src.mute = m_isMuted;
		}
	}

	public bool isMuted
	{
		get { return m_isMuted; }
		set
		{
			m_isMuted = value;
			if (m_sounds != null)
			{
				foreach (AudioSource src in m_sounds.Values)
				{
					src.mute = m_isMuted;
				}
			}
		}
	}

	private void Play(string name)
	{
		AudioSource src;
		if (m_isMuted || m_sounds == null || !m_sounds.TryGetValue(name, out src))
		{
			return;
		}
		src.Play();
	}

	public void Beep() { Play("Beep"); }
	public void Brush() { Play("Brush"); }
	public void BrushSubmenu() { Play("BrushSubmenu"); }
	public void Click() { Play("Click"); }
	public void CollectFigure() { Play("CollectFigure"); }
	public void CollectPlate() { Play("CollectPlate"); }
	public void Emit() { Play("Emit"); }
	public void FlyOut() { Play("FlyOut"); }
	public void Hammer() { Play("Hammer"); }
	public void Line() { Play("Line"); }
	public void LineCombo1() { Play("LineCombo1"); }
	public void LineCombo2() { Play("LineCombo2"); }
	public void Loose() { Play("Loose"); }
	public void MapCheckPoint() { Play("MapCheckPoint"); }
	public void MapMonsterBite1() { Play("MapMonsterBite1"); }
	public void MapMonsterBite2() { Play("MapMonsterBite2"); }
	public void MapMonsterDance() { Play("MapMonsterDance"); }
	public void MapMonsterShake() { Play("MapMonsterShake"); }
	public void MonsterRemoved() { Play("MonsterRemoved"); }
	public void MovingCells() { Play("MovingCells"); }
	public void NoLine() { Play("NoLine"); }
	public void Select() { Play("Select"); }
	public void SelectInventory() { Play("SelectInventory"); }
	public void SelectTerminator() { Play("SelectTerminator"); }
	public void ShieldDisappear() { Play("ShieldDisappear"); }
	public void Star() { Play("Star"); }
	public void StartLevel() { Play("StartLevel"); }
	public void Win() { Play("Win"); }
}
