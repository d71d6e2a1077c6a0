using UnityEngine;


/// <summary>
/// Shows frames per second in its dfLabel, counted over about half a second.
/// </summary>
public class DFFPSLabel : MonoBehaviour
{
	const float UPDATE_INTERVAL = 0.5f;

	dfLabel m_label;
	float m_time = 0f;
	int m_frames = 0;

	//------------------------------------
	private void Start()
	{
		m_label = GetComponent<dfLabel>();
	}

	//------------------------------------
	private void Update()
	{
		m_time += Time.deltaTime;
		m_frames++;
		if(m_time >= UPDATE_INTERVAL)
		{
			m_label.Text = string.Format("FPS: {0:F1}", m_frames / m_time);
			m_time = 0f;
			m_frames = 0;
		}
	}
}
