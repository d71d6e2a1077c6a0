/*
 * Saves and loads game levels and the text files that go with them: tutorials, a play list, map
 * intro and ending pages, info-bar texts, tooltips, goods and per-level tables. BoardDataFile
 * reads and writes plain files under a base folder on external storage, falling back to
 * Application.persistentDataPath, with each board in a subfolder named from the first letters of
 * its GameType and GameKind. BoardDataAsset overrides the same virtual methods to read TextAssets
 * through Resources with extension-less paths, and turns every save into a no-op. Both hand board
 * text to BoardData, which turns a grid of EditorCellModel and EditorRoomModel plus a
 * BoardDataParams block into line-based text and back. Save, HasTutorial, LoadTutorial and
 * SaveTutorial use the name of the current board, so boardData must be set or LoadBoardData must
 * succeed before they do anything.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Disk-backed store; every path is built from FindBaseDirName, so the folder chosen on the first
/// call is used for the rest of the instance's life.
/// </summary>
public class BoardDataFile
{
	/// <summary>
	/// Appended to level names to form file names, and compared with FileInfo.Extension when
	/// listing, which includes the leading dot.
	/// </summary>
	public const string FILE_EXTENSION = ".txt";
	public const string TEXT_FILE_EXTENSION = ".txt";
	/// <summary>
	/// Map texts live in GetMapDir as "intro" and "ending", plus the extension on disk.
	/// </summary>
	public const string MAP_INTRO_FILE_NAME = "intro";
	public const string MAP_ENDING_FILE_NAME = "ending";
	public const string RUBY_FACTORS_BY_LEVEL = "RubyFactorsByLevel";
	public const string INVENTORIES_BY_LEVEL = "InventoriesByLevel";
	public const string GOODS = "Goods";
	public const string TOOL_TIP_FILE_NAME = "Tooltip";
	
    /// <summary>
    /// True for the disk store; BoardDataAsset sets it to false in its constructor.
    /// </summary>
    protected bool m_allowEdit = true;
	protected BoardData m_boardData;
	
	/// <summary>
	/// Two upper-case letters, e.g. type Lines and kind Survival give "LS"; the same as
	/// BoardData.typeKindShortString, so a listed full name "LS/level1" matches a board's fullName.
	/// </summary>
	protected string m_dirName;
	protected string m_baseDirName;
	/// <summary>
	/// e.g. "_info_ls"; level listings skip names starting with "_info_" so this file is never
	/// offered as a level.
	/// </summary>
	protected string m_infoFileName;
	
	public BoardDataFile(GameType type, GameKind kind)
	{
		// Both names use only the first letter of each enum name.
		SetDirName(type, kind);
		SetInfoFileName(type, kind);
	}
	
	protected void SetDirName(GameType type, GameKind kind)
	{
		m_dirName = string.Format("{0}{1}", 
			type.ToString().Substring(0, 1).ToUpper(), kind.ToString().Substring(0, 1).ToUpper());
	}
	
	protected void SetInfoFileName(GameType type, GameKind kind)
	{
		m_infoFileName = string.Format("_info_{0}{1}", 
			type.ToString().Substring(0, 1).ToLower(), kind.ToString().Substring(0, 1).ToLower());
	}

	public BoardData boardData
	{
		// The name of this board picks the file for Save and for the tutorial methods.
		set {m_boardData = value;}
		get {return m_boardData;}
	}

	public bool allowEdit
	{
		get {return m_allowEdit;}
	}

	/// <summary>
	/// Asks the Android Environment class through JNI for the canonical external storage path,
	/// creates a ColorLines folder there, and caches its full path; if the folder still does not
	/// exist, persistentDataPath is used instead.
	/// </summary>
	protected string FindBaseDirName()
	{
		if (m_baseDirName == null)
		{
			AndroidJavaClass clsOS = new AndroidJavaClass("android.os.Environment");
			string path = clsOS.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getCanonicalPath");

			DirectoryInfo info = new DirectoryInfo(Path.Combine(path, "ColorLines"));
			if (!info.Exists)
				info.Create();
			// DirectoryInfo keeps the Exists state it first read, so Refresh is needed after
			// Create for the next check to see the new folder.
			info.Refresh();
				
			if (info.Exists)
				m_baseDirName = info.FullName;
				
			if (m_baseDirName == null)
				m_baseDirName = UnityEngine.Application.persistentDataPath;
		}

		return m_baseDirName;
	}
	
	// Get directory name used to save board data in the disk. 
	public virtual string GetBoardDataDir()
    {
    	// e.g. "<base>/bd/LS".
    	return FindBaseDirName() + "/bd/" + m_dirName;
    }

	/// <summary>
	/// Info files sit beside the level files in the same folder.
	/// </summary>
	public virtual string GetLevelTextDir()
	{
		return GetBoardDataDir();
	}

	protected virtual string GetTutorialBaseDir()
	{
		// The trailing slash lets GetTutorialDir append the folder code directly and
		// TutorialExists append a full name such as "LS/level1".
		return FindBaseDirName() + "/tut/";
	}

	public virtual string GetTutorialDir()
	{
		return GetTutorialBaseDir() + m_dirName;
	}
	
	public virtual string GetMapDir()
	{
		return FindBaseDirName() + "/map";
	}

    /// <summary>
    /// The disk store adds ".txt"; BoardDataAsset returns the bare name because Resources paths
    /// carry no extension.
    /// </summary>
    protected virtual string GetBoardDataFileName(string levelName)
    {
        return levelName + FILE_EXTENSION;
    }

    // Check if speficic board data exists on disk.
    //
    public bool BoardDataExists()
    {
    	// With no current board there is no name to look up, so the answer is false instead of a
    	// null dereference.
    	if (m_boardData == null)
    		return false;
    
        return BoardDataExists(m_boardData.name);
    }

    // Check if speficic board data exists on disk.
    //
    public virtual bool BoardDataExists(string name)
    {
		string path = GetBoardDataDir();
		
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		if (!dirInfo.Exists)
			return false;

        FileInfo fileInfo = new FileInfo(path + "/" + GetBoardDataFileName(name));
        return fileInfo.Exists;
    }

    // Save current board to disk.
    //
    public virtual void Save()
    {
        if (m_boardData == null)
            return;

		// The folder is created on demand. Any IO exception goes to the caller, and in that case
		// saved is not set.
		string path = GetBoardDataDir();
		
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		if (!dirInfo.Exists)
			dirInfo.Create();
			
        FileInfo fileInfo = new FileInfo(path + "/" + GetBoardDataFileName(m_boardData.name));
        if (fileInfo.Exists)
            fileInfo.Delete();

        // WriteLine adds a newline after the text from GetString; Flush before Close pushes it all
        // to the file.
        StreamWriter writer = fileInfo.CreateText();
        writer.WriteLine(m_boardData.GetString());
        writer.Flush();
        writer.Close();

        // Marks the board as matching what is on disk until the next edit clears the flag.
        m_boardData.saved = true;
    }

    // Get board data names in current directory. 
    //
    public virtual IList<string> GetSavedLevelNames(bool isFullName)
    {
    	// With isFullName the result looks like "LS/level1", the same form as BoardData.fullName.
    	string kindName = m_dirName + "/";
        IList<string> boards = new List<string>();
		string path = GetBoardDataDir();
	    DirectoryInfo dirInfo = new DirectoryInfo(path);
	    if (dirInfo.Exists)
	    {
			FileInfo[] info = dirInfo.GetFiles();
			foreach (FileInfo f in info)  
			{
				// The comparison is exact, so only the extension exactly as in FILE_EXTENSION
				// counts.
				if (f.Extension == FILE_EXTENSION)
	            {
	            	string name = f.Name;
	            	if (!name.StartsWith("_info_"))
	            	{
	            		// "level1.txt" becomes "level1".
	            		name = name.Substring(0, name.Length - FILE_EXTENSION.Length);
	            		if (isFullName)
	            			name = kindName + name;
	                	boards.Add(name);
	                }
	            }
	        }
        }
        
        return boards;
    }
    
    public virtual IList<string> GetSavedLevelFullNames()
    {
        return GetSavedLevelNames(true);
    }

	/// <summary>
	/// Tutorial names with the folder prefix, e.g. "LS/level1"; the set keeps each name once.
	/// </summary>
	public virtual HashSet<string> GetSavedTutorialFullNamesSet()
	{
		HashSet<string> names = new HashSet<string>();
    	string kindName = m_dirName + "/";
	
		string path = GetTutorialDir();
	    DirectoryInfo dirInfo = new DirectoryInfo(path);
	    if (dirInfo.Exists)
	    {
			FileInfo[] info = dirInfo.GetFiles();
			foreach (FileInfo f in info)  
			{
				if (f.Extension == FILE_EXTENSION)
	            {
	            	string name = f.Name;
	            	name = name.Substring(0, name.Length - FILE_EXTENSION.Length);
	            	names.Add(kindName + name);
	            }
	        }
        }
        
        return names;
   	}
   	
	/// <summary>
	/// Same walk as the full-name version but without the "LS/" prefix.
	/// </summary>
	public virtual HashSet<string> GetSavedTutorialNamesSet()
	{
		HashSet<string> names = new HashSet<string>();
	
		string path = GetTutorialDir();
	    DirectoryInfo dirInfo = new DirectoryInfo(path);
	    if (dirInfo.Exists)
	    {
			FileInfo[] info = dirInfo.GetFiles();
			foreach (FileInfo f in info)  
			{
				if (f.Extension == FILE_EXTENSION)
	            {
	            	string name = f.Name;
	            	name = name.Substring(0, name.Length - FILE_EXTENSION.Length);
	            	names.Add(name);
	            }
	        }
        }
        
        return names;
   	}
   	  
   	public string[] GetSavedLevelNamesArray() 
	{
		return new List<string>(GetSavedLevelNames(false)).ToArray();
	}

    // Load speficic board data from disk.
    //
    public virtual bool LoadBoardData(string name)
    {
    	// On success the current board is replaced by a new BoardData with this name; on a miss
    	// false is returned and the previous board stays.
    	bool ret = false;
        if (BoardDataExists(name))
        {
            FileInfo info = new FileInfo(GetBoardDataDir() + "/" + GetBoardDataFileName(name));
            StreamReader reader = info.OpenText();
            string text = reader.ReadToEnd();
            reader.Close();

			m_boardData = new BoardData(name);
			// FromString overwrites type, kind, size, grid and parameters from the file text.
			m_boardData.FromString(text);
			ret = true; 
		}

		return ret;
    }

	/// <summary>
	/// Returns null both when the play list file is missing and when reading it fails; the
	/// exception is only logged.
	/// </summary>
	public virtual string LoadPlayList()
	{
		string content = null;
        FileInfo info = new FileInfo(GetMapDir() + "/playlist" + FILE_EXTENSION);
		if (info.Exists)
		{
        	try
        	{
        		using (StreamReader reader = info.OpenText())
        		{
            		content = reader.ReadToEnd();
            	}
            }
            catch (Exception e)
            {
            	Debug.LogException(e);
            }
		}
			
		return content;
	}

	public virtual bool SavePlayList(string playList)
	{
	    try
	    {
			string path = GetMapDir();
	   		if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			FileInfo info = new FileInfo(path + "/playlist" + FILE_EXTENSION);
	        
	        // FileMode.Create truncates an existing file, so a shorter play list leaves no old
	        // text behind.
	        using (StreamWriter writer = new StreamWriter(info.Open(FileMode.Create)))
	        {
				writer.Write(playList);
	        }
	        
	        return true;
	    }
	    catch (Exception e)
	    {
	    	Debug.LogException(e);
	    }
	    
	    return false;
	}

	/// <summary>
	/// Looks for "&lt;tut&gt;/LS/&lt;level&gt;.txt"; TutorialExists reaches the same file from a
	/// full name such as "LS/level1".
	/// </summary>
	public virtual bool HasTutorial()
	{
		if (m_boardData == null)
			return false;
			
        FileInfo info = new FileInfo(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
        return info.Exists;
	}

	public virtual bool TutorialExists(string levelFullName)
	{
		return File.Exists(GetTutorialBaseDir() + levelFullName + FILE_EXTENSION);
	}
	
	public virtual string LoadTutorial()
	{
		if (m_boardData == null)
			return null;
            	
		string data = null;
        FileInfo info = new FileInfo(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
		if (info.Exists)
		{
        	try
        	{
        		using (StreamReader reader = info.OpenText())
        		{
					data = reader.ReadToEnd();
					}
            }
            catch (Exception e)
            {
            	Debug.LogException(e);
            }
		}
			
		return data;
	}

	public virtual bool SaveTutorial(string tutorial)
	{
		if (m_boardData == null)
			return false;

	    try
	    {
			string path = GetTutorialDir();
	   		if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
	        FileInfo info = new FileInfo(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
	        
			// A null tutorial deletes the file; the result is still true when there was nothing to
			// delete.
			if (tutorial == null)
			{
		        if (info.Exists)
		        	info.Delete();
		    }
		    else
		    {
		        using (StreamWriter writer = new StreamWriter(info.Open(FileMode.Create)))
		        {
					writer.Write(tutorial);
		        }
		    }
			
	        return true;
	    }
	    catch (Exception e)
	    {
	    	Debug.LogException(e);
	    }
	    
	    return false;
	}
	  
	/// <summary>
	/// Checks for the single info file of this type and kind, whose labelled sections cover many
	/// levels.
	/// </summary>
	public virtual bool LevelTextExists(string name)
	{
		string path = GetLevelTextDir();
		
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		if (!dirInfo.Exists)
			return false;
			
        FileInfo fileInfo = new FileInfo(path + "/" + m_infoFileName + FILE_EXTENSION);
        return fileInfo.Exists;
	}

	// Get text displayed in information bar.
	//
	public virtual string LoadLevelText(string name)
	{
		string text = null;
		if (LevelTextExists(name))
		{
            FileInfo info = new FileInfo(GetLevelTextDir() + "/" + m_infoFileName + FILE_EXTENSION);
            StreamReader reader = info.OpenText();
            // The whole info file is parsed, and only the section for this name, or the default
            // section, is returned.
            text = ParseInfoFile(reader.ReadToEnd(), name);
            reader.Close();
		}
		
		return text;
	}

	// Parse information file into text displayed in information bar.
	//
	protected virtual string ParseInfoFile(string text, string name)
	{
		// Splitting on "###" gives alternating labels and texts. For "a###Hello###default###Hi"
		// the pieces are a, Hello, default, Hi: name "a" returns "Hello", and name "b" finds no
		// label and returns "Hi".
		Regex r = new Regex("###");
		string[] lines = r.Split(text);
		
		// Find text under name and text on "default" branch.
		//
		name = name.Trim();
		string labelDefault = "default";
		string textDefault = null;
		string textForName = null;
		// Even indexes are labels and the next index is their text, so anything before the first
		// "###" is read as a label.
		for (int i = 0; i < lines.Length; i += 2)
		{
			string label = lines[i].Trim();
			// Only the first default section is kept.
			if (textDefault == null && label == labelDefault)
			{
				if (i + 1 < lines.Length)
					textDefault = lines[i+1].Trim();
			}
			
			if (label == name)
			{
				if (i + 1 < lines.Length)
					textForName = lines[i+1].Trim();
				// The search stops at the first matching label, even when it has no text after it;
				// later duplicates are ignored.
				break;
			}
		}
		
		// A name with no section of its own falls back to the default text, or null when there is
		// none.
		if (textForName == null && textDefault != null)
			textForName = textDefault;
			
		return textForName;
	}
	
	/// <summary>
	/// Returns the pages of the intro split on "###", or null when the file is missing.
	/// </summary>
	public virtual string[] LoadMapIntro()
	{
		string[] ret = null;
        FileInfo info = new FileInfo(GetMapDir() + "/" + MAP_INTRO_FILE_NAME + FILE_EXTENSION);
		if (info.Exists)
		{
            StreamReader reader = info.OpenText();
            ret = ParseMapIntro(reader.ReadToEnd());
            reader.Close();
		}
		
		return ret;
	}

	public virtual string[] LoadMapEnding()
	{
		string[] ret = null;
        FileInfo info = new FileInfo(GetMapDir() + "/" + MAP_ENDING_FILE_NAME + FILE_EXTENSION);
		if (info.Exists)
		{
            StreamReader reader = info.OpenText();
            // The ending file uses the same "###"-separated page format as the intro.
            ret = ParseMapIntro(reader.ReadToEnd());
            reader.Close();
		}
		
		return ret;
	}

	protected virtual string[] ParseMapIntro(string text)
	{
		Regex r = new Regex("###");
		// Regex.Split keeps empty pieces, so text starting with "###" yields an empty first
		// element.
		return r.Split(text);
	}
	
	/// <summary>
	/// The per-level tables and goods sit in the root of the base folder, not under bd or map.
	/// </summary>
	public virtual string LoadRubyFactorsByLevel()
	{
		string text = null;
        FileInfo info = new FileInfo(FindBaseDirName() + "/" + RUBY_FACTORS_BY_LEVEL + TEXT_FILE_EXTENSION);
		if (info.Exists)
		{
            StreamReader reader = info.OpenText();
            text = reader.ReadToEnd();
            reader.Close();
		}
		
		return text;
	}

	public virtual string LoadInventoriesByLevel()
	{
		string text = null;
        FileInfo info = new FileInfo(FindBaseDirName() + "/" + INVENTORIES_BY_LEVEL + TEXT_FILE_EXTENSION);
		if (info.Exists)
		{
            StreamReader reader = info.OpenText();
            text = reader.ReadToEnd();
            reader.Close();
		}
		
		return text;
	}

	public virtual string[] LoadGoods()
	{
		string[] goods = null;
        FileInfo info = new FileInfo(FindBaseDirName() + "/" + GOODS + TEXT_FILE_EXTENSION);
		if (info.Exists)
		{
            StreamReader reader = info.OpenText();
            goods = ParseGoods(reader.ReadToEnd());
            reader.Close();
		}
		
		return goods;
	}

	protected virtual string[] ParseGoods(string text)
	{
		Regex r = new Regex("###");
		return r.Split(text);
	}

	/// <summary>
	/// The tooltip file uses the same label and text sections as the info file, with the name as
	/// label.
	/// </summary>
	public virtual string LoadToolTipText(string name)
	{
		string text = null;
        FileInfo info = new FileInfo(FindBaseDirName() + "/" + TOOL_TIP_FILE_NAME + TEXT_FILE_EXTENSION);
		if (info.Exists)
		{
            StreamReader reader = info.OpenText();
            text = ParseInfoFile(reader.ReadToEnd(), name);
            reader.Close();
		}
		
		return text;
	}
}

/// <summary>
/// Read-only store backed by Resources; all paths are relative to a Resources folder and have no
/// extension.
/// </summary>
public class BoardDataAsset : BoardDataFile
{
	public BoardDataAsset(GameType type, GameKind kind)
		: base(type, kind)
	{
		m_allowEdit = false;
	}
	
	public override string GetBoardDataDir()
    {
    	// e.g. "bd/LS", passed straight to Resources.Load and Resources.LoadAll.
    	return "bd/" + m_dirName;
    }

	public override string GetLevelTextDir()
	{
		return GetBoardDataDir();
	}

	protected override string GetTutorialBaseDir()
	{
		return "tut/";
	}
	
	public override string GetMapDir()
	{
		return "map";
	}

	public override bool BoardDataExists(string name)
    {
        // Existence is tested by loading the asset and unloading it again.
        return HasAsset(GetBoardDataDir() + "/" + GetBoardDataFileName(name));
    }

    protected override string GetBoardDataFileName(string levelName)
    {
        return levelName;
    }

    /// <summary>
    /// Nothing is written and saved stays as it was.
    /// </summary>
    public override void Save()
    {
    }

    public override IList<string> GetSavedLevelNames(bool isFullName)
    {
        IList<string> boards = new List<string>();
		string kindName = GetBoardDataDir();
		// Every TextAsset in the folder is loaded; no extension filter is needed because asset
		// names carry none.
		TextAsset[] assets = Resources.LoadAll<TextAsset>(kindName);
		if (assets != null && assets.Length > 0)
		{
			foreach (TextAsset asset in assets)
			{
				if (!asset.name.StartsWith("_info_"))
				{
	        		// Full names use the same "LS/level1" form as the disk store.
	        		boards.Add(isFullName ? m_dirName + "/" + asset.name : asset.name);
	        	}
				// Each asset is unloaded once its name has been read, so the listing does not keep
				// level texts in memory.
				Resources.UnloadAsset(asset);
			}
        }
        
        return boards;
    }
    
	public override HashSet<string> GetSavedTutorialNamesSet()
	{
		HashSet<string> names = new HashSet<string>();
		string kindName = GetTutorialDir();
		TextAsset[] assets = Resources.LoadAll<TextAsset>(kindName);
		if (assets != null && assets.Length > 0)
		{
			foreach (TextAsset asset in assets)
			{
				names.Add(asset.name);
				Resources.UnloadAsset(asset);
			}
        }
        
        return names;
   	}

	public override HashSet<string> GetSavedTutorialFullNamesSet()
	{
		HashSet<string> names = new HashSet<string>();
		// Built from the short names, so both sets list the same tutorials.
		foreach (string name in GetSavedTutorialNamesSet())
		{
			names.Add(m_dirName + "/" + name);
		}
		return names;
	}

    public override bool LoadBoardData(string name)
    {
    	bool ret = false;
        string path = GetBoardDataDir() + "/" + GetBoardDataFileName(name);
        // Resources.Load returns null for a missing asset, so no separate existence check is
        // needed.
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset != null)
        {
			m_boardData = new BoardData(name);
            m_boardData.FromString(asset.text);
            ret = true;
            // The asset is unloaded after FromString has taken what it needs from the text.
            Resources.UnloadAsset(asset);
        }

		return ret;
    }

	public override string LoadPlayList()
	{
		return GetAssetText(GetMapDir() + "/playlist");
	}

	public override bool SavePlayList(string playList)
	{
		// Returning false tells the caller the play list was not stored.
		return false;
	}
	
	public override bool HasTutorial()
	{
		if (m_boardData == null)
			return false;
			
		return HasAsset(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
	}

	public override bool TutorialExists(string levelFullName)
	{
		// e.g. "tut/" + "LS/level1".
		return HasAsset(GetTutorialBaseDir() + levelFullName);
	}
	
	public override string LoadTutorial()
	{
		if (m_boardData == null)
			return null;
			
		return GetAssetText(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
	}
	
	public override bool SaveTutorial(string tutorial)
	{
		return false;
	}

	public override bool LevelTextExists(string name)
	{
		// e.g. "bd/LS/_info_ls".
		return HasAsset(GetLevelTextDir() + "/" + m_infoFileName);
	}

	// Get text displayed in information bar.
	//
	public override string LoadLevelText(string name)
	{
		string text = null;
		string path = GetLevelTextDir() + "/" + m_infoFileName;
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset != null)
        {
            text = ParseInfoFile(asset.text, name);
            Resources.UnloadAsset(asset);
		}
		
		return text;
	}
	
	public override string[] LoadMapIntro()
	{
		string[] ret = null;
		string path = GetMapDir() + "/" + MAP_INTRO_FILE_NAME;
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset != null)
        {
            ret = ParseMapIntro(asset.text);
            Resources.UnloadAsset(asset);
		}
		
		return ret;
	}

	public override string[] LoadMapEnding()
	{
		string[] ret = null;
		string path = GetMapDir() + "/" + MAP_ENDING_FILE_NAME;
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset != null)
        {
            ret = ParseMapIntro(asset.text);
            Resources.UnloadAsset(asset);
		}
		
		return ret;
	}

	public override string LoadRubyFactorsByLevel()
	{
		return GetAssetText(RUBY_FACTORS_BY_LEVEL);
	}
	
	public override string LoadInventoriesByLevel()
	{
		return GetAssetText(INVENTORIES_BY_LEVEL);
	}

	public override string[] LoadGoods()
	{
		string[] goods = null;
        TextAsset asset = Resources.Load<TextAsset>(GOODS);
        if (asset != null)
        {
            // Goods are split on "###" into one entry per piece, as in the disk store.
            goods = ParseGoods(asset.text);
            Resources.UnloadAsset(asset);
		}
		
		return goods;
	}

	public override string LoadToolTipText(string name)
	{
		string text = null;
        TextAsset asset = Resources.Load<TextAsset>(TOOL_TIP_FILE_NAME);
        if (asset != null)
        {
            text = ParseInfoFile(asset.text, name);
            Resources.UnloadAsset(asset);
		}
		
		return text;
	}

	/// <summary>
	/// Returns the asset's text, or null when it is missing, and unloads the asset after reading
	/// it.
	/// </summary>
	private string GetAssetText(string name)
	{
		string data = null;
        TextAsset asset = Resources.Load<TextAsset>(name);
        if (asset != null)
        {
        	data = asset.text;
            Resources.UnloadAsset(asset);
		}
		
		return data;
	}
	
	private bool HasAsset(string name)
	{
        TextAsset asset = Resources.Load<TextAsset>(name);
        bool result = (asset != null);
        if (asset != null)
            Resources.UnloadAsset(asset);
            
        return result;
	}
}

/// <summary>
/// The level model: type, kind, the grid of cells and walls, and the parameters.
/// Text format (GetString writes it, FromString reads it; lines end with "\n"):
///   type=Lines              GameType name
///   kind=Survival           GameKind name
///   rows=9                  grid size
///   cols=9
///   general=0               isGeneralView, 1 or 0
///   cells                   then one line per board row, the top row (row rows-1) first,
///                           one token per column separated by spaces (padding is free):
///                             base: o active cell, x hole, L locking (modifier 3), B burning
///                             (modifier 4), tN any other type N;
///                             then any of: ^ > v &lt; direction Top/Right/Bottom/Left (none: moving
///                             off), sN spawn point N, f flag (fN if not 1), p plate (pN if not 1),
///                             iN info element N, mN a modifier the base letter does not give.
///   walls                   then one line per board row, top row first, one two-character token
///                           per column: left wall ('|' = 1, '.' = 0, else the digit), bottom wall
///                           ('_' = 1, '.' = 0, else the digit).
///   params                  then the BoardDataParams block as its GetString writes it
///                           (key=value lines, a bare "monsterQueue" line, the queue, "end").
/// The header keys do not collide with BoardDataParams keys and the cell and wall lines hold no
/// "=", so the whole text can go to BoardDataParams.FromString.
/// </summary>
public class BoardData
{
	private const string KEY_TYPE = "type";
	private const string KEY_KIND = "kind";
	private const string KEY_ROWS = "rows";
	private const string KEY_COLS = "cols";
	private const string KEY_GENERAL = "general";
	private const string SECTION_CELLS = "cells";
	private const string SECTION_WALLS = "walls";
	private const string SECTION_PARAMS = "params";
	/// <summary>
	/// New boards start as 9 by 9 grids.
	/// </summary>
	private const int DEFAULT_SIZE = 9;

	private string m_name;
	private GameType m_type;
	private GameKind m_kind;
	private int m_rows;
	private int m_cols;
	/// <summary>
	/// Indexed [row, col] with row 0 at the bottom, because the text lists row rows-1 first.
	/// </summary>
	private EditorCellModel[,] m_cells;
	/// <summary>
	/// One room per cell, holding that cell's left and bottom wall values.
	/// </summary>
	private EditorRoomModel[,] m_rooms;
	private BoardDataParams m_parameters;
	private bool m_isGeneralView;
	private bool m_saved;

	public BoardData(string name)
	{
		m_name = name;
		m_type = GameType.Lines;
		m_kind = GameKind.Survival;
		m_parameters = new BoardDataParams();
		// Resize on a null grid fills every position with a default cell and room.
		Resize(DEFAULT_SIZE, DEFAULT_SIZE);
	}

	/// <summary>
	/// Boards created this way are named "new" until renamed.
	/// </summary>
	public BoardData(GameType type, GameKind kind) : this("new")
	{
		m_type = type;
		m_kind = kind;
	}

	public string name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public GameType type
	{
		get { return m_type; }
	}

	public GameKind kind
	{
		get { return m_kind; }
	}

	public int rows
	{
		get { return m_rows; }
		// Setting rows or cols resizes the grids and keeps the cells that still fit.
		set { Resize(value, m_cols); }
	}

	public int cols
	{
		get { return m_cols; }
		set { Resize(m_rows, value); }
	}

	public BoardDataParams parameters
	{
		get { return m_parameters; }
	}

	public bool isGeneralView
	{
		get { return m_isGeneralView; }
		set { m_isGeneralView = value; }
	}

	public bool saved
	{
		get { return m_saved; }
		set { m_saved = value; }
	}

	public string fullName
	{
		get { return typeKindShortString + "/" + m_name; }
	}

	/// <summary>
	/// The first letters of the type and the kind, upper-cased, as BoardDataFile names the folders.
	/// </summary>
	public string typeKindShortString
	{
		get { return m_type.ToString().Substring(0, 1).ToUpper() + m_kind.ToString().Substring(0, 1).ToUpper(); }
	}

	public string typeKindString
	{
		get { return m_type.ToString() + " " + m_kind.ToString(); }
	}

	public EditorCellModel GetCell(int r, int c)
	{
		return m_cells[r, c];
	}

	public EditorRoomModel GetRoom(int r, int c)
	{
		return m_rooms[r, c];
	}

	public void SetCellModel(EditorCellModel m)
	{
		// The position comes from the model's own row and col, which must be inside the current
		// size or the array access throws.
		m_cells[m.row, m.col] = m.Clone();
		m_saved = false;
	}

	public void SetRoomModel(EditorRoomModel m)
	{
		m_rooms[m.row, m.col] = m.Clone();
		m_saved = false;
	}

	/// <summary>
	/// Keeps the cells and rooms still in range; new ones are active cells without walls.
	/// </summary>
	private void Resize(int newRows, int newCols)
	{
		// A rebuild is skipped only when the grid exists and the size is unchanged; FromString
		// sets m_cells to null to force one.
		if (m_cells != null && newRows == m_rows && newCols == m_cols)
			return;

		EditorCellModel[,] cells = new EditorCellModel[newRows, newCols];
		EditorRoomModel[,] rooms = new EditorRoomModel[newRows, newCols];
		for (int r = 0; r < newRows; ++r)
		{
			for (int c = 0; c < newCols; ++c)
			{
				// e.g. going from 9x9 to 7x10 keeps rows 0 to 6 and columns 0 to 8, adds a default
				// column 9, and drops rows 7 and 8.
				if (m_cells != null && r < m_rows && c < m_cols)
				{
					cells[r, c] = m_cells[r, c];
					rooms[r, c] = m_rooms[r, c];
				}
				else
				{
					// Defaults are type 1, written "o", with no direction and all counters zero;
					// rooms have no walls.
					cells[r, c] = new EditorCellModel(r, c, 1, Direction.None, 0, 0, 0, 0);
					rooms[r, c] = new EditorRoomModel(r, c, 0, 0);
				}
			}
		}
		m_cells = cells;
		m_rooms = rooms;
		m_rows = newRows;
		m_cols = newCols;
		m_saved = false;
	}

	/// <summary>
	/// Writes the header, the cell and wall grids top row first, then the params block, in the
	/// format FromString reads.
	/// </summary>
	public string GetString()
	{
		StringBuilder sb = new StringBuilder(4000);
		sb.Append(KEY_TYPE).Append("=").Append(m_type.ToString()).Append("\n");
		sb.Append(KEY_KIND).Append("=").Append(m_kind.ToString()).Append("\n");
		sb.Append(KEY_ROWS).Append("=").Append(m_rows).Append("\n");
		sb.Append(KEY_COLS).Append("=").Append(m_cols).Append("\n");
		sb.Append(KEY_GENERAL).Append("=").Append(m_isGeneralView ? 1 : 0).Append("\n");

		// Tokens are padded to their column's width so the columns line up.
		string[,] tokens = new string[m_rows, m_cols];
		int[] widths = new int[m_cols];
		for (int r = 0; r < m_rows; ++r)
		{
			for (int c = 0; c < m_cols; ++c)
			{
				tokens[r, c] = CellToken(m_cells[r, c]);
				// First pass finds each column's widest token, e.g. tokens "o" and "Bs2" give
				// width 3 and "o" is written as "o  ".
				widths[c] = Math.Max(widths[c], tokens[r, c].Length);
			}
		}
		sb.Append(SECTION_CELLS).Append("\n");
		for (int r = m_rows - 1; r >= 0; --r)
		{
			for (int c = 0; c < m_cols; ++c)
			{
				if (c > 0)
					sb.Append(" ");
				// The last column is not padded, so lines end without trailing spaces.
				sb.Append(c < m_cols - 1 ? tokens[r, c].PadRight(widths[c]) : tokens[r, c]);
			}
			sb.Append("\n");
		}

		sb.Append(SECTION_WALLS).Append("\n");
		for (int r = m_rows - 1; r >= 0; --r)
		{
			for (int c = 0; c < m_cols; ++c)
			{
				if (c > 0)
					sb.Append(" ");
				// e.g. left 1 and bottom 0 give "|.", left 2 and bottom 1 give "2_".
				sb.Append(WallChar(m_rooms[r, c].leftWall, '|')).Append(WallChar(m_rooms[r, c].bottomWall, '_'));
			}
			sb.Append("\n");
		}

		sb.Append(SECTION_PARAMS).Append("\n");
		// Params come last; FromString stops reading the grid at "params" but gives the whole text
		// to the params parser.
		sb.Append(m_parameters.GetString());
		return sb.ToString();
	}

	public void FromString(string text)
	{
		// Removing "\r" lets files with CRLF line ends parse the same as "\n" ones.
		text = text.Replace("\r", "");
		string[] lines = text.Split('\n');
		// A missing or unparsable rows or cols line keeps the current size.
		int rowsValue = m_rows;
		int colsValue = m_cols;
		// 0 while reading the header, 1 after "cells", 2 after "walls".
		int section = 0;
		List<string> cellLines = new List<string>();
		List<string> wallLines = new List<string>();
		foreach (string raw in lines)
		{
			string line = raw.Trim();
			if (line == SECTION_CELLS)
			{
				section = 1;
			}
			else if (line == SECTION_WALLS)
			{
				section = 2;
			}
			else if (line == SECTION_PARAMS)
			{
				// Lines after "params" are left to BoardDataParams.FromString.
				break;
			}
			else if (section == 0)
			{
				int idx = line.IndexOf('=');
				// Header lines without '=' are skipped.
				if (idx < 0)
					continue;
				string key = line.Substring(0, idx).Trim();
				string val = line.Substring(idx + 1).Trim();
				int iVal;
				if (key == KEY_TYPE)
					m_type = Helper.ToEnum<GameType>(val);
				else if (key == KEY_KIND)
					m_kind = Helper.ToEnum<GameKind>(val);
				else if (key == KEY_ROWS && int.TryParse(val, out iVal))
					rowsValue = iVal;
				else if (key == KEY_COLS && int.TryParse(val, out iVal))
					colsValue = iVal;
				else if (key == KEY_GENERAL)
					m_isGeneralView = val == "1";
			}
			else if (line.Length > 0)
			{
				if (section == 1)
					cellLines.Add(line);
				else
					wallLines.Add(line);
			}
		}

		// Clearing the grid makes Resize build all-default cells even at the same size, so cells
		// and walls missing from the text come out as defaults rather than values from the earlier
		// board.
		m_cells = null;
		Resize(rowsValue, colsValue);
		// The first line is the top row.
		for (int i = 0; i < cellLines.Count && i < m_rows; ++i)
		{
			// With rows=9 the first line fills r=8; lines beyond the row count are ignored and
			// missing lines leave the lower rows as defaults.
			int r = m_rows - 1 - i;
			string[] tokens = cellLines[i].Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
			// A short line leaves its remaining columns as defaults; extra tokens are ignored.
			for (int c = 0; c < tokens.Length && c < m_cols; ++c)
				m_cells[r, c] = ParseCellToken(r, c, tokens[c]);
		}
		for (int i = 0; i < wallLines.Count && i < m_rows; ++i)
		{
			int r = m_rows - 1 - i;
			string[] tokens = wallLines[i].Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
			for (int c = 0; c < tokens.Length && c < m_cols; ++c)
			{
				string t = tokens[c];
				// RemoveEmptyEntries means every token has at least one character; a one-character
				// token gets a bottom wall of 0.
				m_rooms[r, c] = new EditorRoomModel(r, c, WallValue(t[0], '|'), t.Length > 1 ? WallValue(t[1], '_') : 0);
			}
		}

		// A fresh params object means no values from the earlier board survive.
		m_parameters = new BoardDataParams();
		m_parameters.FromString(text);
		// The board now matches the text it was read from.
		m_saved = true;
	}

	/// <summary>
	/// e.g. type 1, modifier 3, direction Right, spawn point 2, flag 1 gives "L&gt;s2f"; type 1
	/// with modifier 5 gives "om5"; type 0 with modifier 3 gives "xm3", since L and B only take the
	/// place of "o".
	/// </summary>
	private static string CellToken(EditorCellModel cm)
	{
		StringBuilder sb = new StringBuilder(8);
		int modifier = cm.modifier;
		if (cm.type == 0)
		{
			sb.Append('x');
		}
		else if (cm.type == 1 && modifier == 3)
		{
			sb.Append('L');
			// The base letter already carries the modifier, so no "m" part is written.
			modifier = 0;
		}
		else if (cm.type == 1 && modifier == 4)
		{
			sb.Append('B');
			modifier = 0;
		}
		else if (cm.type == 1)
		{
			sb.Append('o');
		}
		else
		{
			sb.Append('t').Append(cm.type);
		}
		// Direction.None and any other value write nothing.
		switch (cm.direction)
		{
		case Direction.Top: sb.Append('^'); break;
		case Direction.Right: sb.Append('>'); break;
		case Direction.Bottom: sb.Append('v'); break;
		case Direction.Left: sb.Append('<'); break;
		}
		if (cm.spawnPoint != 0)
			sb.Append('s').Append(cm.spawnPoint);
		if (cm.flag != 0)
		{
			sb.Append('f');
			if (cm.flag != 1)
				sb.Append(cm.flag);
		}
		if (cm.plate != 0)
		{
			sb.Append('p');
			if (cm.plate != 1)
				sb.Append(cm.plate);
		}
		if (cm.infoElement != 0)
			sb.Append('i').Append(cm.infoElement);
		if (modifier != 0)
			sb.Append('m').Append(modifier);
		return sb.ToString();
	}

	/// <summary>
	/// Reads each letter with the number right after it. e.g. "t5&gt;s2p3" gives type 5, direction
	/// Right, spawn point 2 and plate 3. Unknown letters are skipped with their digits, and a later
	/// part overrides an earlier one.
	/// </summary>
	private static EditorCellModel ParseCellToken(int r, int c, string t)
	{
		int type = 1;
		int modifier = 0;
		Direction dir = Direction.None;
		int spawnPoint = 0;
		int flag = 0;
		int plate = 0;
		int infoElement = 0;
		int i = 0;
		while (i < t.Length)
		{
			char ch = t[i++];
			int start = i;
			// A '-' counts only right after the letter, so "s-1" gives spawn point -1.
			while (i < t.Length && (char.IsDigit(t[i]) || (t[i] == '-' && i == start)))
				++i;
			int num;
			// An empty or lone "-" number fails TryParse, and each case below then uses its own
			// default.
			bool hasNum = int.TryParse(t.Substring(start, i - start), out num);
			switch (ch)
			{
			case 'x': type = 0; break;
			case 'o': type = 1; break;
			case 'L': type = 1; modifier = 3; break;
			case 'B': type = 1; modifier = 4; break;
			// A bare "t" gives type 1.
			case 't': type = hasNum ? num : 1; break;
			case '^': dir = Direction.Top; break;
			case '>': dir = Direction.Right; break;
			case 'v': dir = Direction.Bottom; break;
			case '<': dir = Direction.Left; break;
			case 's': spawnPoint = hasNum ? num : 0; break;
			case 'f': flag = hasNum ? num : 1; break;
			case 'p': plate = hasNum ? num : 1; break;
			case 'i': infoElement = hasNum ? num : 0; break;
			case 'm': modifier = hasNum ? num : 0; break;
			}
		}
		EditorCellModel cm = new EditorCellModel(r, c, type, dir, spawnPoint, flag, plate, infoElement);
		// The modifier is set after construction, since the constructor takes no modifier.
		cm.modifier = modifier;
		return cm;
	}

	private static char WallChar(int value, char wallChar)
	{
		if (value == 0)
			return '.';
		if (value == 1)
			return wallChar;
		// Values other than 0 and 1 are clamped to one digit: 12 is written as '9' and reads back
		// as 9, and -1 is written as '0' and reads back as 0.
		return (char)('0' + Mathf.Clamp(value, 0, 9));
	}

	private static int WallValue(char ch, char wallChar)
	{
		if (ch == wallChar)
			return 1;
		// Digits give their value; '.' and any other character give 0.
		if (ch >= '0' && ch <= '9')
			return ch - '0';
		return 0;
	}
}
