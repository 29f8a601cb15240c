/*
 * Stores the game's data as files under Unity's persistentDataPath. PrepareForFirstRunning copies
 * bundled story and sys text assets there once, then converts any older plain-text saves and
 * custom hero files to Base64 .dat files. The path getters build file names from the format
 * strings below. ReadDB and WriteDB choose between Base64 and plain text from substrings of the
 * path, so save and custom hero paths must keep those substrings.
 */
using UnityEngine;
using System.IO;
public class GameDB
{
    /// <summary>
    /// Resources paths have no extension, as Resources.Load expects; {0} takes the story number, so
    /// story 3 gives database/3_story.
    /// </summary>
    static string m_default_story = "database/{0}_story";//in application and readyonly
    static string m_default_sys = "database/sansys";//in application and readyonly
    //rw
    static string m_rw_story = "{0}_story.txt";//rw
    static string m_rw_sys = "sansys.txt";//rw
    static string m_rw_save1 = "{0}_save.dat";
    static string m_rw_customheros = "customhero.dat";
    static string m_rw_customhead = "customhead";
    /// <summary>
    /// Adds a trailing slash, so callers can append the file names above directly.
    /// </summary>
    public static string GetPersistenPath()
    {
        if(string.IsNullOrEmpty(Application.persistentDataPath))
        {
            Debug.LogError("persistentDataPath=null!!!");
            Application.Quit();
        }
        return Application.persistentDataPath+"/";
    }
    /// <summary>
    /// 初始化
    /// 初始化stoy，初始化sys，不存在就覆盖
    /// </summary>
	public static void PrepareForFirstRunning(bool bForceInit = false)
	{
		// The INIT flag in PlayerPrefs stops later launches from overwriting the copied story and
		// sys files, while the migration below runs on every call.
		int initted = PlayerPrefs.GetInt("INIT", 0);
		if(initted==0 || bForceInit)
		{
            InitStoryDB();
            InitSysDB();
            PlayerPrefs.SetInt("INIT", 1);	
		}
        UpdateSavesFor135();
	}

    private static void InitStoryDB()
    {
        string pp = GetPersistenPath();
        if (!File.Exists(pp))
            Directory.CreateDirectory(pp);
        Debug.Log("STORY DB NOT EXIST, INIT...");
        // Tries story numbers 1 to 11 and skips any missing asset, so fewer files may be copied.
        for (int i = 1; i <= 11; i++)
        {
            var asset = (TextAsset)Resources.Load(string.Format(m_default_story, i));
            if (asset != null)
            {
                string filename = GetPersistenPath() + string.Format(m_rw_story, i);
                File.WriteAllBytes(filename, asset.bytes);
            }
        }
    }

    private static void InitSysDB()
    {
        string pp = GetPersistenPath();
        if (!File.Exists(pp))
            Directory.CreateDirectory(pp);
        Debug.Log("SYS DB NOT EXIST, INIT...");
        {
            var asset = (TextAsset)Resources.Load(m_default_sys);
            string filename = GetPersistenPath() + m_rw_sys;
            File.WriteAllBytes(filename, asset.bytes);
        }
    }
    /// <summary>
    /// Leaves an empty file at the slot's path, replacing any earlier one; ReadDB decodes that
    /// empty file to an empty string.
    /// </summary>
    public static void PrepeareForSave(int recordid)
    {
        string save = GetSave(recordid);
        string pp = GetPersistenPath();
        if (!File.Exists(pp))
            Directory.CreateDirectory(pp);
        if (File.Exists(save))
        {
            File.Delete(save);
        }
        var s = File.CreateText(save);
        s.Close();  
    }
    public static string GetOrgStory(string id)
    {
        return GetPersistenPath() + string.Format(m_rw_story, id);
    }
    public static string GetSave(int id)
    {
        return GetPersistenPath() + string.Format(m_rw_save1, id);
    }
    /// <summary>
    /// 本地存在，用来显示Continue
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool SaveExist(int id)
    {
        var savefile = GetSave(id);
        return File.Exists(savefile);
    }

