/*
 * Finds up to four child objects named Star1 to Star4 on first use and toggles their visibility.
 * Each frame, any visible star lying at negative z is turned to face along the line from the main
 * camera.
 */
using UnityEngine;

public class LevelStars : MonoBehaviour
{
    private GameObject m_star1;
    private GameObject m_star2;
    private GameObject m_star3;
    private GameObject m_star4;

    private static Material s_lightMaterial;
    private static Material s_darkMaterial;

    bool m_isInitialized = false;

    private void Init()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            GameObject child = this.transform.GetChild(i).gameObject;
            // Only the first child with each name is kept. Missing stars stay null and are skipped
            // everywhere.
            if (m_star1 == null && child.name == "Star1") { m_star1 = child; }
            else if (m_star2 == null && child.name == "Star2") { m_star2 = child; }
            else if (m_star3 == null && child.name == "Star3") { m_star3 = child; }
            else if (m_star4 == null && child.name == "Star4") { m_star4 = child; }
        }
        m_isInitialized = true;
    }

    //==========================
    // LIGHT/DARK STARS
    //==========================
    public void Show(bool show)
    {
        if (!m_isInitialized) { Init(); }
        // Only Star1's state is checked: if it already matches, the other stars are left untouched
        // as well.
        if (m_star1 == null || m_star1.activeSelf == show) { return; }

        m_star1.SetActive(show);
        ShowStar(m_star2, show);
        ShowStar(m_star3, show);
        ShowStar(m_star4, show);
    }

    public void ShowStars(int count)
    {
        if (!m_isInitialized) { Init(); }
        // Star n is shown while count is below n, so count 2 hides Star1 and Star2 and shows Star3
        // and Star4.
        ShowStar(m_star1, count < 1);
        ShowStar(m_star2, count < 2);
        ShowStar(m_star3, count < 3);
        ShowStar(m_star4, count < 4);
    }

    private void ShowStar(GameObject obj, bool show)
    {
        if (obj != null && obj.activeSelf != show)
        {
            obj.SetActive(show);
        }
    }

    private void Update()
    {
        Billboard(m_star1);
        Billboard(m_star2);
        Billboard(m_star3);
        Billboard(m_star4);
    }

    private void Billboard(GameObject obj)
    {
        if (obj != null && obj.activeSelf)
        {
            if (obj.transform.position.z < 0f)
            {
                obj.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.position + obj.transform.position, Vector3.up);
            }
        }
    }
}
