// Stand-in for Daikon Forge GUI (dfGUI, UI library): dfTweenVector2 and what configures it.
// Play sets the target member to EndValue at once (nothing is drawn, so no frames in between).
using System.Reflection;
using UnityEngine;

public enum dfTweenLoopType { Once = 0 }

public class dfComponentMemberInfo
{
	public Component Component;
	public string MemberName;
}

public abstract class dfTweenPlayableBase : MonoBehaviour
{
}

public class dfTweenVector2 : dfTweenPlayableBase
{
	string m_tweenName = "";
	dfComponentMemberInfo m_target;
	Vector2 m_startValue, m_endValue;
	dfTweenLoopType m_loopType;
	float m_length = 1f;

	public string TweenName { get { return m_tweenName; } set { m_tweenName = value; } }
	public dfComponentMemberInfo Target { get { return m_target; } set { m_target = value; } }
	public Vector2 StartValue { get { return m_startValue; } set { m_startValue = value; } }
	public Vector2 EndValue { get { return m_endValue; } set { m_endValue = value; } }
	public dfTweenLoopType LoopType { get { return m_loopType; } set { m_loopType = value; } }
	public float Length { get { return m_length; } set { m_length = value; } }

	public void Play()
	{
		if (m_target == null || m_target.Component == null || m_target.MemberName == null) return;
		PropertyInfo p = m_target.Component.GetType().GetProperty(m_target.MemberName);
		if (p != null && p.CanWrite && p.PropertyType == typeof(Vector2)) p.SetValue(m_target.Component, m_endValue, null);
	}
}
