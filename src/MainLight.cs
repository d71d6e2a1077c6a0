/*
 * Swings the light's orientation on a smooth loop while the rotation effect is on, and restores
 * the rotation captured in Awake when stopped.
 */
using UnityEngine;

public class MainLight : MonoBehaviour
{ 
    private enum Effect
    {
        None,
        Rotation
    }

    private Effect m_effect;
    private Quaternion m_initialRotation;
    private float m_startTime;

    private void Awake()
    {
        m_initialRotation = transform.rotation;
        EffectRotation();
    }

    private void Update()
    {
        if (m_effect == Effect.Rotation)
        {
            // 0.085 cycles per second gives a period of about 11.8 s; pitch swings between 20 and
            // 40 degrees and yaw between -60 and -20.
            float t = (Time.time - m_startTime) * Mathf.PI * 2 * 0.085f;
            transform.eulerAngles = new Vector3(
                Mathf.Cos(t) * 10f + 30f, 
                Mathf.Sin(t) * 20f - 40f, 
                0
            );
        }
    }

    public void EffectRotation()
    {
        m_effect = Effect.Rotation;
        m_startTime = Time.time;
    }

    public void Stop()
    {
        transform.rotation = m_initialRotation;
        m_effect = Effect.None;
    }
}
