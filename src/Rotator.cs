/*
 * Spins the object at a per-axis speed in degrees per second, each drawn once at Start from its
 * min/max range, with the min used as is when the max is not above it. If all three speeds are
 * zero, the component disables itself so Update no longer runs.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
	public float speedXmin = 0f;
	public float speedXmax = 0f;
	public float speedYmin = 0f;
	public float speedYmax = 0f;
	public float speedZmin = -10f;
	public float speedZmax = -5f;

	private float m_speedX = 0f;
	private float m_speedY = 0f;
	private float m_speedZ = 0f;


	void Start()
	{
		m_speedX = SetSpeed(speedXmin, speedXmax);
		m_speedY = SetSpeed(speedYmin, speedYmax);
		m_speedZ = SetSpeed(speedZmin, speedZmax);

		if((m_speedX == 0) && (m_speedY == 0) && (m_speedZ == 0))
		{
			enabled = false;
		}
	}


	void Update()
	{
		Vector3 angles = transform.localEulerAngles;
		angles.x += m_speedX * Time.deltaTime;
		angles.y += m_speedY * Time.deltaTime;
		angles.z += m_speedZ * Time.deltaTime;

		transform.localEulerAngles = angles;
	}

	//--------------------------------------------------------------------------
	private float SetSpeed(float minValue, float maxValue)
	{
		if (maxValue > minValue)
		{
			return Random.Range(minValue, maxValue);
		}
		return minValue;
	}
}
