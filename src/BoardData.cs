using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using UnityEngine;

public class BoardDataFile
{
	public const string FILE_EXTENSION = ".txt";
	/// <summary>
	/// Has the same value as FILE_EXTENSION. It is used for the shared files that do not depend on
	/// the level.
	/// </summary>
	public const string TEXT_FILE_EXTENSION = ".txt";
	public const string MAP_INTRO_FILE_NAME = "intro";
	public const string MAP_ENDING_FILE_NAME = "ending";
	public const string RUBY_FACTORS_BY_LEVEL = "RubyFactorsByLevel";
	public const string INVENTORIES_BY_LEVEL = "InventoriesByLevel";
	public const string GOODS = "Goods";
	public const string TOOL_TIP_FILE_NAME = "Tooltip";
	
    protected bool m_allowEdit = true;
	protected BoardData m_boardData;
	
	protected string m_dirName;
	protected string m_baseDirName;
	protected string m_infoFileName;
	
	public BoardDataFile(GameType type, GameKind kind)
	{
		SetDirName(type, kind);
		SetInfoFileName(type, kind);
	}
	
	protected void SetDirName(GameType type, GameKind kind)
	{
		// Builds the folder key from the first letter of each enum name, upper-cased. For example,
		// a type starting with P and a kind starting with E give "PE". Two enum values that share
		// a first letter map to the same folder.
		m_dirName = string.Format("{0}{1}", 
			type.ToString().Substring(0, 1).ToUpper(), kind.ToString().Substring(0, 1).ToUpper());
	}
	
	protected void SetInfoFileName(GameType type, GameKind kind)
	{
		// The same two letters, lower-cased, after "_info_". For example, "_info_pe" is the info
		// file that sits next to the boards in the same folder.
		m_infoFileName = string.Format("_info_{0}{1}", 
			type.ToString().Substring(0, 1).ToLower(), kind.ToString().Substring(0, 1).ToLower());
	}

	public BoardData boardData
	{
		set {m_boardData = value;}
		get {return m_boardData;}
	}

	public bool allowEdit
	{
		get {return m_allowEdit;}
	}

