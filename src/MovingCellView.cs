/*
 * Scrolls the texture of the first child object horizontally while moving is switched on by Move
 * and off by Stop.
 */
using UnityEngine;

public class MovingCellView : MonoBehaviour {

    private Vector2 m_speed;
    private bool m_isMove;
    private GameObject m_object;
	// Use this for initialization
	void Start () {
        m_speed = new Vector2(0.8f, 0f);
        m_object = transform.GetChild(0).gameObject;
	}

    // Update is called once per frame
    void Update()
    {
        // Offset grows by 0.8 per second, and scrolling pauses while the child's renderer is
        // disabled.
        if (m_isMove && m_object.renderer.enabled)
        {
            m_object.renderer.material.mainTextureOffset += m_speed * Time.deltaTime;
        }
    }

    public void Move()
    {
        m_isMove = true;
    }

    public void Stop()
    {
        m_isMove = false;
    }
}