    public static string GetCustomHeros()
    {
        return GetPersistenPath() + m_rw_customheros;
    }

    public static string GetCustomHead(int id)
    {
        string customheadpath = GetPersistenPath() + m_rw_customhead;
        if (!Directory.Exists(customheadpath))
            Directory.CreateDirectory(customheadpath);
        // Each custom head is a PNG named by its id, so id 7 gives customhead/7.png, and the
        // folder is created on demand.
        return Path.Combine(customheadpath, id.ToString() + ".png");
    }
    /// <summary>
    /// 故事入口，列出所有的故事源文件，形如{0}_story的文件
    /// </summary>
    /// <returns></returns>
    public static string[] GetFullPathOfStroys()
    {
        // Matches any file whose name contains story, not only the {0}_story.txt copies.
        return Directory.GetFiles(GetPersistenPath(), "*story*");
    }
    public static string GetSys()
    {
        return GetPersistenPath() + m_rw_sys;
    }

    public static string ReadDB(string file)
    {
        if (File.Exists(file))
        {
            // Any path containing save, including in a folder name, is read as Base64, and content
            // that is not valid Base64 makes FromBase64String throw.
            if (file.Contains("save"))
            {
                return decode(File.ReadAllText(file));
            }
            if (file.Contains(m_rw_customheros))
            {
                return decode(File.ReadAllText(file));
            }
            return File.ReadAllText(file);
        }
        return string.Empty;
    }
    public static void WriteDB(string file, string content)
    {
        string coner = content;
        // These tests must match those in ReadDB so that encoded files are decoded when read.
        if (file.Contains("save"))
        {
            coner = encode(content);
        }
        else if (file.Contains(m_rw_customheros))
        {
            coner = encode(content);
        }
        File.WriteAllText(file, coner, System.Text.Encoding.UTF8);
    }

    public static System.DateTime GetFileAttr(string s)
    {
        return File.GetLastWriteTime(s);
    }

    private static void UpdateSavesFor135()
    {
        // Each old save .txt becomes a .dat with the same base name and is then deleted, so a
        // later run finds nothing to convert.
        string[] files = Directory.GetFiles(GetPersistenPath(), "*save*.txt");
        if (files != null)
        {
            foreach (string f in files)
            {
                string incontent = File.ReadAllText(f);
                string savedat = Path.Combine(GetPersistenPath(), Path.GetFileNameWithoutExtension(f) + ".dat");
                File.WriteAllText(savedat, encode(incontent));
                File.Delete(f);
                Debug.Log("update " + f + " to " + savedat);
            }
        }
        string customheros = Path.Combine(GetPersistenPath(), "customhero.txt");
        if (File.Exists(customheros))
        {
            string incontent = File.ReadAllText(customheros);
            string savedat = Path.Combine(GetPersistenPath(), Path.GetFileNameWithoutExtension(customheros) + ".dat");
            File.WriteAllText(savedat, encode(incontent));
            File.Delete(customheros);
            Debug.Log("update " + customheros + " to " + savedat);
        }
    }
    static string decode(string s)
    {
        var bytes = System.Convert.FromBase64String(s);
        var r = System.Text.Encoding.UTF8.GetString(bytes);
        return r;
    }
    static string encode(string s)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(s);
        var r = System.Convert.ToBase64String(bytes);
        return r;
    }
    /// <summary>
    /// Sums the byte values, so bytes 1, 2 and 255 give 258.
    /// </summary>
    static int getsum(byte[] bs)
    {
        int s = 0;
        for (int i = 0; i < bs.Length; i++) s += bs[i];
        return s;
    }

    /// <summary>
    /// Compares a save file's byte sum with the int stored in PlayerPrefs under the file's base
    /// name, which defaults to 0; paths without save return true.
    /// </summary>
    static bool checksum(string filepath)
    {
        if (filepath.Contains("save"))
        {
            var sum = PlayerPrefs.GetInt(Path.GetFileNameWithoutExtension(filepath), 0);
            var bytes = File.ReadAllBytes(filepath);
            var s = getsum(bytes);
            if (s != sum) return false;
        }
        return true;
    }
}
