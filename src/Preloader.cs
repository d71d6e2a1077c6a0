/*
 * Draws a loading texture every GUI frame while polling Backup until the server backup is loaded.
 * It then starts loading the game scene asynchronously, once.
 */
using UnityEngine;

public class Preloader : MonoBehaviour
{
    public Texture2D loadTexture;

    private bool m_isPreloaded = false;
    private bool m_isGameLoading = false;

    private void Start()
    {
        Backup.instance.InitServerBackup("myViewerId");
    }

    private void Update()
    {
        // m_isGameLoading keeps LoadGame from running again on later frames once the backup is
        // ready.
        if (!m_isGameLoading && IsPreloaded())
        {
            m_isGameLoading = true;
            LoadGame();
        }
    }

    private void OnGUI()
    {
        ScreenSettings.instance.SetGuiMatrix();
        DrawLoadTexture();
    }

    private void DrawLoadTexture()
    {
        float textureWidth = (ScreenSettings.height / loadTexture.height) * loadTexture.width;
        // The texture's width is scaled by the ratio of screen height to texture height. The
        // rectangle fills the full height and is centred horizontally.
        Rect position = new Rect((ScreenSettings.width - textureWidth) * 0.5f, 0, textureWidth, ScreenSettings.height);

        Rect sourceRect = new Rect(0, 0, 1, 1);
        GUI.DrawTextureWithTexCoords(position, loadTexture, sourceRect);
    }

    private bool IsPreloaded()
    {
        if (!m_isPreloaded)
        {
            m_isPreloaded = Backup.instance.isServerBackupLoaded;
        }
        return m_isPreloaded;
    }

    private void LoadGame()
    {
        Application.LoadLevelAsync("GameScene");
    }

}
