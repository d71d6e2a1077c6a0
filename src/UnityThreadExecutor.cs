/*
 * Lets other threads queue actions that run on Unity's main thread, inside Update of a hidden,
 * persistent object that Init creates once. AddOnUpdate and the dequeue both lock the queue.
 * Update runs at most one action per frame, so a backlog of five actions takes five frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityThreadExecutor : MonoBehaviour {

	Queue<Action> m_onUpdateActions = new Queue<Action>();

	static GameObject s_unityThreadExecutor;

	public static void Init() {
		if (s_unityThreadExecutor == null) {
			s_unityThreadExecutor = new GameObject ();
			s_unityThreadExecutor.name = "~UnityThreadExecutor";
			s_instance = s_unityThreadExecutor.AddComponent<UnityThreadExecutor> ();
			s_unityThreadExecutor.isStatic = true;
			s_unityThreadExecutor.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad (s_unityThreadExecutor);
		}
	}

	static UnityThreadExecutor s_instance;
	public static UnityThreadExecutor instance {
		get {
			return s_instance;
		}
	}


	//----------------------------------------------------------------------------------

	void Update() {
		if(m_onUpdateActions.Count > 0) {
			Action action = null;
			lock(m_onUpdateActions) {
				action = m_onUpdateActions.Dequeue ();
			}
			if(action != null) {
				try {
					action ();
				} catch(Exception exception) {
					MonoBehaviour.print("UnityThreadExecutor action() ERROR " + exception);
					// The action is already dequeued at this point, so after logging and
					// rethrowing it will not run again.
					throw exception;
				}
			}

		}
	}



	//-----------------------------
	public void AddOnUpdate(Action action) {
		lock (m_onUpdateActions) {
			m_onUpdateActions.Enqueue (action);
		}
	}
}
