/*
 * Starts loading "GameScene" asynchronously in Awake, and each OnGUI call draws a label with the
 * operation's current progress value.
 */
using UnityEngine;

public class Splash : MonoBehaviour
{
	AsyncOperation m_async;

	void Awake()
	{		
		m_async = Application.LoadLevelAsync("GameScene");
	}

    void OnGUI()
    {
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Label("LOADING " + m_async.progress+"%");
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }
}
