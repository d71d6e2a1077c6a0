/*
 * Keeps text lines in a log file under the persistent data path and uploads that file's whole
 * content in a form POST from a coroutine. While an upload is in flight, Save writes to a separate
 * temporary file so the content being sent stays unchanged. On success the main file is replaced
 * by the temporary one. On failure the temporary lines are appended to the main file, which is
 * then deleted if it exceeds the size limit.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Text;

public class GameLog : MonoBehaviour 
{
    public const string STATE = "s";
    public const string LEVEL = "l";
    public const string LIVES = "lv";
    public const string SCORE = "sc";
    public const string STARS = "st";
    public const string MOVES = "m";
    public const string SHIELD = "sh";

    private const string LOG_URL = "http://203.0.113.10:4589/flume";
    /// <summary>
    /// 512,000 bytes; checked only after a failed upload.
    /// </summary>
    private const long MAX_FILE_TO_SEND_SIZE = 512 * 1000;
    private const string LOG_FILE_NAME = "log.txt";
    private const string LOG_FILE_TMP_NAME = "logtmp.txt";
    private const string SEP = " ";

    private bool m_isSending = false;
    /// <summary>
    /// Set by the first Send call; Send does nothing while it is true.
    /// </summary>
    private bool m_isTryToSend = false;

    public void Log(params object[] values)
    {
    }

    private void Save(string s)
    {
        // Appends to logtmp.txt during an upload and to log.txt otherwise, as chosen by
        // m_isSending.
        using (StreamWriter w = new StreamWriter(GetFilePath(m_isSending), true))
        {
            w.WriteLine(s);
        }
    }

    private string GetFilePath(bool isTmpFile)
    {
        string dir = Application.persistentDataPath + "/log";
        DirectoryInfo di = new DirectoryInfo(dir);
        if (!di.Exists)
        {
            di.Create();
        }

        return dir + "/" + (isTmpFile ? LOG_FILE_TMP_NAME : LOG_FILE_NAME);
    }

    private string GetLogString(bool isTmp)
    {
        string s = null;
        // StreamReader throws if the file is missing; in Send that lands in the catch block.
        using (StreamReader r = new StreamReader(GetFilePath(isTmp)))
        {
            s = r.ReadToEnd();
        }

        return s;
    }

    public void Send()
    {
        if (!m_isTryToSend)
        {
            m_isTryToSend = true;
            try
            {
                string s = GetLogString(false);
                if (!string.IsNullOrEmpty(s))
                {
                    StartCoroutine(SendLog(GetLogString(false)));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("FAIL TO SEND LOG: " + e);
            }
        }
    }

    private IEnumerator SendLog(string s)
    {
        m_isSending = true;
        WWWForm form = new WWWForm();
        string hash = Helper.ComputeHash(s + "LOG_SIGN_SALT");
        form.AddField("log", s);
        Hashtable headers = form.headers;
        headers["Authorization"] = "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes("LOG_USER:LOG_PASSWORD"));
        headers["Sign"] = hash;
        headers["game"] = "COLORSMASH";
        WWW www = new WWW(LOG_URL, form.data, headers);
        // Suspends the coroutine until the request finishes, with m_isSending true meanwhile.
        yield return www;

        m_isSending = false;
        if (www.error != null)
        {
            print(www.error);

            AddTmpToMain();
            ValidateLogSize();
        }
        else
        {
            MoveTmpToMain();
        }
    }

    private void MoveTmpToMain()
    {
        // The sent content is discarded: the main file is deleted, and any lines written during
        // the upload become the new main file.
        string path = GetFilePath(false);
        File.Delete(path);
        string tmpPath = GetFilePath(true);
        if (File.Exists(tmpPath))
        {
            File.Move(tmpPath, path);
        }
    }

    private void AddTmpToMain()
    {
        string tmpPath = GetFilePath(true);
        if (File.Exists(tmpPath))
        {
            // Trailing newlines are trimmed because Save's WriteLine adds one, which avoids a
            // blank line between the old and the appended text.
            string textTmp = GetLogString(true).TrimEnd(new char[] { '\n', '\r' });
            Save(textTmp);
            File.Delete(tmpPath);
        }
    }

    private void ValidateLogSize()
    {
        FileInfo fi = new FileInfo(GetFilePath(false));
        if (fi.Length > MAX_FILE_TO_SEND_SIZE)
        {
            fi.Delete();
        }
    }
}