	/// <summary>
	/// The result is cached after the first call, so the external storage lookup and directory
	/// creation run only once per instance.
	/// </summary>
	protected string FindBaseDirName()
	{
		if (m_baseDirName == null)
		{
			// Asks Android through Java interop for the external storage root and places a
			// "ColorLines" folder under it.
			AndroidJavaClass clsOS = new AndroidJavaClass("android.os.Environment");
			string path = clsOS.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getCanonicalPath");

			DirectoryInfo info = new DirectoryInfo(Path.Combine(path, "ColorLines"));
			if (!info.Exists)
				info.Create();
				
			// Checked again after Create so that a folder that still does not exist falls through
			// to the per-app persistent data path.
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
    	return FindBaseDirName() + "/bd/" + m_dirName;
    }

	public virtual string GetLevelTextDir()
	{
		return GetBoardDataDir();
	}

	protected virtual string GetTutorialBaseDir()
	{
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

    protected virtual string GetBoardDataFileName(string levelName)
    {
        return levelName + FILE_EXTENSION;
    }

    // Check if speficic board data exists on disk.
    //
    public bool BoardDataExists()
    {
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

		string path = GetBoardDataDir();
		
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		if (!dirInfo.Exists)
			dirInfo.Create();
			
        FileInfo fileInfo = new FileInfo(path + "/" + GetBoardDataFileName(m_boardData.name));
        // The old file is removed first so the new text fully replaces it. The saved flag is set
        // only after the writer is closed.
        if (fileInfo.Exists)
            fileInfo.Delete();

        StreamWriter writer = fileInfo.CreateText();
        writer.WriteLine(m_boardData.GetString());
        writer.Flush();
        writer.Close();

        m_boardData.saved = true;
    }

    // Get board data names in current directory. 
    //
    public virtual IList<string> GetSavedLevelNames(bool isFullName)
    {
    	string kindName = m_dirName + "/";
        IList<string> boards = new List<string>();
		string path = GetBoardDataDir();
	    DirectoryInfo dirInfo = new DirectoryInfo(path);
	    if (dirInfo.Exists)
	    {
			FileInfo[] info = dirInfo.GetFiles();
			foreach (FileInfo f in info)  
			{
				if (f.Extension == FILE_EXTENSION)
	            {
	            	string name = f.Name;
	            	// The info file shares this folder and extension with the boards, so it is
	            	// filtered out by its "_info_" prefix. The extension check is case-sensitive.
	            	if (!name.StartsWith("_info_"))
	            	{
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
    	bool ret = false;
        // The current board is replaced only when the file exists. On a miss the previous
        // m_boardData stays in place and false is returned.
        if (BoardDataExists(name))
        {
            FileInfo info = new FileInfo(GetBoardDataDir() + "/" + GetBoardDataFileName(name));
            StreamReader reader = info.OpenText();
            string text = reader.ReadToEnd();
            reader.Close();

			m_boardData = new BoardData(name);
			m_boardData.FromString(text);
			ret = true; 
		}

		return ret;
    }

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
	        
	        // FileMode.Create truncates an existing playlist, so a shorter list leaves no trailing
	        // old text behind.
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

	public virtual bool HasTutorial()
	{
		if (m_boardData == null)
			return false;
			
        FileInfo info = new FileInfo(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
        return info.Exists;
	}

	public virtual bool TutorialExists(string levelFullName)
	{
		// The level full name already includes the kind folder, so it is appended to the base
		// folder, not to GetTutorialDir.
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
	        // The name comes from the current board, so this needs m_boardData. Without it the
	        // method returns false before any folder is created.
	        FileInfo info = new FileInfo(GetTutorialDir() + "/" + GetBoardDataFileName(m_boardData.name));
	        
			// A null tutorial deletes the saved file rather than writing an empty one. Both cases
			// return true.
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
	/// The name is not part of the path. All levels of this type and kind share one info file, and
	/// the name only selects a section inside it.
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
            text = ParseInfoFile(reader.ReadToEnd(), name);
            reader.Close();
		}
		
		return text;
	}

	// Parse information file into text displayed in information bar.
	//
	protected virtual string ParseInfoFile(string text, string name)
	{
		// Splitting on "###" yields alternating label and text pieces, so even indexes are labels
		// and odd indexes are their texts. For example "default###A###lvl1###B" splits into
		// ["default","A","lvl1","B"]: the name "lvl1" gives "B", and any other name gives "A".
		Regex r = new Regex("###");
		string[] lines = r.Split(text);
		
		// Find text under name and text on "default" branch.
		//
		name = name.Trim();
		string labelDefault = "default";
		string textDefault = null;
		string textForName = null;
		// Only even indexes are examined as labels. A file that starts with "###" has an empty
		// first label, which shifts every later pair by one.
		for (int i = 0; i < lines.Length; i += 2)
		{
			string label = lines[i].Trim();
			// Only the first "default" entry is kept, and it is kept even when it appears after
			// other labels. A match on the name ends the scan at once, so a later duplicate label
			// is ignored.
			if (textDefault == null && label == labelDefault)
			{
				// A label at the very end with no text after it leaves its value null, so a bare
				// trailing "default" gives no fallback.
				if (i + 1 < lines.Length)
					textDefault = lines[i+1].Trim();
			}
			
			if (label == name)
			{
				if (i + 1 < lines.Length)
					textForName = lines[i+1].Trim();
				break;
			}
		}
		
		// Returns null when neither the name nor "default" is found, or when the file is empty.
		if (textForName == null && textDefault != null)
			textForName = textDefault;
			
		return textForName;
	}
	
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
            ret = ParseMapIntro(reader.ReadToEnd());
            reader.Close();
		}
		
		return ret;
	}

	/// <summary>
	/// Returns each "###"-separated section in order with no trimming. An empty file gives one
	/// empty string.
	/// </summary>
	protected virtual string[] ParseMapIntro(string text)
	{
		Regex r = new Regex("###");
		return r.Split(text);
	}
	
	public virtual string LoadRubyFactorsByLevel()
	{
		string text = null;
        // These shared files live directly in the base folder, not under a type or kind folder.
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
/// This variant reads the same data from bundled Resources text assets. It never writes: edits are
/// off, Save does nothing, and the other save methods return false.
/// </summary>
public class BoardDataAsset : BoardDataFile
{
	public BoardDataAsset(GameType type, GameKind kind)
		: base(type, kind)
	{
		m_allowEdit = false;
	}
	
	/// <summary>
	/// Resources paths are relative to a Resources folder and use forward slashes, so no storage
	/// root is prepended.
	/// </summary>
	public override string GetBoardDataDir()
    {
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
        return HasAsset(GetBoardDataDir() + "/" + GetBoardDataFileName(name));
    }

    /// <summary>
    /// Resources.Load paths leave out the file extension, so the level name is used as it is.
    /// </summary>
    protected override string GetBoardDataFileName(string levelName)
    {
        return levelName;
    }

    public override void Save()
    {
    }

    public override IList<string> GetSavedLevelNames(bool isFullName)
    {
        IList<string> boards = new List<string>();
		string kindName = GetBoardDataDir();
		// Every text asset in the folder is loaded just to read its name. Each one is unloaded
		// right away so that listing does not keep the texts in memory.
		TextAsset[] assets = Resources.LoadAll<TextAsset>(kindName);
		if (assets != null && assets.Length > 0)
		{
			foreach (TextAsset asset in assets)
			{
				// Filters out the shared info asset, which sits in the same folder as the boards.
				if (!asset.name.StartsWith("_info_"))
				{
	        		boards.Add(asset.name);
	        	}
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

    public override bool LoadBoardData(string name)
    {
    	bool ret = false;
        string path = GetBoardDataDir() + "/" + GetBoardDataFileName(name);
        TextAsset asset = Resources.Load<TextAsset>(path);
        if (asset != null)
        {
			m_boardData = new BoardData(name);
            // The asset is unloaded only after its text has been handed to the board.
            m_boardData.FromString(asset.text);
            ret = true;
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
	/// Returns null when no asset exists at the path, matching what the file-based loaders return
	/// for a missing file.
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
	
	/// <summary>
	/// An asset's existence is tested by loading it, which costs a full load each time. The asset
	/// is unloaded immediately, so only the result is kept.
	/// </summary>
	private bool HasAsset(string name)
	{
        TextAsset asset = Resources.Load<TextAsset>(name);
        bool result = (asset != null);
        if (asset != null)
            Resources.UnloadAsset(asset);
            
        return result;
	}
}
