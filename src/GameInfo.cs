/*
 * Loads per-board info text and images from Resources under info/ plus the directory name, falling
 * back to a shared common text. Each load first asks Unity to unload unused assets.
 */
using UnityEngine;

public class GameInfo
{
    public GameInfo()
    {
    }

    public string Get(string dirName, string boardName)
    {
        CleanUp();
        string str = null; 
        TextAsset asset = Resources.Load<TextAsset>(GetInfoPath(dirName) + "/" + boardName);
        if (asset != null)
        {
            str = asset.text;
        }
        // A missing or empty board text falls back to common. If common is also missing, str keeps
        // its earlier value, and an empty result becomes null.
        if (asset == null || str == string.Empty)
        {
            asset = Resources.Load<TextAsset>(GetInfoPath(dirName) + "/common");
        }
        if (asset != null)
        {
            str = asset.text;
        }
        if (str == string.Empty)
        {
            str = null;
        }
        return str;
    }

    public Texture GetImg(string dirName, string boardName)
    {
        CleanUp();
        return Resources.Load<Texture2D>(GetInfoPath(dirName) + "/img/" + boardName);
    }

    public void CleanUp()
    {
        Resources.UnloadUnusedAssets();
    }

    string GetInfoPath(string dirName)
    {
        return "info/" + dirName;
    }
}
