/*
 * Hashes the animator parameter names "left", "right", "move", "eat" and "kill" once and hands out
 * the cached ints through read-only properties. The single instance is created lazily the first
 * time `instance` is read.
 */
using UnityEngine;

/**
 * Хранит хэши имен параметров аниматора играка.
 */
public class AnimatorId
{
	private static AnimatorId m_instance;

	private int s_left;
	private int s_right;
	private int s_move;
	private int s_eat;
	private int s_kill;

	private AnimatorId()
	{
		Init();
	}

	public static AnimatorId instance {
		get {
			if (m_instance == null) {
				m_instance = new AnimatorId();
			}
			return m_instance;
		}
	}

	private void Init()
	{
		// Animator.StringToHash gives the same int for the same name, so callers can pass these
		// ints to Animator setters in place of the strings.
		s_left = Animator.StringToHash("left");
		s_right = Animator.StringToHash("right");
		s_move = Animator.StringToHash("move");
		s_eat = Animator.StringToHash("eat");
		s_kill = Animator.StringToHash("kill");
	}

	public int left {
		get { return s_left; }
	}

	public int right {
		get { return s_right; }
	}

	public int move {
		get { return s_move; }
	}

	public int eat {
		get { return s_eat; }
	}

	public int kill {
		get { return s_kill; }
	}
	
}
