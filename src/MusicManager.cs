/*
 * Plays one of four child AudioSources according to a MusicState, cross-fading when the state
 * changes and pausing everything when music is switched off. Start finds the sources by child
 * name, records each one's volume as its restore level, applies the saved music option and then
 * selects the current track. When the state changes and music is on, the old playing track fades
 * out and the current one fades in. Win and Loose tracks start at their set volume and are stopped
 * rather than paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour
{
	private const float FADE_IN_TIME = 0.5f;
	private const float FADE_OUT_TIME = 0.5f;

	private AudioSource m_musicGame;
	private AudioSource m_musicIntro;
	private AudioSource m_musicWin;
	private AudioSource m_musicLoose;

    private bool m_isMusic = false;

    private MusicState m_state = MusicState.Silence;
    
    /// <summary>
    /// Holds each source's volume as it was at Start; it is the fade-in target and the level Stop
    /// restores after a fade-out.
    /// </summary>
    private IDictionary<AudioSource, float> m_mapAudioVolume;

	private AudioSource m_music;
    
    void Start () 
    {
    	m_mapAudioVolume = new Dictionary<AudioSource, float>();
    	
    	foreach(AudioSource src in this.transform.GetComponentsInChildren<AudioSource>())
    	{
    		m_mapAudioVolume[src] = src.volume;
    		
			// Only the first child with each name is used; later duplicates still get a volume
			// entry.
			if(m_musicGame == null && src.name == "MusicGame")
			{
				m_musicGame = src;
			}
			else if(m_musicIntro == null && src.name == "MusicIntro")
			{
				m_musicIntro = src;
			}
			else if(m_musicWin == null && src.name == "MusicWin")
			{
				m_musicWin = src;
			}
			else if(m_musicLoose == null && src.name == "MusicLoose")
			{
				m_musicLoose = src;
			}   			
		}
        
        // The setter reacts only to a change, and m_isMusic starts false. A saved true therefore
        // calls PlayByState while the state is still Silence, which pauses everything.
        this.isMusic = Backup.instance.music; 

		SetCurrentMusic();
    }

    public bool isMusic
    {
        get { return m_isMusic; }
        set
        {
            if (value != m_isMusic)
            {
                m_isMusic = value;

                OnIsMusicChanged();
            }
        }
    }

    public MusicState state
    {
        get { return m_state; }
        set
        {
            if (value != m_state)
            {
                m_state = value;

				SetCurrentMusic();

                OnStateChanged();
            }
        }
    }

    private void OnIsMusicChanged()
    {
        if (!m_isMusic)
        {
            PauseAll();
        }
        else
        {			
			PlayByState();
        }
    }
    
    private void PauseAll()
    {    	
    	m_musicGame.Pause();
    	m_musicIntro.Pause();
    	m_musicLoose.Stop();
    	m_musicWin.Stop();
    }
    
    private void PlayByState()
    {
    	switch(m_state)
		{
		case MusicState.Silence:
			PauseAll();
			break;
		case MusicState.Game:
			m_musicGame.Play();
			break;
		case MusicState.Intro:
			m_musicIntro.Play();
			break;
		case MusicState.Win:
			m_musicWin.Play();
			break;
		case MusicState.Loose:
			m_musicLoose.Play();
			break;
		default:
			break;			
		}
    }

	/// <summary>
	/// Only the first playing non-current source, checked in the order Game, Intro, Win, Loose, is
	/// faded. Its volume tweens to 0 over FADE_OUT_TIME, then Stop restores its original volume.
	/// </summary>
	private void FadeOut()
	{
		//Looking for playing music different from current
		AudioSource playing = null;
		
		if(!IsCurrent(m_musicGame) && m_musicGame.isPlaying)
		{
			playing = m_musicGame;
		}
		else if(!IsCurrent(m_musicIntro) && m_musicIntro.isPlaying)
		{
			playing = m_musicIntro;
		}
		else if(!IsCurrent(m_musicWin) && m_musicWin.isPlaying)
		{
			playing = m_musicWin;
		}
		else if(!IsCurrent(m_musicLoose) && m_musicLoose.isPlaying)
		{
			playing = m_musicLoose;
		}
		  
		if(playing != null)
		{			
			LeanTween.value(this.gameObject, UpdateVolume, playing.volume, 0.0f, FADE_OUT_TIME).setEase(LeanTweenType.easeInSine).setOnComplete((x)=>{ Stop(playing); }).setOnUpdateParam(playing); 
		}
	}
	
	private void FadeIn()
	{
		//FadeOut and FadeIn are independent methods. So this check is correct
		if(m_music != null)
		{						
			m_music.Play();
			
			// Win and Loose start at their own volume with no fade-in.
			if(m_music != m_musicWin && m_music != m_musicLoose)
			{
				LeanTween.value(this.gameObject,UpdateVolume, 0.0f, m_mapAudioVolume[m_music], FADE_IN_TIME).setEase(LeanTweenType.easeOutSine).setOnUpdateParam(m_music);
			}							
		}	
	}
	
	private void UpdateVolume(float value, object obj)
	{
		(obj as AudioSource).volume = value;
	}
	
	/// <summary>
	/// Game and Intro are paused so they resume where they left off; Win and Loose are stopped, so
	/// they replay from the start.
	/// </summary>
	private void Stop(AudioSource a)
	{
		if(a == m_musicWin || a == m_musicLoose)
		{
			a.Stop();
		}
		else
		{
			a.Pause();
		}
		
		a.volume = m_mapAudioVolume[a];
	}

    private void OnStateChanged()
    {
        if (!m_isMusic)
        {
            return;
        }
		
		FadeOut();
		FadeIn();
    }

	private void SetCurrentMusic()
	{
		switch(m_state)
		{
		case MusicState.Silence:
			m_music = null;
			break;
		case MusicState.Game:
			m_music = m_musicGame;
			break;
		case MusicState.Intro:
			m_music = m_musicIntro;
			break;
		case MusicState.Win:
			m_music = m_musicWin;
			break;
		case MusicState.Loose:
			m_music = m_musicLoose;
			break;
		default:
			break;			
		}
	}
	
	private bool IsCurrent(AudioSource a)
	{
		return a == m_music;
	}
}
