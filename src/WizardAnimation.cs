/*
 * Plays one of two talk triggers on a child Animator at random intervals of 6 to 12 seconds. Start
 * finds the Animator and schedules the first play. Update fires the trigger once Time.time reaches
 * the scheduled moment, then schedules the next one.
 */
using UnityEngine;

/**
 *
 * Анимация стороннего наблюдателя
 *
 * */
public class WizardAnimation : MonoBehaviour 
{
    private Animator m_anim;
    private float m_nextAnimationTime;
    int[] m_triggerIds;
    
    private float m_minSeconds = 6.0f;
    private float m_maxSeconds = 12.0f;


    void Start () 
    {
        m_anim = gameObject.GetComponentInChildren<Animator>();
        if (m_anim != null)
        {
            m_triggerIds = new int[2];
            m_triggerIds[0] = Animator.StringToHash("talk1");
            m_triggerIds[1] = Animator.StringToHash("talk2");
            SetNextTime();
        }
    }

	
	void Update () 
    {
        // With no Animator, m_nextAnimationTime stays 0, so this branch runs every frame while
        // PlayAnimation does nothing.
        if (Time.time >= m_nextAnimationTime) 
        {
            PlayAnimation();
            SetNextTime();
        }
	}


    //
    // запуск анимации
    //
    private void PlayAnimation() 
    {
        if (m_anim != null) 
        {
            // The integer Range excludes its upper bound, so the index is 0 or 1.
            m_anim.SetTrigger(m_triggerIds[UnityEngine.Random.Range(0, m_triggerIds.Length)]);
        }
    }


    //
    // расчет следующего запуска анимации
    //
    private void SetNextTime() 
    {
        // The float Range includes both ends. Example: at Time.time 30, the next play falls
        // between 36 and 42.
        m_nextAnimationTime = UnityEngine.Random.Range(m_minSeconds, m_maxSeconds) + Time.time;
    }
}
