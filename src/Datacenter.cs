/*
 * Holds the whole game state in one shared Datacenter instance: stories, save slots, groups,
 * cities, heroes, relations between groups, items, formation tables, tips and face sprites.
 * Initialize must run first to create the instance and its collections. RetrieveGlobal then loads
 * the system config, custom heroes, story metadata and personal info. Retrieve next loads a story
 * or a save, links heroes to cities and groups, and builds the MetaGroup summaries, and Save
 * writes the live state back as JSON and refreshes the slot list. The remaining methods are
 * lookups, moves of heroes between cities and groups, and formulas for growth, loyalty,
 * recruiting, supplies and experience, many of them scaled by the story difficulty.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

public class Datacenter
{
    /// <summary>
    /// JSON key under which each saved hero stores its face id. RetrieveHero falls back to the
    /// hero's own id when a record lacks this key, so records without it still get a face.
    /// </summary>
    private const string DB_KEY_HERO_FACEID = "fid";
    /// <summary>
    /// LoadMetaSaves reads slots 1 through this value and appends one m_saves entry per slot, with
    /// null for an empty slot, so m_saves[i] describes slot i + 1.
    /// </summary>
    public const int SAVE_SLOTS_NUM = 4;
	/// <summary>
	/// Assigned only by Initialize, so Instance returns null until Initialize has run.
	/// </summary>
	private static Datacenter m_instance;
	public List<MetaSave> m_saves;
	/// <summary>
	/// Story metadata keyed by the index string from each story file's info block. SaveJson and
	/// MonthGone look up m_storyid here, so the current story must be present before either runs.
	/// </summary>
	public Dictionary<string, MetaStory> m_storylist;
	/// <summary>
	/// Per-group summary rows, built by RetrieveMeta after a load. UpdateMetaGroup only refreshes
	/// existing rows and never adds one for a group created later.
	/// </summary>
	public Dictionary<int, MetaGroup> m_metagroup;
	/// <summary>
	/// Groups of the loaded game keyed by id. Groups marked dead in the data are skipped on load,
	/// and GroupDead removes entries during play.
	/// </summary>
	private Dictionary<int, DataGroup> m_datagroups;
	/// <summary>
	/// Cities keyed by id. FixCustomHero and XianrenDead draw a random id from 1 to Count and use
	/// it directly as a key here.
	/// </summary>
	private Dictionary<int, DataCity> m_datacitys;
	/// <summary>
	/// Heroes of the loaded game keyed by id. Dead heroes and heroes with city 0 are not loaded,
	/// and HeroDead removes any hero that is not a xianren.
	/// </summary>
	private Dictionary<int, DataHero> m_dataheros;
	/// <summary>
	/// Custom heroes read from the custom hero file. FixCusGroup and FixCustomHero add clones of
	/// them to m_dataheros, so edits to the game copies do not reach these originals.
	/// </summary>
	public Dictionary<int, DataHero> m_custom_dataheros;

	/// <summary>
	/// City adjacency from the system config, mapping a city id to its neighbour ids. AferRetrieve
	/// indexes this map for every loaded city, so each city needs an entry.
	/// </summary>
	private Dictionary<int, List<int>> m_neighbor_city;
	/// <summary>
	/// Formation data keyed by formation, read from the "zhenxing" list of the system config.
	/// </summary>
	private Dictionary<ZHENXING, ZhenxingInfo> m_zhenxinginfo;
	/// <summary>
	/// One detail table per formation type. RetrieveSysConfigJson builds these in code and attaches
	/// each to the matching ZhenxingInfo.
	/// </summary>
	private Dictionary<ZHENXING_TYPE, ZhenxingTypeDetail> m_zhenxingDixingCost;
	/// <summary>
	/// Relation rows between groups. One row serves a pair in either order, because GetRelation
	/// matches both orders.
	/// </summary>
	private List<GroupRelation> m_relations;
	/// <summary>
	/// Item definitions from the system config. cur_heroid on each entry records the current
	/// holder, and -1 means no one holds it.
	/// </summary>
	private Dictionary<ITEM, DataItem> m_dataitems;
	
	/// <summary>
	/// Raw JSON records from the personal resource, keyed by their "id" field.
	/// </summary>
	private Dictionary<int, Dictionary<string, object>> m_personalinfo;
	/// <summary>
	/// Id of the player's group. ClearAll resets it to 0, a new game keeps it at 0, and loading a
	/// save reads it from "groupid".
	/// </summary>
	private int m_cur_group = 1;
	//timescale
	int m_year = 189;
	/// <summary>
	/// Current month. CalcMiPerJin reads this field directly.
	/// </summary>
	int m_month = 1;

	/// <summary>
	/// Index of the loaded story, taken from the info block of the file passed to Retrieve and
	/// written back by SaveJson.
	/// </summary>
	public string m_storyid = string.Empty;
	public List<int> PlayerGroups;
	/// <summary>
	/// Rebuilt from the save's optional "playerque" array on every save load. SaveJson writes it
	/// back element by element.
	/// </summary>
	public List<int> PlayerQue;
	/// <summary>
	/// Command count read from the save's "cmdnum" and copied onto the player group while groups
	/// load. SaveJson later writes the player group's m_cmdnum, not this field.
	/// </summary>
	int m_curCmdNum;
	/// <summary>
	/// Story settings such as difficulty, custom group options and relationship toggles. Many
	/// formulas below branch on m_difficult.
	/// </summary>
	public StoryConfig m_storycfg;
	/// <summary>
	/// Tip texts grouped by category, loaded once by Initialize.
	/// </summary>
	private Dictionary<string, List<string>> m_gametips;
	public DataBattle m_battle;
	
	//ret[grow][level]
	private readonly int[,] m_exptab = new int[16, 6]{ {700,1300,2600,5200,8000 ,12000},
														{1000,2000,4000,8000,16000 ,32000},
														{1000,2000,3000,4000,5000,50000},
                                                        {1200,2400,4800,9600,14400,28800},
                                                        {1300,2600,5200,8000,12000,16000},
                                                        {2400,4800,9600,12000,18000,24000},
                                                        {3000,6000,9000,12000,15000,18000},
                                                        {6000,12000,18000,27000,36000,45000},
                                                        {10000,13000,16000,19000,22000,25000},
                                                        {10000,11000,12000,30000,31000,32000},
                                                        {11000,12000,21000,22000,41000,42000},
                                                        {12000,18000,24000,36000,48000,60000},
                                                        {15000,21000,27000,33000,39000,51000},
                                                        {20000,25000,30000,35000,40000,45000},
                                                        {24000,28000,32000,36000,40000,48000},
                                                        {30000,35000,40000,45000,50000,60000},
													};
	/// <summary>
	/// Sprite cache keyed by face name, including the "-1" names used for older faces. It is
	/// created lazily because GetFaceImage and GetHeroImage can run first.
	/// </summary>
	private Dictionary<string, Sprite> m_heroimg;
	/// <summary>
	/// Ids parsed from the face list resource. GetFaceIdList appends them after the built-in range.
	/// </summary>
	private List<int> m_extrafaceid;

	public Datacenter()
	{
	}

	//=======global config
	public static Datacenter Instance {
		// Null until Initialize creates the instance.
		get {return m_instance;}
	}

   
	/// <summary>
	/// Creates the instance and its collections only on the first call; later calls do nothing. The
	/// neighbour map, formation data and items are filled later by RetrieveGlobal, but tips and
	/// extra faces are loaded here from Resources at once.
	/// </summary>
	public static void Initialize()
	{
		if (m_instance == null) {
			m_instance = new Datacenter();
			m_instance.m_storylist = new Dictionary<string, MetaStory>();
			m_instance.m_saves = new List<MetaSave>();
			m_instance.m_metagroup = new Dictionary<int, MetaGroup>();
			m_instance.m_datagroups = new Dictionary<int, DataGroup>();
			m_instance.m_datacitys = new Dictionary<int, DataCity>();
			m_instance.m_dataheros = new Dictionary<int, DataHero>();
			m_instance.m_zhenxinginfo = new Dictionary<ZHENXING, ZhenxingInfo>();
			m_instance.m_zhenxingDixingCost = new Dictionary<ZHENXING_TYPE, ZhenxingTypeDetail>();
			m_instance.m_storycfg = new StoryConfig();
			m_instance.m_relations = new List<GroupRelation>();
			m_instance.m_dataitems = new Dictionary<ITEM, DataItem>();
			m_instance.m_custom_dataheros = new Dictionary<int, DataHero>();
		    m_instance.PlayerGroups = new List<int>();
		    m_instance.m_personalinfo = new Dictionary<int, Dictionary<string, object>>();
			// The tips asset is read without a null check, so a missing resource makes this call
			// throw.
			m_instance.LoadGameTips();
			m_instance.LoadExtraFaceImages();
		}
	}
	//====================================

	
	public List<GroupRelation> Relations {
		get {
			// Returns the live list rather than a copy, so changes made by callers are written by
			// the next save.
			return m_relations;
		}
	}

    /// <summary>
    /// Rebuilds m_storylist from every story file GameDB lists. Each file must hold an "info"
    /// object with title, year, month, content, index and masterlist.
    /// </summary>
    void LoadMeteStory() {
		m_storylist.Clear ();

		string[] filelist = GameDB.GetFullPathOfStroys();
		foreach(string temppath in filelist)
		{
			string data = GameDB.ReadDB (temppath);
				
			Dictionary<string, object> jsonobj = Json.Deserialize (data) as Dictionary<string, object>;
			Dictionary<string, object> info_data = jsonobj["info"] as Dictionary<string, object>;
			MetaStory temp = new MetaStory ();
			temp.Title = Convert.ToString (info_data["title"]);
			temp.Year = Convert.ToInt32 (info_data["year"]);
			temp.Month = Convert.ToInt32 (info_data["month"]);
			temp.Content = Convert.ToString (info_data["content"]);
			temp.Index = info_data["index"].ToString();

			// The direct cast needs a string or null. A null or empty value leaves MasterList
			// empty; otherwise each comma-separated piece is added untrimmed, so "3,7" gives "3"
			// and "7".
			string masterlist = (string)info_data["masterlist"];
			if (masterlist != null && masterlist.Length > 0) {
				string[] mlist = masterlist.Split (',');
				foreach (string herostr in mlist)
					temp.MasterList.Add (herostr);
			}
			
			// On a repeated index the first story stays and the later one is only logged.
			if (m_storylist.ContainsKey(temp.Index)) {
				Debug.LogError ("m_storylist repeat story" + temp.Index + temp.Title);
			} else {
				m_storylist.Add (temp.Index, temp);
			}
		}
	}

	/// <summary>
	/// Rebuilds m_saves with exactly SAVE_SLOTS_NUM entries. A slot whose file reads as null or
	/// empty becomes a null entry, so the UI can show the slot as empty at the same position.
	/// </summary>
	public void LoadMetaSaves()
	{
		m_saves.Clear ();
		for (int i = 1; i <= SAVE_SLOTS_NUM; ++i)
		{
			string path = GameDB.GetSave(i);
			string data = GameDB.ReadDB(path);
			if (!string.IsNullOrEmpty(data))
			{
				Dictionary<string, object> jsonobj = Json.Deserialize (data) as Dictionary<string, object>;
				Dictionary<string, object> info_data = jsonobj["info"] as Dictionary<string, object>;
				Dictionary<string, object> player_data = jsonobj["player"] as Dictionary<string, object>;
				// Every non-empty save read here must contain player.storycfg, since there is no
				// key check as in RetrieveJson; the config is parsed only to get the difficulty.
				Dictionary<string, object> cfg_data = player_data["storycfg"] as Dictionary<string, object>;
				
				StoryConfig cfg = new StoryConfig();
				cfg.FromJsonSub(cfg_data);
				MetaSave temp = new MetaSave ();
				temp.Groupid = Convert.ToInt32 (player_data["groupid"]);
				temp.Year = Convert.ToInt32 (player_data["year"]);
				temp.Month = Convert.ToInt32 (player_data["month"]);
				temp.MasterName = player_data["mastername"].ToString();
				temp.Stroyid = info_data["index"].ToString();
				// SaveJson writes "datetime" with DateTime.ToBinary, so FromBinary restores the
				// save time. Data without the key falls back to the file attribute that GameDB
				// reports.
				if(info_data.ContainsKey("datetime"))
				{
					temp.Data = DateTime.FromBinary(Convert.ToInt64(info_data["datetime"]));
				}
				else
				{
					temp.Data = GameDB.GetFileAttr(path);
				}
				temp.Diff = cfg.m_difficult;
				m_saves.Add(temp);
			}
			else
			{
				m_saves.Add (null);
			}
		}
	}

	/// <summary>
	/// Empties the per-game collections and resets the player group, year and month to 0. Stories,
	/// saves, items, formation data, neighbours and custom heroes are left alone.
	/// </summary>
	void ClearAll()
	{
		m_metagroup.Clear ();
		m_datagroups.Clear ();
		m_datacitys.Clear ();
		m_dataheros.Clear ();
        m_relations.Clear();
		// The retrieve paths depend on these resets: a new game leaves m_cur_group at 0, and the
		// year and month are read again from the player block.
		m_cur_group = 0;
		m_year = 0;
		m_month = 0;
	}
    /// <summary>
    /// GameDB prepares the slot before SaveJson writes the file. SaveJson also reloads the slot
    /// list, so the new save shows up in m_saves.
    /// </summary>
    public void Save(int recordid)
	{
		string fullPath = GameDB.GetSave (recordid);
		
		Debug.Log ("saving..." + fullPath);
		GameDB.PrepeareForSave (recordid);
		SaveJson (fullPath);
		
		Debug.Log ("saved completed");
	}

    /// <summary>
    /// Loads only city ids and names from the original story file, after ClearAll has emptied the
    /// game state. Groups, heroes and all other city fields stay empty.
    /// </summary>
    public void RetrieveCitysFixData(string recordid)
    {
        ClearAll();

        string fullPath = GameDB.GetOrgStory(recordid);

        string data = GameDB.ReadDB(fullPath);
        Dictionary<string, object> jsonobj = Json.Deserialize(data) as Dictionary<string, object>;
        List<object> citys_data = jsonobj["cities"] as List<object>;
        
        foreach (object c_data in citys_data)
        {
            Dictionary<string, object> cd = c_data as Dictionary<string, object>;
            DataCity city = new DataCity();
            city.m_id = Convert.ToInt32(cd["id"]);
            city.m_name = Convert.ToString(cd["name_chn"]);
            
            // A repeated id is logged and the later city replaces the earlier one.
            if (m_datacitys.ContainsKey(city.m_id))
            {
                Debug.LogError("m_datacitys repeat key" + city.m_id.ToString());
            }
            m_datacitys[city.m_id] = city;
        }
    }

	/// <summary>
	/// Loads a fresh story when bNew is true and a numbered save slot otherwise. The order matters:
	/// RetrieveJson fills the raw data, FixCusGroup adds the custom group before linking,
	/// AferRetrieve links heroes, masters and neighbours, and RetrieveMeta then summarises the
	/// linked state.
	/// </summary>
	public void Retrieve(string recordid, bool bNew)
    {
        ClearAll();
        if (bNew)
        {
            // A new game never reads "groupid", so no loaded group matches the player id. Each
            // group's m_isplayer then comes only from its own "isplayer" key or defaults to false.
            PlayerGroup = 0;
        }
		//
		string fullPath = string.Empty;
		if(bNew)
		{
			fullPath = GameDB.GetOrgStory(recordid);
		}
		else
		{
			// For saves the id is a slot number as text, such as "2", and Convert.ToInt32 throws
			// on anything else.
			int recordnum = Convert.ToInt32(recordid);
	        fullPath = GameDB.GetSave(recordnum);
		}

		RetrieveJson (fullPath, bNew);

        // This runs before AferRetrieve so that the cloned custom heroes are linked to their start
        // city together with everyone else.
        if (bNew && m_storycfg.m_cusgroup_enable)
        {
            FixCusGroup();
        }

		// RetrieveMeta reads city ownership and group reputation, which are set during linking, so
		// it must come after AferRetrieve.
		AferRetrieve (bNew);
		RetrieveMeta ();
		
		UpdateMetaGroup ();
		Debug.Log (string.Format("retrive over. .group={0}, city={1}, hero={2}", m_datagroups.Count, m_datacitys.Count, m_dataheros.Count));
	}

	/// <summary>
	/// Parses one story or save file into the group, relation, city and hero maps, reading the
	/// sections in that order. The player block is required and supplies the year and month, and
	/// for saves the player group and queue.
	/// </summary>
	void RetrieveJson(string path, bool newgame)
	{
		string data= GameDB.ReadDB (path);
		Dictionary<string, object> jsonobj = Json.Deserialize (data) as Dictionary<string, object>;
		Dictionary<string, object> info_data = jsonobj["info"] as Dictionary<string, object>;
		m_storyid = info_data["index"].ToString();

		Dictionary<string, object> player_data = jsonobj["player"] as Dictionary<string, object>;

		// A new game keeps PlayerGroup at 0 and leaves PlayerQue as it was.
		if (newgame)
		{
		}
		else
		{
			PlayerGroup = Convert.ToInt32 (player_data ["groupid"]);

	        {
	            PlayerQue = new List<int>();
	            if (player_data.ContainsKey("playerque"))
	            {
	                List<object> playerque_data = player_data["playerque"] as List<object>;
	                foreach(object qcell in playerque_data)
	                {
	                	// Each entry is parsed through its text form, so both numbers and numeric
	                	// strings are accepted.
	                	PlayerQue.Add(int.Parse(qcell.ToString()));
	                }
	            }
	        }
		}

		m_year = Convert.ToInt32 (player_data["year"]);
		m_month = Convert.ToInt32 (player_data ["month"]);
		// Optional. When it is absent, m_curCmdNum keeps the value from an earlier load, because
		// ClearAll does not reset it.
		if (player_data.ContainsKey ("cmdnum")) {
			m_curCmdNum = Convert.ToInt32( player_data["cmdnum"]);
		}
		if (player_data.ContainsKey ("storycfg")) {
			m_storycfg.FromJsonSub(player_data["storycfg"] as Dictionary<string, object>);
		}

		List<object> groups_data = jsonobj["groups"] as List<object>;
		foreach (object group in groups_data)
		{
			Dictionary<string, object> gdc = group as Dictionary<string, object>;
			
			// Groups marked dead are skipped entirely, so every group that is loaded has m_isdead
			// false.
			bool isdead = Convert.ToInt32 (gdc["isdead"]) == 1 ? true : false;
			if (isdead) {
				continue;
			}
			
			DataGroup temp = new DataGroup();
			temp.m_id = Convert.ToInt32 (gdc["id"]);
			temp.m_masterid = Convert.ToInt32 (gdc["masterid"]);
			temp.m_isdead = isdead;
			temp.m_shengwangbase = Convert.ToInt32 (gdc["shengwang"]);
			temp.m_jin = Convert.ToInt32 (gdc["jin"]);
			temp.m_liang = Convert.ToInt32 (gdc["liang"]);
			// Unpacks the colour from a decimal string: bits 24 to 31 give red, 16 to 23 green and
			// 8 to 15 blue, and alpha is forced to 255. For example "4278190335" (0xFF0000FF)
			// gives r = 255, g = 0, b = 0. SaveJson packs the colour back the same way.
			ulong val = ulong.Parse(gdc["color"].ToString ());
			temp.m_color32 = new Color32((byte)(val >> 24),
				(byte)(val >> 16),
				(byte)(val >> 8),
				(byte)(0xff));


	        // Saves write -1 here when there is no canmou. AferRetrieve treats -1 as none and
	        // resets unknown ids to -1.
	        if(gdc.ContainsKey("canmou"))
			{
				temp.m_canmouid = Convert.ToInt32 (gdc["canmou"]);
            }
            
            // A TechData is always created, even without a "techdata" key, because SaveJson calls
            // Save on it for every group.
            temp.m_techdata = new TechData();
			if (gdc.ContainsKey ("techdata")) {
				temp.m_techdata.Retrieve (gdc ["techdata"] as Dictionary<string, object>);
			}
			

			// A repeated group id is logged and the later entry replaces the earlier one.
			if (m_datagroups.ContainsKey(temp.m_id))
			{
				Debug.LogError("m_datagroups repeat key" + temp.m_id.ToString());
			}
			m_datagroups[temp.m_id] = temp;

		    // The saved command count belongs only to the player group. Other groups keep their
		    // default count.
		    if (temp.m_id == PlayerGroup)
		    {
		        temp.m_cmdnum = m_curCmdNum;
		    }
		    
            // Saved groups carry an explicit flag. Without it, only the group whose id equals
            // PlayerGroup counts as the player.
            if (gdc.ContainsKey("isplayer"))
            {
                temp.m_isplayer = bool.Parse(gdc["isplayer"].ToString());
            }
            else
            {
                if (temp.m_id == PlayerGroup)
                {
                    temp.m_isplayer = true;
                }
                else
                {
                    temp.m_isplayer = false;
                }
            }
            
		
		}

        // Relations are taken from the file when the list exists and is non-empty. Otherwise one
        // row with hate 10 and no alliance months is made for each unordered pair of loaded
        // groups. For groups 1, 2 and 3 that gives rows (1,2), (1,3) and (2,3): the reverse pairs
        // find the existing row through GetRelation.
        List<object> rel_data = null;
        if (jsonobj.ContainsKey ("relation"))
		{
			rel_data = jsonobj["relation"] as List<object>;
		}
		if(rel_data!=null && rel_data.Count > 0)
		{
			List<object> relation_data = jsonobj["relation"] as List<object>;
			foreach(object r in relation_data)
			{
				Dictionary<string, object> rd = r as Dictionary<string, object>;
				GroupRelation rn = new GroupRelation();
				rn.m_groupA = Convert.ToInt32 (rd["groupa"]);
				rn.m_groupB = Convert.ToInt32 (rd["groupb"]);
				rn.m_hate = Convert.ToInt32 (rd["hate"]);
				rn.m_jiemeng_month = Convert.ToInt32(rd["jmm"]);
				m_relations.Add(rn);
			}
		}
		else
		{
			//fixdata
			foreach(DataGroup ga in m_datagroups.Values)
			{
				if(ga.m_isdead) continue;
				foreach(DataGroup gb in m_datagroups.Values)
				{
					if(ga.m_id == gb.m_id) continue;
					if(gb.m_isdead) continue;
					GroupRelation r = GetRelation(ga.m_id, gb.m_id);
					if(r==null)
					{
						GroupRelation rn = new GroupRelation();
						rn.m_groupA = ga.m_id;
						rn.m_groupB = gb.m_id;
						rn.m_hate = 10;
						rn.m_jiemeng_month = 0;
						m_relations.Add(rn);
					}
				}
			}

		}

		// Every city must have all of the listed keys except "yubei" and "battled", which are
		// optional.
		List<object> citys_data = jsonobj["cities"] as List<object>;
		foreach (object c_data in citys_data)
		{
			Dictionary<string, object> cd = c_data as Dictionary<string, object>;
			DataCity city = new DataCity();
			city.m_id = Convert.ToInt32 (cd["id"]);
			city.m_name = Convert.ToString (cd["name_chn"]);
			city.m_chengfang = Convert.ToInt32 (cd["chengfang"]);
			city.m_zhishui = Convert.ToInt32 (cd["zhishui"]);
			city.m_nongye = Convert.ToInt32 (cd["nongye"]);
			city.m_shangye = Convert.ToInt32 (cd["shangye"]);
			city.NongyeMax = Convert.ToInt32 (cd["nongye_max"]);
			city.ShangyeMax = Convert.ToInt32 (cd["shangye_max"]);
			city.m_renkou = Convert.ToInt32 (cd["renkou"]);
			city.m_minzhong = Convert.ToInt32 (cd["minzhong"]);

	        if (cd.ContainsKey("yubei"))
	        {
	            city.m_yubeishibing = Convert.ToInt32(cd["yubei"]);
	        }
	        if (cd.ContainsKey("battled"))
	        {
	            // "battled" is 1 for true, and any other value gives false.
	            city.m_hasbattle = Convert.ToInt32(cd["battled"]) == 1 ? true : false;
	        }
			// A repeated city id is logged and the later city replaces the earlier one.
			if(m_datacitys.ContainsKey(city.m_id))
			{
				Debug.LogError("m_datacitys repeat key" + city.m_id.ToString());
			}
			m_datacitys[city.m_id] = city;
		}
		
		// Heroes must come after cities and groups in the file only in the sense that AferRetrieve
		// later links them; here each record is parsed on its own.
		List<object> heros_data = jsonobj["heros"] as List<object>;
		foreach (object h in heros_data)
		{
			Dictionary<string, object> hd = h as Dictionary<string, object>;

			// RetrieveHero returns null for dead heroes, which are dropped.
			DataHero hero = RetrieveHero(hd);
			if(hero == null) {
				continue;			
			}

			// For heroes the first record with an id wins and later ones are skipped, unlike
			// groups and cities, where the last one wins.
			if (m_dataheros.ContainsKey(hero.m_id))
			{
				Debug.LogError("m_dataheros repeat key" + hero.m_id.ToString());
				continue;
			}
			// Heroes without a city (id 0) are not kept in the game at all.
			if(hero.m_city == 0)
			{
				continue;
			}
			m_dataheros[hero.m_id] = hero;
		}
	}

    /// <summary>
    /// Turns every hero that is not dead into a JSON object whose keys match what RetrieveHero
    /// reads. Values are strings, and flags are written as "1" or "0".
    /// </summary>
    private List<object> SaveHero(Dictionary<int, DataHero> dic_heros)
    {
        List<object> heros_data = new List<object>();
        foreach (DataHero hero in dic_heros.Values)
        {
            if (hero.m_state == HEROSTATE.DEAD)
            {
                continue;
            }
            Dictionary<string, object> hd = new Dictionary<string, object>();
            hd["id"] = hero.m_id.ToString();
            hd["name_t"] = hero.m_name_t.ToString();
            hd["groupid"] = hero.m_groupid.ToString();
            hd["year_appear"] = hero.m_year_appear.ToString();
            hd["birth"] = hero.m_birth.ToString();
            hd["life_val"] = hero.m_life_val.ToString();
            hd["parentid"] = hero.m_parentid.ToString();
            hd["familygroup"] = hero.m_familygroup.ToString();
            hd["female"] = hero.m_female ? "1" : "0";
            hd["grow"] = hero.m_grow.ToString();
            hd["like"] = hero.m_like.ToString();
            hd["kind"] = hero.m_kind.ToString();
            hd["wu"] = hero.WU_base.ToString();
            hd["zhi"] = hero.Zhi_base.ToString();
            hd["zheng"] = hero.Zheng_base.ToString();
            hd["mei"] = hero.Mei_base.ToString();
            hd["zhong"] = hero.m_zhong.ToString();
            hd["yiqi"] = hero.m_yiqi.ToString();
            hd["yexin"] = hero.m_yexin.ToString();
            hd["yongmeng"] = hero.m_yongmeng.ToString();
            hd["lenjing"] = hero.m_lenjing.ToString();
            hd["shaoshuminzu"] = hero.m_bshaoshuminzu ? "1" : "0";
            hd["exp"] = hero.m_exp.ToString();
            hd["yongming"] = hero.m_yongming.ToString();
            hd["city"] = hero.m_city.ToString();
            hd["dandang"] = ((int)(hero.m_dandang)).ToString();
            hd["zhenxingbits"] = hero.m_zhengbits.ToString();
            hd["zhenxing"] = ((int)(hero.m_zhenxing)).ToString();
            hd["shibing"] = hero.m_shibing.ToString();
            hd["shiqi"] = hero.m_shiqi.ToString();
            hd["xunlian"] = hero.m_xunlian.ToString();
            hd["state"] = ((int)(hero.m_state)).ToString();

            // Skills are joined by commas in list order, so [3, 7, 12] becomes "3,7,12". The order
            // matters, because m_skill_valid counts usable skills from the front of the list.
            string skillstr = string.Empty;
            for (int si = 0; si < hero.m_skills.Count; ++si)
            {
                if (si != 0)
                {
                    skillstr += ",";
                }
                skillstr += ((int)(hero.m_skills[si])).ToString();
            }
            hd["skills"] = skillstr;

            hd["skillvalid"] = hero.m_skill_valid.ToString();

            string itemstr = string.Empty;
            for (int ii = 0; ii < hero.m_items.Count; ++ii)
            {
                if (ii != 0)
                {
                    itemstr += ",";
                }
                itemstr += ((int)(hero.m_items[ii])).ToString();
            }
            // An empty item list is written as "", which RetrieveHero reads back as no items.
            hd["item"] = itemstr;

            hd["acted"] = hero.m_acted ? "1" : "0";
            hd["taishou"] = hero.m_taishou ? "1" : "0";
            hd["panluan"] = hero.m_panluan ? "1" : "0";
            hd[DB_KEY_HERO_FACEID] = hero.m_faceid.ToString();
            heros_data.Add(hd);
        }
        return heros_data;
    }

    /// <summary>
    /// Builds a DataHero from one saved record, or returns null when its state is DEAD. All keys
    /// are required except the face id and "item".
    /// </summary>
    private DataHero RetrieveHero(Dictionary<string, object> cell)
    {

        HEROSTATE state = (HEROSTATE)Convert.ToInt32(cell["state"]);
        if (state == HEROSTATE.DEAD) {
            return null;
        }

        DataHero hero = new DataHero();
        hero.m_id = Convert.ToInt32(cell["id"]);
        hero.m_name_t = cell["name_t"].ToString();
        hero.m_groupid = Convert.ToInt32(cell["groupid"]);
        // A group id of -1 is normalised to 0, the value the rest of the code uses for no group.
        if (hero.m_groupid == -1) {
            hero.m_groupid = 0;
        }
        hero.m_year_appear = Convert.ToInt32(cell["year_appear"]);
        hero.m_birth = Convert.ToInt32(cell["birth"]);
        hero.m_life_val = Convert.ToInt32(cell["life_val"]);
        hero.m_parentid = Convert.ToInt32(cell["parentid"]);
        hero.m_familygroup = Convert.ToInt32(cell["familygroup"]);
        hero.m_female = Convert.ToInt32(cell["female"]) == 1 ? true : false;
        hero.m_grow = Convert.ToInt32(cell["grow"]);
        hero.m_like = Convert.ToInt32(cell["like"]);
        hero.m_kind = Convert.ToInt32(cell["kind"]);
        hero.WU_base = Convert.ToInt32(cell["wu"]);
        hero.Zhi_base = Convert.ToInt32(cell["zhi"]);
        hero.Zheng_base = Convert.ToInt32(cell["zheng"]);
        hero.Mei_base = Convert.ToInt32(cell["mei"]);
        hero.m_zhong = Convert.ToInt32(cell["zhong"]);
        hero.m_yiqi = Convert.ToInt32(cell["yiqi"]);
        hero.m_yexin = Convert.ToInt32(cell["yexin"]);
        hero.m_yongmeng = Convert.ToInt32(cell["yongmeng"]);
        hero.m_lenjing = Convert.ToInt32(cell["lenjing"]);
        hero.m_bshaoshuminzu = Convert.ToInt32(cell["shaoshuminzu"]) == 1 ? true : false;
        hero.m_exp = Convert.ToInt32(cell["exp"]);
        hero.m_yongming = Convert.ToInt32(cell["yongming"]);
        hero.m_city = Convert.ToInt32(cell["city"]);
        hero.m_dandang = (HERO_DANDANG)Convert.ToInt32(cell["dandang"]);
        hero.m_zhengbits = Convert.ToInt32(cell["zhenxingbits"]);
        hero.m_zhenxing = (ZHENXING)Convert.ToInt32(cell["zhenxing"]);
        hero.m_shibing = Convert.ToInt32(cell["shibing"]);
        hero.m_shiqi = Convert.ToInt32(cell["shiqi"]);
        hero.m_xunlian = Convert.ToInt32(cell["xunlian"]);
        hero.m_state = state;

        // Skill ids are split on commas and cast to SKILL in order, without trimming.
        string skills = cell["skills"].ToString();
        string[] skill_ids = skills.Split(',');
        foreach (string sid in skill_ids)
        {
            hero.m_skills.Add((SKILL)Convert.ToInt32(sid));
        }
        hero.m_skill_valid = Convert.ToInt32(cell["skillvalid"]);

        hero.m_acted = Convert.ToInt32(cell["acted"]) == 1 ? true : false;
        hero.m_taishou = Convert.ToInt32(cell["taishou"]) == 1 ? true : false;
        hero.m_panluan = Convert.ToInt32(cell["panluan"]) == 1 ? true : false;
        if (cell.ContainsKey(DB_KEY_HERO_FACEID))
        {
            hero.m_faceid = Convert.ToInt32(cell[DB_KEY_HERO_FACEID]);
        }
        else
        {
            // Without a stored face id, the hero's own id is used as the face.
            hero.m_faceid = hero.m_id;
        }


        // "item" is optional, and an empty string means the hero carries nothing.
        if (cell.ContainsKey("item"))
        {
            string items = cell["item"].ToString();
            if (items != string.Empty)
            {
                string[] item_ids = items.Split(',');
                foreach (string sid in item_ids)
                {
                    hero.m_items.Add((ITEM)Convert.ToInt32(sid));
                }
            }
        }

        return hero;
    }
	
	/// <summary>
	/// Returns the lowest id from 1 to 99 that has no MetaGroup row, or -1 after logging when all
	/// are taken. With rows {1, 2, 4} it returns 3.
	/// </summary>
	private int GenNewGroupId()
	{
		for(int i=1; i<100; ++i)
		{
			if(m_metagroup.ContainsKey(i)) {continue;}
			return i;
		}
		Debug.LogError("no free group id");
		return -1;
	}

	/// <summary>
	/// Builds the player's custom group for a new story. It creates group 1000, gives it a relation
	/// to each group that lacks one, clones the configured custom heroes into the start city, and
	/// hands that city to the group.
	/// </summary>
	void FixCusGroup()
	{
		int cusgroup_id = 1000;
		//1.create group
		DataGroup cusgroup = new DataGroup();
		cusgroup.m_id = cusgroup_id;
		cusgroup.ShengwangBase = 500;
		cusgroup.m_masterid = m_storycfg.m_masterid;
		cusgroup.m_color32 = Color.yellow;
		// Dictionary.Add throws if the story already contains a group 1000.
		m_datagroups.Add(cusgroup_id, cusgroup);

		//2. add relation
        foreach (DataGroup gb in m_datagroups.Values)
        {
            GroupRelation r = GetRelation(cusgroup.m_id, gb.m_id);
            if (r == null)
            {
                GroupRelation rn = new GroupRelation();
                rn.m_groupA = cusgroup.m_id;
                rn.m_groupB = gb.m_id;
                rn.m_hate = 10;
                rn.m_jiemeng_month = 0;
                m_relations.Add(rn);
            }
        }
		//3. move heros
		foreach(int custom_id in m_storycfg.m_cusheroid)
		{
			if (!m_custom_dataheros.ContainsKey(custom_id)) {
				Debug.LogError ("custom hero not exist:" + custom_id);
				continue;
			}
			// Clones are used so that the stored custom hero keeps its original values.
			DataHero hero = m_custom_dataheros[custom_id].Clone();
			// Custom data stores age here, so it is converted to a birth year: with Year 190 and a
			// stored 25 the birth becomes 165.
			hero.m_birth = Year - hero.m_birth;
			hero.m_year_appear = m_year;
			hero.m_city = m_storycfg.m_start_city;
			hero.m_groupid = cusgroup_id;
			// The integer Random.Range excludes its upper bound, so morale and training land in 30
			// to 89.
			hero.m_shiqi = UnityEngine.Random.Range(30, 90);
			hero.m_xunlian = UnityEngine.Random.Range(30, 90);
			hero.m_zhong = 90;
			// The start city is assigned to the custom group on each pass. GetDataCity returns
			// null for an unknown start city, and the next line then throws.
			DataCity c = GetDataCity(m_storycfg.m_start_city);
			c.m_groupid = cusgroup_id;
			// The configured master becomes JUNZHU with 8000 soldiers. Others get 4000 and become
			// JUNSHI when Zhi is at least 90, and YIBAN otherwise.
			if (hero.m_id == m_storycfg.m_masterid) {
				hero.m_state = HEROSTATE.JUNZHU;
				hero.m_shibing = 8000;
			} else {
				hero.m_state = HEROSTATE.YIBAN;
				hero.m_shibing = 4000;
				if (hero.Zhi >= 90)
				{
					hero.m_state = HEROSTATE.JUNSHI;
				}
			}
			// An id that already exists in the story is logged and skipped, and the story's own
			// hero keeps its slot.
			if (m_dataheros.ContainsKey (hero.m_id)) {
				Debug.LogError("custom hero repeat:" + hero.m_id);
				continue;
			} else {
				m_dataheros.Add (hero.m_id, hero);
			}
		}

	}

	/// <summary>
	/// Adds clones of custom heroes that are not yet in the game, then links only those new heroes.
	/// Heroes already present are left alone, so they are never linked twice.
	/// </summary>
	public void FixCustomHero()
	{
		Dictionary<int, DataHero> new_custom_heros = new Dictionary<int, DataHero>();
		foreach(KeyValuePair<int, DataHero> kv in m_custom_dataheros)
		{
			if (m_dataheros.ContainsKey(kv.Value.m_id)) {
				continue;
			}
			DataHero hero = kv.Value.Clone();
			hero.m_birth = Year - hero.m_birth;
			// Both fields are stored relative to the current year. With Year 200, birth 20 and
			// appear 3 the clone gets birth 180 and appears in 203.
			hero.m_year_appear = Year + hero.m_year_appear;
			if(hero.m_city == 0)
			{
				// City 0 means unplaced, so a random id from 1 to the number of cities is picked
				// (Range excludes the upper bound).
				hero.m_city = UnityEngine.Random.Range(1, m_datacitys.Keys.Count+1);
			}
			if (m_dataheros.ContainsKey(hero.m_id))
			{
				Debug.LogError("custom hero repeat:" + hero.m_id);
				continue;
			} else {
				m_dataheros.Add(hero.m_id, hero);
				new_custom_heros.Add(hero.m_id, hero);
			}
		}
		// LinkHeros receives only the new clones, because linking adds heroes to city lists with
		// Dictionary.Add.
		LinkHeros (new_custom_heros);
	}
	
	/// <summary>
	/// Reads the system config: city links, formation data, the three formation type tables and
	/// item definitions. The formation, type and item maps are filled with Add and not cleared
	/// here, so a second call on the same instance throws on the first repeated key.
	/// </summary>
	void RetrieveSysConfigJson()
	{
        m_neighbor_city = new Dictionary<int, List<int>>();
        //retrieve city link
		string fullpath =  GameDB.GetSys ();
		string data = GameDB.ReadDB (fullpath);
		Dictionary<string, object> jsonobj = Json.Deserialize (data) as Dictionary<string, object>;
		List<object> citylinks = jsonobj["citylink"] as List<object>;
		foreach(object cl in citylinks)
		{
			Dictionary<string, object> dc = cl as Dictionary<string, object>;
			int cityid = Convert.ToInt32(dc["city"]);
			string links = Convert.ToString(dc["link"]);
			// Each link list is split on commas and trimmed, so "2, 5,7" gives [2, 5, 7]. An empty
			// or non-numeric piece makes int.Parse throw.
			string[] strlinks = links.Split(',');
			List<int> intlinks = new List<int>();
			foreach(string s in strlinks)
			{
				intlinks.Add(int.Parse(s.Trim()));
			}
			// A city listed twice in "citylink" throws here.
			m_neighbor_city.Add(cityid, intlinks);
		}

		//retrieve zhenxing config
		List<object> zhenxins = jsonobj["zhenxing"] as List<object>;
		foreach (object zin in zhenxins)
		{
			Dictionary<string, object> dz = zin as Dictionary<string, object>;

			int gj1 = Convert.ToInt32(dz["gj1"]);	
			int gj2 = Convert.ToInt32(dz["gj2"]);
			int fy1 = Convert.ToInt32(dz["fy1"]);	
			int fy2 = Convert.ToInt32(dz["fy2"]);
			int sc1 = Convert.ToInt32(dz["sc1"]);	
			int sc2 = Convert.ToInt32(dz["sc2"]);	
			int gg1 = Convert.ToInt32(dz["gg1"]);	
			int gg2 = Convert.ToInt32(dz["gg2"]);	
			int gf1 = Convert.ToInt32(dz["gf1"]);	
			int gf2 = Convert.ToInt32(dz["gf2"]);
			// The ten values are passed in the pairs that the config lists them in.
			ZhenxingInfo zi = new ZhenxingInfo(gj1, gj2, fy1, fy2, sc1, sc2, gg1, gg2, gf1, gf2);
			zi.m_zhenxing = (ZHENXING)Convert.ToInt32(dz["id"]);
			zi.m_type = (ZHENXING_TYPE)Convert.ToInt32(dz["typeid"]);
			zi.m_jidong1 = Convert.ToInt32(dz["jd1"]);
			zi.m_jidong2 = Convert.ToInt32(dz["jd2"]);
			// Three values per formation, read from the "frt", "sd" and "bk" keys in that order.
			zi.m_kdir = new int[3];
			zi.m_kdir[0] = Convert.ToInt32(dz["frt"]);
			zi.m_kdir[1] = Convert.ToInt32(dz["sd"]);
			zi.m_kdir[2] = Convert.ToInt32(dz["bk"]);
			zi.m_need_weapon = (TECH_ITEM)Convert.ToInt32(dz["needwp"]);
			zi.m_aliverate = Convert.ToInt32(dz["arate"]);
			zi.m_description = Convert.ToString(dz["content"]);
			m_zhenxinginfo.Add(zi.m_zhenxing, zi);
		}
		// The three type tables are built in code rather than read from the config. Each array has
		// nine entries and holds 255 at index 0.
		ZhenxingTypeDetail zdpingdi = new ZhenxingTypeDetail();
		zdpingdi.m_type = ZHENXING_TYPE.PINGDI;
		zdpingdi.m_jidong_cost = new int[]{ 255, 2, 2, 4, 5, 8, 6, 5, 5 };
		zdpingdi.m_attack_value = new int[]{ 255, 12, 10,  5, 4, 1, 3, 0, 12 };
		
		ZhenxingTypeDetail zdshanqiu = new ZhenxingTypeDetail();
		zdshanqiu.m_type = ZHENXING_TYPE.SHANQIU;
		zdshanqiu.m_jidong_cost = new int[]{ 255, 5, 4, 2, 2, 8, 6, 5, 5 };
		zdshanqiu.m_attack_value = new int[]{ 255, 5,  4, 10, 12, 1, 3, 0, 12 };
		
		ZhenxingTypeDetail zdshuishang = new ZhenxingTypeDetail();
		zdshuishang.m_type = ZHENXING_TYPE.SHUISHANG;
		zdshuishang.m_jidong_cost = new int[]{ 255, 5, 4, 6,  8, 2, 2, 5, 5 };
		zdshuishang.m_attack_value = new int[]{ 255, 1, 1, 1,  1, 12, 10,  0, 8 };
		
		m_zhenxingDixingCost.Add(ZHENXING_TYPE.PINGDI, zdpingdi);
		m_zhenxingDixingCost.Add(ZHENXING_TYPE.SHANQIU, zdshanqiu);
		m_zhenxingDixingCost.Add(ZHENXING_TYPE.SHUISHANG, zdshuishang);
		// This linking has to follow the table setup, since GetZhenxingTypeDetail throws for a
		// type that has no table.
		foreach (ZhenxingInfo iz in m_zhenxinginfo.Values) {
			iz.m_ztd = GetZhenxingTypeDetail(iz.m_type);
		}
		//retrieve item config
		List<object> items_data = jsonobj["items"] as List<object>;
		foreach (object d in items_data)
		{
			Dictionary<string, object> cell_d = d as Dictionary<string, object>;
			ITEM id = (ITEM)Convert.ToInt32(cell_d["id"]);
			DataItem item_d = new DataItem(id);
			// -1 in "hero" means no default holder. RetriveForItem skips such items when starting
			// a new game.
			item_d.df_heroid = Convert.ToInt32(cell_d["hero"]);
			item_d.cityid = Convert.ToInt32(cell_d["city"]);
			item_d.Name = Convert.ToString(cell_d["name"]);
			item_d.Attribute = Convert.ToString(cell_d["att"]);
			item_d.AddOn = Convert.ToString(cell_d["addon"]);

			m_dataitems.Add(id, item_d);
		}
	}

	/// <summary>
	/// Writes the current game to path as one JSON object with info, player, groups, relation,
	/// cities and heroes. RetrieveJson reads the same layout back. The current story must be in
	/// m_storylist, and the player group must exist and have a master.
	/// </summary>
	void SaveJson(string path)
	{
		Dictionary<string, object> data_in_json = new Dictionary<string, object>();
        // info data
        Dictionary<string, object> info_data = new Dictionary<string, object>();
		info_data["title"] = m_storylist[m_storyid].Title;
		info_data["year"] = m_storylist[m_storyid].Year.ToString();
		info_data["month"] = m_storylist[m_storyid].Month.ToString();
		info_data["index"] = m_storyid;
		// The local time is stored as a DateTime binary long, which LoadMetaSaves decodes with
		// FromBinary.
		info_data["datetime"] = DateTime.Now.ToBinary();
        data_in_json.Add("info", info_data);

		Dictionary<string, object> player_data = new Dictionary<string, object>();
		// GetMasterByGroup returns null for a missing group or master, and reading the name then
		// throws.
		player_data["mastername"] = GetMasterByGroup(PlayerGroup).m_name_t;
		player_data ["groupid"] = PlayerGroup;
        {
            List<object> playerque = new List<object>();
            foreach(int cmdidx in PlayerQue)
            {
                playerque.Add(cmdidx);
            }
            player_data["playerque"] = playerque;
        }
		

		player_data["year"] = m_year;

		player_data["month"] = m_month;
		// The command count comes from the player group itself, not from m_curCmdNum.
		player_data["cmdnum"] = GetDataGroup(PlayerGroup).m_cmdnum;
		player_data["storycfg"] = m_storycfg.ToJsonSub();
		data_in_json.Add ("player", player_data);

		//--------------------------------------
		//save groups
		List<object> groups_data = new List<object>();
		foreach (DataGroup group in m_datagroups.Values)
		{
			// Dead groups are not written, matching RetrieveJson, which skips them anyway.
			if(group.m_isdead)
			{
				continue;
			}
			Dictionary<string, object> gdc = new Dictionary<string, object>();
			gdc["id"] = group.m_id.ToString();
			gdc["masterid"] = group.m_masterid.ToString();
			gdc["isdead"] = group.m_isdead ? "1" : "0";
			gdc["shengwang"] = group.m_shengwangbase.ToString();
			gdc["jin"] = group.m_jin.ToString();
			gdc["liang"] = group.m_liang.ToString();
            // Stored as a JSON boolean. RetrieveJson reads it through ToString and bool.Parse,
            // which accepts "True" and "False".
            gdc["isplayer"] = group.m_isplayer;
            // Packs red, green and blue into bits 24 to 31, 16 to 23 and 8 to 15 with 0xff in the
            // low byte: r = 255, g = 0, b = 0 gives 4278190335. RetrieveJson reverses this.
            ulong val = (ulong)group.m_color32.r << 24 |
				(ulong)group.m_color32.g << 16 |
				(ulong)group.m_color32.b << 8 |
				(ulong)0xff;
			gdc["color"] = val.ToString();

			if(group.m_canmou!=null)
			{
				gdc["canmou"] = group.m_canmou.m_id.ToString();
			}
			else
			{
				// -1 marks no canmou, which AferRetrieve recognises.
				gdc["canmou"] = (-1).ToString();
			}
            gdc["techdata"] = group.m_techdata.Save();
			groups_data.Add(gdc);
		}
		data_in_json.Add("groups", groups_data);

		List<object> relation_data = new List<object>();
		foreach(GroupRelation r in m_relations)
		{
			Dictionary<string, object> rd = new Dictionary<string, object>();
			rd["groupa"] = r.m_groupA.ToString();
			rd["groupb"] = r.m_groupB.ToString();
			rd["hate"] = r.m_hate.ToString();
			rd["jmm"] = r.m_jiemeng_month.ToString();
			relation_data.Add(rd);
		}
		data_in_json.Add("relation", relation_data);

		List<object> citys_data = new List<object>();
		foreach (DataCity city in m_datacitys.Values)
		{
			Dictionary<string, object> cd = new Dictionary<string, object>();
			cd["id"] = city.m_id.ToString();
			cd["name_chn"] = city.m_name.ToString();
			cd["chengfang"] = city.m_chengfang.ToString();
			cd["zhishui"] = city.m_zhishui.ToString();
			cd["nongye"] = city.m_nongye.ToString();
			cd["shangye"] = city.m_shangye.ToString();
			cd["nongye_max"] = city.NongyeMax.ToString();
			cd["shangye_max"] = city.ShangyeMax.ToString();
			cd["renkou"] = city.m_renkou.ToString();
			cd["minzhong"] = city.m_minzhong.ToString();
			cd["yubei"] = city.m_yubeishibing.ToString();
            // Written as a number rather than a string. Convert.ToInt32 on load accepts both.
            cd["battled"] = city.m_hasbattle?1:0;
			citys_data.Add(cd);
		}
		data_in_json.Add("cities", citys_data);
        
        // Heroes use the same record format as the custom hero file, through SaveHero.
        List<object> heros_data = SaveHero(m_dataheros);
        data_in_json.Add("heros", heros_data);

		string db = Json.Serialize(data_in_json);
		GameDB.WriteDB(path, db);

		// Refreshes the slot list so the new save appears with its time and story.
		LoadMetaSaves ();
	}

	/// <summary>
	/// True for the four states that count as serving a group: JUNSHI, JUNZHU, YIBAN and XIUXING.
	/// </summary>
	private static bool HeroInService(DataHero hero)
	{
		if(hero.m_state == HEROSTATE.JUNSHI ||
			(hero.m_state == HEROSTATE.JUNZHU) ||
			(hero.m_state == HEROSTATE.YIBAN)  ||
			(hero.m_state == HEROSTATE.XIUXING))
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Attaches each listed hero to its city, and serving heroes also to the city's group. Linking
	/// sets city ownership, taishou and development slots from the hero data. Each hero may be
	/// linked only once, since city hero lists use Dictionary.Add.
	/// </summary>
	void LinkHeros(Dictionary<int, DataHero> hero_idx)
    {
        foreach (DataHero rc in hero_idx.Values)
        {
            DataHero hero = null;
            if (m_dataheros.ContainsKey(rc.m_id))
            {
                hero = m_dataheros[rc.m_id];
            }
            else
            {
                Debug.LogError("link hero err:" + rc.m_id);
                continue;
            }

            // Assigning the property to itself runs its setter on the loaded value.
            hero.Zhengxing = hero.Zhengxing;
            // Serving, ZAIYE, YINSHI and DAIMING heroes get a city link. Any other state is
            // logged, and the hero stays in m_dataheros without one.
            if (HeroInService(hero) || hero.m_state == HEROSTATE.ZAIYE || hero.m_state == HEROSTATE.YINSHI || hero.m_state == HEROSTATE.DAIMING)
            {
                // GetDataCity logs and returns null for an unknown id, and the lines that follow
                // then throw.
                DataCity city = GetDataCity(hero.m_city);
                hero.m_datacity = city;

                if (HeroInService(hero)) {
                    //add to citys
                    city.m_herolist.Add(hero.m_id, hero);
                    // The first serving hero claims an unowned city for its group. A later hero
                    // from another group is only logged, and the city keeps the first group.
                    if (city.m_groupid == 0)
                    {
                        city.m_groupid = hero.m_groupid;
                    }
                    else
                    {
                        if (city.m_groupid != hero.m_groupid)
                        {
                            Debug.LogError(string.Format("city group{0} != hero group{1}", city.m_groupid, hero.m_groupid));
                        }
                    }

                    //link group
                    DataGroup group = GetDataGroup(city.m_groupid);
                    hero.m_datagroup = group;
                } else if (hero.m_state == HEROSTATE.ZAIYE) {
                    city.m_herolistWide.Add(hero);
                } else if (hero.m_state == HEROSTATE.YINSHI) {
                    city.m_herolistYinshi.Add(hero);
                } else if (hero.m_state == HEROSTATE.DAIMING) {
                    //pass
                }
                // The first hero flagged as taishou wins. Later ones are logged and keep their
                // flag without becoming the city's taishou.
                if (hero.m_taishou)
                {
                    if (city.m_taishou == null) {
                        city.m_taishou = hero;
                    } else {
                        Debug.LogError("conflect taishou-id with:city taishou=" + city.m_taishou.m_name_t + ", heroid=" + hero.m_id.ToString());
                    }
                }
                // Each development slot holds one working hero. A second claimant is logged,
                // Debug.Break pauses the editor, and the slot keeps the first hero.
                if (hero.isWork())
                {
                    if (hero.m_dandang == HERO_DANDANG.DEV_CHENGFANG)
                    {
                        if (hero.m_datacity.DevChengfang != null)
                        {
                            Debug.LogError("dev chengfang err");
                            Debug.Break();
                        }
                        else
                        {
                            hero.m_datacity.DevChengfang = hero;
                        }
                    }
                    if (hero.m_dandang == HERO_DANDANG.DEV_FANGZAI)
                    {
                        if (hero.m_datacity.DevFangzai != null)
                        {
                            Debug.LogError("dev fangzai err");
                            Debug.Break();
                        }
                        else
                        {
                            hero.m_datacity.DevFangzai = hero;
                        }
                    }
                    if (hero.m_dandang == HERO_DANDANG.DEV_SHANGYE)
                    {
                        if (hero.m_datacity.DevShangye != null)
                        {
                            Debug.LogError("dev shangye err");
                            Debug.Break();
                        }
                        else
                        {
                            hero.m_datacity.DevShangye = hero;
                        }
                    }
                    if (hero.m_dandang == HERO_DANDANG.DEV_NONGYE)
                    {
                        if (hero.m_datacity.DevNongye != null)
                        {
                            Debug.LogError("dev nongye err");
                            Debug.Break();
                        }
                        else
                        {
                            hero.m_datacity.DevNongye = hero;
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("hero discars" + hero.m_name_t);
            }
        }
    }
	/// <summary>
	/// Completes a load after the raw parse. It links heroes, then group masters and canmou, then
	/// city owners and neighbours, and finally sets new-game gold, food and canmou, followed by
	/// item holders.
	/// </summary>
	void AferRetrieve(bool isNew)
	{
        LinkHeros(m_dataheros);
		//relink group
		foreach (DataGroup group in m_datagroups.Values)
		{
            // Assigning the property to itself runs its setter, as CalcAllShengwang does for every
            // group.
            group.ShengwangBase = group.ShengwangBase;
            
			// A missing master is logged, and the indexer on the next line then throws, so every
			// group needs its master among the loaded heroes.
			if(!m_dataheros.ContainsKey(group.m_masterid))
			{
				Debug.LogError("master link err:" + group.m_masterid.ToString());
			}
			group.m_master = m_dataheros[group.m_masterid];
			// An unknown canmou id is reset to -1, so later saves write the none value.
			if (group.m_canmouid!=-1) {
				if(m_dataheros.ContainsKey(group.m_canmouid))
				{
					group.m_canmou = m_dataheros[group.m_canmouid];
				}
				else
				{
					group.m_canmouid = -1;
				}
			}

		}

		//link citylink
		foreach (DataCity city in m_datacitys.Values)
		{
			// GetDataGroup returns null for group 0, so unowned cities get a null m_group.
			city.m_group = GetDataGroup(city.m_groupid);
			// Neighbours are resolved to city objects. An id missing from m_datacitys is logged by
			// GetDataCity and added as null.
			List<int> neighbor = m_neighbor_city[city.m_id];
			foreach (int i in neighbor)
			{
				DataCity c_tmp = GetDataCity (i);
				city.m_citylink.Add(c_tmp);
			}
		}

		if (isNew) {
			RetriveForNew();
		}
        RetriveForItem(isNew);
    }
	
	/// <summary>
	/// Builds one MetaGroup row per loaded group. ClearAll must have emptied m_metagroup first, or
	/// Add throws on repeated ids.
	/// </summary>
	void RetrieveMeta()
	{
		foreach (DataGroup group in m_datagroups.Values)
		{
			MetaGroup t = new MetaGroup();
			t.m_color = group.m_color32;
			t.m_cities = GetCitiesByGroup(group.m_id);
			t.m_groupid = group.m_id;
			t.m_heronum = GetHerosByGroup(group.m_id).Count;
			t.m_jin = group.m_jin;
			t.m_liang = group.m_liang;
			t.m_masterid = group.m_masterid;
			t.m_shengwang = group.Shengwang;
			t.m_shibing = GetShibingByGroup(group.m_id);
			t.m_junshi = GetJunshiByGroup(group.m_id);
			m_metagroup.Add(t.m_groupid, t);
		}
	}

	/// <summary>
	/// Sets starting gold and food for each group from its master's stats. It then raises food to
	/// cover the group's army for a difficulty-dependent number of days, and picks the group's
	/// canmou.
	/// </summary>
	void RetriveForNew()
	{
		foreach (DataGroup group in m_datagroups.Values) {
			// Gold is (Zhi_base * 0.1 + 15 + lenjing) * 200 and food is (WU_base * 0.1 + yongmeng
			// + 20) * 500. For Zhi_base 80 and lenjing 50 that is 73 * 200 = 14600; for WU_base 90
			// and yongmeng 60 it is 89 * 500 = 44500.
			group.m_jin = (int)((group.m_master.Zhi_base * 0.1f + 15 + group.m_master.m_lenjing) * 5 * 5 * 8);
			group.m_liang = (int)((group.m_master.WU_base * 0.1f + group.m_master.m_yongmeng + 20) * 5 * 5 * 5 * 4);
			//check
			int army = GetShibingByGroup(group.m_id);
			// 365 days on EASY, 300 on NORMAL and 240 on HARD. With a null group the need uses no
			// tech or AI discount: 20000 soldiers for 365 days on EASY need 20000 * 5 * 365 /
			// 10000 = 3650, so 44500 stays.
			int dayneed = 365;
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                dayneed = 365;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                dayneed = 300;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
                dayneed = 240;
            }
            int binliang = Instance.CalcBinliangNeedNormal(null, army, dayneed);
			if(binliang  > group.m_liang)
			{
				group.m_liang = binliang ;
			}

			//party canmou
			DataHero junshi = null;
			// The JUNSHI with the highest Zhi becomes canmou, with ties keeping the first one
			// found. A group without any JUNSHI gets null.
			foreach(DataHero h in group.GetDataHeros())
			{
				if(h.m_state == HEROSTATE.JUNSHI)
				{
					if(junshi == null || junshi.Zhi < h.Zhi)
					{
						junshi = h;
					}
				}
			}
			group.Canmou = junshi;
		}
	}

    /// <summary>
    /// A new game gives each item to its default hero when that hero is loaded and alive. A loaded
    /// save rebuilds holders from the heroes' own item lists instead.
    /// </summary>
    void RetriveForItem(bool newgame)
    {
        if (newgame) {
            foreach (KeyValuePair<ITEM, DataItem> kv in m_dataitems) {
                if (kv.Value.df_heroid!=-1) {
                    DataHero hero = Instance.GetDataHero(kv.Value.df_heroid);
                    // An item whose default hero is absent or dead starts free (-1).
                    if (hero == null || hero.Dead()) {
                        kv.Value.cur_heroid = -1;
                    } else {
                        kv.Value.cur_heroid = hero.m_id;
                        hero.AddItem(kv.Key);
                    }
                }
            }
        } else {
            foreach (KeyValuePair<ITEM, DataItem> kv in m_dataitems) {
                // Every holder is cleared first, so items that no hero lists end up free. If two
                // heroes list the same item, the hero visited last is recorded.
                kv.Value.cur_heroid = -1;
            }
            foreach (DataHero h in m_dataheros.Values) {
                foreach (ITEM iid in h.m_items) {
                    DataItem di = GetDataItem(iid);
                    di.cur_heroid = h.m_id;
                }
            }
        }
    }
	/// <summary>
	/// Each top-level key of the tips resource is a category, and each element of its array becomes
	/// one tip via ToString.
	/// </summary>
	void LoadGameTips()
	{
		m_gametips = new Dictionary<string, List<string>>();
		TextAsset text = Resources.Load ("database/tips") as TextAsset; 
		Dictionary<string, object> jsonobj = Json.Deserialize (text.text) as Dictionary<string, object>;
		foreach( KeyValuePair<string, object> kv in jsonobj)
		{
			string cat = kv.Key;
			
			if(!m_gametips.ContainsKey(cat))
			{
				m_gametips.Add(cat, new List<string>());
			}

			List<object> data = kv.Value as List<object>;
			foreach(object d in data)
			{
				m_gametips[cat].Add(d.ToString());
			}
		}
	}
	/// <summary>
	/// Returns null when there are no tips, the category is unknown or its list is empty. Otherwise
	/// it picks one tip uniformly, since Range(0, Count) excludes Count.
	/// </summary>
	public string GetARandomGametips(string domain)
	{
		if (m_gametips.Count == 0) {
			return null;
		}
		if (!m_gametips.ContainsKey(domain)) {
			return null;
		}
		if (m_gametips [domain].Count == 0) {
			return null;
		}
		
		List<string> data = m_gametips [domain];
		return data [UnityEngine.Random.Range (0, data.Count)];
	}

    /// <summary>
    /// Loads the data shared by all stories, in this order: system config, custom heroes, story
    /// list and personal info. It also runs ClearAll, which resets the year, month and player
    /// group.
    /// </summary>
    public void RetrieveGlobal()
    {
        ClearAll();
        Debug.Log("load global config");
        RetrieveSysConfigJson();
        LoadCustomHero();
        LoadMeteStory();
        LoadPersonalInfo();
    }

    /// <summary>
    /// Writes all non-dead custom heroes to the custom hero file in the same record format that
    /// heroes use inside a save.
    /// </summary>
    public void SaveCustomHero()
    {
		List<object> heros_data = SaveHero(m_custom_dataheros);
		Dictionary<string, object> data_in_json = new Dictionary<string, object>();
		data_in_json.Add ("heros", heros_data);

		string db = Json.Serialize (data_in_json);
		string saveFile = GameDB.GetCustomHeros ();
		GameDB.WriteDB (saveFile, db);
    }

    /// <summary>
    /// Fills m_custom_dataheros from the custom hero file. A missing or empty file leaves it empty.
    /// The map is not cleared first, so heroes already present stay, and repeated ids are logged
    /// while the first one is kept.
    /// </summary>
    void LoadCustomHero()
    {
        string fullpath = GameDB.GetCustomHeros();
        string data = GameDB.ReadDB(fullpath);
        if (string.IsNullOrEmpty(data))
        {
            Debug.Log("customhero is null");
            return;
        }
        Dictionary<string, object> jsonobj = Json.Deserialize(data) as Dictionary<string, object>;

        List<object> heros_data = jsonobj["heros"] as List<object>;
        foreach (object h in heros_data)
        {
            Dictionary<string, object> hd = h as Dictionary<string, object>;
            
            //2. special hero
            DataHero hero = RetrieveHero(hd);

            if (m_custom_dataheros.ContainsKey(hero.m_id))
            {
                Debug.LogError("custom hero repeat:" + hero.m_id);
            }
            else
            {
                m_custom_dataheros.Add(hero.m_id, hero);
            }
        }
        Debug.Log(m_custom_dataheros.Keys.Count.ToString() + " customheros loaded");
    }
    /// <summary>
    /// Replaces the personal table on each call. A missing resource or JSON that is not an object
    /// leaves it empty, and a repeated id throws in Dictionary.Add.
    /// </summary>
    void LoadPersonalInfo()
    {
        m_personalinfo = new Dictionary<int, Dictionary<string, object>>();
		TextAsset text = Resources.Load ("database/personal") as TextAsset;
		if (text == null) {
			return;
		}
        Dictionary<string, object> jsonobj = Json.Deserialize(text.text) as Dictionary<string, object>;
		if (jsonobj == null) {
			return;
		}
        List<object> persons = jsonobj["personal"] as List<object>;
        
        foreach (object p in persons)
        {
            Dictionary<string, object> per = p as Dictionary<string, object>;
            int id = Convert.ToInt32(per["id"]);
            m_personalinfo.Add(id, per);
        }
    }

    public Dictionary<string, object> GetPersonal(int id)
    {
        // Null when the table has not been loaded or has no entry for the id.
        if (m_personalinfo != null && m_personalinfo.ContainsKey(id))
        {
            return m_personalinfo[id];
        }
        return null;
    }

    /// <summary>
    /// Reassigns every hero at random. All heroes leave their cities and groups and become DAIMING.
    /// Each group then draws a master and two followers into one random unused city. The remaining
    /// heroes are placed in random cities without joining any city list, and group 1 becomes the
    /// player group.
    /// </summary>
    public void RandomMode()
    {
        foreach (DataHero  hero in m_dataheros.Values)
        {
            // Leaving with changegroup clears city slots, masters and canmou, so the draws below
            // start from unowned cities.
            HeroLeave(hero, true);
            hero.m_state = HEROSTATE.DAIMING;
        }
        List<DataHero> new_hero_bag = new List<DataHero>(m_dataheros.Values);
        List<DataCity> new_citys_bag = new List<DataCity>(m_datacitys.Values);

        foreach (DataGroup group in m_datagroups.Values)
        {
            // Each group removes three heroes from the bag and one city, so the game needs at
            // least three heroes and one city per group. Indexing an empty bag throws.
            int junzu_index = UnityEngine.Random.Range(0, new_hero_bag.Count);
            //get a city
            int city_index = UnityEngine.Random.Range(0, new_citys_bag.Count);
            DataHero gp = new_hero_bag[junzu_index];
            DataCity c = new_citys_bag[city_index];

            gp.m_datagroup = group;
            gp.m_groupid = group.m_id;
            gp.m_state = HEROSTATE.JUNZHU;
            gp.m_xunlian = UnityEngine.Random.Range(20, 80);
            gp.m_shiqi = UnityEngine.Random.Range(20, 80);
            gp.m_shibing = 8000;
            // The master is moved in before the followers. HeroGoWork logs when a city has no
            // owner or heroes, and it gives followers the city's group.
            HeroMove(gp, c);
            group.Master = new_hero_bag[junzu_index];
            new_hero_bag.RemoveAt(junzu_index);
            for (int i = 0; i < 2; ++i)
            {
                int ss_index = UnityEngine.Random.Range(0, new_hero_bag.Count);
                DataHero ss = new_hero_bag[ss_index];

                ss.m_xunlian = UnityEngine.Random.Range(20, 80);
                ss.m_shiqi = UnityEngine.Random.Range(20, 80);
                ss.m_shibing = 4000;
                HeroGoWork(ss, c);
                // Followers get loyalty from 85 to 99, overriding the value HeroGoWork computed.
                ss.m_zhong = UnityEngine.Random.Range(85, 100);
                new_hero_bag.RemoveAt(ss_index);
            }

            new_citys_bag.RemoveAt(city_index);
        }
        // The city bag is refilled so the leftover heroes may land in any city, including the ones
        // the groups took. They stay DAIMING and are only pointed at the city.
        new_citys_bag = new List<DataCity>(m_datacitys.Values);

        foreach (DataHero h in new_hero_bag)
        {
            int city_index = UnityEngine.Random.Range(0, new_citys_bag.Count);
            DataCity c = new_citys_bag[city_index];
            h.m_datacity = c;
            h.m_city = c.m_id;
        }
        
        // The indexer throws when there is no group with id 1.
        DataGroup firstgroup = m_datagroups[1];
        firstgroup.m_isplayer = true;
        UpdateMetaGroup();
    }

    //==========================    Group Operations ==================================
    
    
    //==========================    Hero Operations ==================================
    List<DataHero> GetHerosByGroup(int groupid)
    {
        // Linear scan of all heroes by m_groupid, whatever their state.
        List<DataHero> result = new List<DataHero>();

        foreach (DataHero hero in m_dataheros.Values)
        {
            if (hero.m_groupid == groupid)
            {
                result.Add(hero);
            }
        }
        return result;
    }

    /// <summary>
    /// Sums GetShibing(true) over the cities the group owns, so soldiers are counted by city
    /// ownership, not by hero group.
    /// </summary>
    int GetShibingByGroup(int groupid)
    {
        int result = 0;
        List<DataCity> citys = GetCitiesByGroup(groupid);
        foreach(DataCity city in citys)
        {
            result += city.GetShibing(true);
        }
        return result;
    }

    /// <summary>
    /// Returns the first JUNSHI of the group in dictionary order, or -1 when there is none.
    /// </summary>
    int GetJunshiByGroup(int groupid)
    {
        foreach (DataHero hero in m_dataheros.Values)
        {
            if (hero.m_groupid == groupid && hero.m_state == HEROSTATE.JUNSHI)
            {
                return hero.m_id;
            }
        }
        return -1;
    }
    //=================================================================
    public int PlayerGroup
    {
        get
        {
            return m_cur_group;
        }
        set
        {
            m_cur_group = value;
        }
    }
    
    public int Year
    {
        get
        {
            return m_year;
        }
        set
        {
            m_year = value;
        }
    }

    public int Month
    {
        get
        {
            return m_month;
        }
        set
        {
            m_month = value;
        }
    }

    /// <summary>
    /// Months since the story's start date. For a story starting 189/1 and a current date of 190/3:
    /// 190 * 12 + 3 - 189 * 12 - 1 = 14.
    /// </summary>
    public int MonthGone
    {
        get
        {
            int storyyear = Instance.m_storylist[m_storyid].Year;
            int storymonth = Instance.m_storylist[m_storyid].Month;
            return Year * 12 + Month - storyyear * 12 - storymonth;
        }
    }

    public DataGroup GetDataGroup(int id)
    {
        // Returns null without logging for a missing id, which is how unowned cities (group 0) get
        // a null group.
        if (m_datagroups.ContainsKey(id))
        {
            return m_datagroups[id];
        }
        return null;
    }
	public List<DataGroup> Groups
	{
        get {
            // Returns a new list, so adding to or removing from it does not affect the groups map.
            List<DataGroup> l = new List<DataGroup>();
            foreach (DataGroup dc in m_datagroups.Values)
            {
                l.Add(dc);
            }
            return l;
        }
    }

    public DataCity GetDataCity(int id)
    {
        // Unlike GetDataGroup, a missing id is logged before returning null.
        if (m_datacitys.ContainsKey(id))
        {
            return m_datacitys[id];
        }
        Debug.LogError("err city id" + id.ToString());
        return null;
    }

	public delegate bool CityFilter(DataCity city);
	public List<DataCity> GetCityByFilter(CityFilter filter)
	{
		// A null filter returns every city.
		List<DataCity> result = new List<DataCity> ();
		foreach(DataCity city in m_datacitys.Values)
		{
			if (filter!=null) {
				if(!filter(city)) continue;
			}
			result.Add(city);
		}
		return result;
	}

    public delegate bool GroupFilter(DataGroup group);
    public List<DataGroup> GetGroupByFilter(GroupFilter filter)
    {
        List<DataGroup> result = new List<DataGroup>();
        foreach (DataGroup group in m_datagroups.Values)
        {
            if (filter != null)
            {
                if (!filter(group)) continue;
            }
            result.Add(group);
        }
        return result;
    }

    public DataHero GetDataHero(int id)
    {
        // Null for heroes that were never loaded or were removed by HeroDead.
        if (m_dataheros.ContainsKey(id)){
            return m_dataheros[id];
        }
        return null;
    }
	public DataHero GetMasterByGroup(int id)
	{
		// Null when the group is missing or its master id is not a loaded hero.
		DataGroup gp = GetDataGroup (id);
		if(gp == null)
		{
			return null;
		}
		return GetDataHero (gp.m_masterid);
	}

    /// <summary>
    /// Adds gold for each live group from each of its cities' Shangye, reduced as the group grows.
    /// The factor is 1 - cities * 0.01: with 10 cities it is 0.9, so Shangye 300 yields 300 * 4 *
    /// 0.9 = 1080 per city for an AI group on NORMAL.
    /// </summary>
    public void GrowHuangjin()
    {
        foreach (DataGroup gp in m_datagroups.Values)
        {
            if (gp.m_isdead)
            {
                continue;
            }
            List<DataCity> citys = gp.GetCities();
            float quezhi = 1f - ((float)citys.Count * 0.5f / 50f);
            foreach (DataCity city in citys)
            {
                // AI groups earn 3, 4 or 5 times Shangye on EASY, NORMAL and HARD, while the
                // player always earns 3 times. Any other difficulty adds nothing for AI groups.
                if (!gp.m_isplayer)
                {
                    if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
                    {
                        gp.m_jin += (int)(city.Shangye * 3 * quezhi);
                    }
                    else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
                    {
                        gp.m_jin += (int)(city.Shangye * 4 * quezhi);
                    }
                    else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
                    {
                        gp.m_jin += (int)(city.Shangye * 5 * quezhi);
                    }
                }
                else
                {
                    gp.m_jin += (int)(city.Shangye * 3 * quezhi);
                }
            }
        }
    }
    /// <summary>
    /// Same scheme as GrowHuangjin but for food from Nongye, at 5, 6 or 7 times for AI and 5 times
    /// for the player. With 4 cities the factor is 0.96, so Nongye 500 on HARD yields 500 * 7 *
    /// 0.96 = 3360.
    /// </summary>
    public void GrowBingliang()
    {
        foreach (DataGroup gp in m_datagroups.Values)
        {
            if (gp.m_isdead)
            {
                continue;
            }
            List<DataCity> citys = gp.GetCities();
            float quezhi = 1f - ((float)citys.Count * 0.5f / 50f);
            foreach (DataCity city in citys)
            {
                if (!gp.m_isplayer)
                {
                    if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
                    {
                        gp.m_liang += (int)(city.Nongye * 5 * quezhi);
                    }
                    else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
                    {
                        gp.m_liang += (int)(city.Nongye * 6 * quezhi);
                    }
                    else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
                    {
                        gp.m_liang += (int)(city.Nongye * 7 * quezhi);
                    }
                }
                else
                {
                    gp.m_liang += (int)(city.Nongye * 5 * quezhi);
                }
            }
        }
    }

    /// <summary>
    /// Clears every hero's acted flag and sets qili to a flat 100, not to the CalcMaxQili value.
    /// </summary>
    public void ResetAllHeroAct()
    {
        foreach (DataHero hero in m_dataheros.Values)
        {
            hero.m_acted = false;
			hero.m_qili = 100;
        }
    }
    int GetHeroAge(DataHero hero)
    {
        // Age in whole years from the birth year, so Year 200 and birth 160 give 40.
        return Year - hero.m_birth;
    }

	public List<int> GetFaceIdList()
	{
		List<int> result = new List<int> ();
		// The built-in faces are ids 0 through 506 inclusive, 507 entries, followed by the ids
		// loaded from the face list.
		for(int i=0; i<=506; ++i)
		{
			result.Add (i);
		}
		if (m_extrafaceid != null) {
			result.AddRange(m_extrafaceid);
		}
		return result;
	}

	/// <summary>
	/// Reads one face file name per line of the face list resource, keeps the text before the first
	/// dot (so "612.png" gives 612), preloads its sprite and records the id. Empty lines are
	/// skipped, and a name that is not a number makes int.Parse throw.
	/// </summary>
	void LoadExtraFaceImages()
	{
		if(m_extrafaceid == null)
		{
			m_extrafaceid = new List<int>();
		}
		TextAsset facetableconfig = (TextAsset)Resources.Load ("face/facelist");
		if (facetableconfig == null) {
			return;
		}
		string[] facenames = facetableconfig.text.Split('\n');
		foreach(string facename in facenames)
		{
			string[] getnames = facename.Split('.');
			if(getnames == null)
			{
				Debug.LogError("wrong file name");
				continue;
			}
			string realname = getnames[0];
			if(string.IsNullOrEmpty(realname))
			{
				continue;
			}
			GetFaceImage(realname);
			int realid = int.Parse(realname);
			m_extrafaceid.Add(realid);
		}
	}

	public Sprite GetFaceImage(int faceid)
	{
		return GetFaceImage (faceid.ToString ());
	}
	/// <summary>
	/// Cached per face name. A missing texture returns null without being cached, so it is looked
	/// up again on each call.
	/// </summary>
	private Sprite GetFaceImage(string facename)
	{
		if(m_heroimg == null)
		{
			m_heroimg = new Dictionary<string, Sprite>();
		}
		if (m_heroimg.ContainsKey (facename)) {
			return m_heroimg[facename];
		}
		Texture2D img = Resources.Load("face/" + facename) as Texture2D;
		if (img == null) {
			return null;
		}
		// The sprite covers the whole texture with its pivot at the centre.
		Sprite result = Sprite.Create(img, new Rect(0,0,img.width,img.height), new Vector2(0.5f, 0.5f));
		m_heroimg.Add (facename, result);
		return result;
	}

	/// <summary>
	/// Picks the sprite for a hero's face id, falling back to the hero id for unknown heroes (age
	/// 0). Heroes older than 45 try "&lt;faceid&gt;-1" first: face 37 at age 50 tries "37-1" and
	/// then "37".
	/// </summary>
	public Sprite GetHeroImage(int heroid)
	{
		if(m_heroimg == null)
		{
			m_heroimg = new Dictionary<string, Sprite>();
		}
		Sprite result = null;
		DataHero hero = GetDataHero (heroid);
		string facename = heroid.ToString();
		string facename_lao = heroid.ToString () + "-1";
		int age = 0;
		if (hero != null) {
			age = GetHeroAge(hero);
			facename = hero.m_faceid.ToString();
			facename_lao = hero.m_faceid.ToString () + "-1";
		}
		
		if (age > 45) {
			result = GetFaceImage (facename_lao);
			if(result!=null)
			{
				return result;
			}
			result = GetFaceImage(facename);
		} else {
			result = GetFaceImage (facename);
		}
		return result;
	}
	//==========================    City Operations ==================================
	public List<DataCity> GetCitiesByGroup(int groupid)
	{
		// Group 0 returns the unowned cities.
		List<DataCity> result = new List<DataCity>();
		foreach(DataCity city in m_datacitys.Values)
		{
			if(city.m_groupid == groupid)
			{
				result.Add(city);
			}
		}
		return result;
	}
	//==========================  extra Hero Operations ==================================
	public delegate bool HeroFilter(DataHero hero);
	public List<DataHero> GetHeroByFilter(HeroFilter filter)
	{
		// A null filter returns every hero.
		List<DataHero> result = new List<DataHero> ();
		foreach(DataHero hero in m_dataheros.Values)
		{
			if (filter!=null) {
				if(!filter(hero)) continue;
			}
			result.Add(hero);
		}
		return result;
	}
	//==========================  Zhenxing Operations ==================================
	public ZhenxingInfo GetZhenxingInfo(ZHENXING zx)
	{
		// Throws KeyNotFoundException for a formation missing from the config.
		return m_zhenxinginfo[zx];
	}
	public ZhenxingTypeDetail GetZhenxingTypeDetail(ZHENXING_TYPE type)
	{
		// Only PINGDI, SHANQIU and SHUISHANG have tables; any other type throws.
		return m_zhenxingDixingCost [type];
	}
	public string GetZhenxingString(ZHENXING zx)
	{
		// Display label for each formation; values that are not listed get the same label as NONE.
		switch(zx){
			case ZHENXING.CHANGSHE:
				return "長蛇";
			case ZHENXING.FANGYUAN:
				return "方圓";
			case ZHENXING.FENGSHI:
				return "鋒矢";
			case ZHENXING.GOUXING:
				return "鉤型";
			case ZHENXING.HENGE:
				return "衡軛";
			case ZHENXING.HEYI:
				return "鶴翼";
			case ZHENXING.JIXING:
				return "箕型";
			case ZHENXING.SHUIZHEN:
				return "水陣";
			case ZHENXING.YANXING:
				return "雁型";
			case ZHENXING.YANYUE:
				return "偃月";
			case ZHENXING.YULIN:
				return "魚鱗";
			case ZHENXING.ZHUIXING:
				return "錐型";
			case ZHENXING.NONE:
				return  "無陣";
		}
		return "無陣";
	}

	public string GetZhenxingTypeString(ZHENXING_TYPE zt)
	{
		// Labels for the three formation types, with a fixed fallback label for any other value.
		switch(zt){
		case ZHENXING_TYPE.PINGDI:
			return "平地型";
		case ZHENXING_TYPE.SHANQIU:
			return "山丘型";
		case ZHENXING_TYPE.SHUISHANG:
			return "水上型";
		}
		return "錯誤";
	}

	//==========================  Hero state operatoin ==================================
	public string GetDandangString(HERO_DANDANG dandang)
	{
		// Labels only the four development tasks; every other task shows "-".
		switch (dandang) {
			case HERO_DANDANG.DEV_CHENGFANG:
				return "城防";
			case HERO_DANDANG.DEV_FANGZAI:
				return "防災";
			case HERO_DANDANG.DEV_SHANGYE:
				return "商業";
			case HERO_DANDANG.DEV_NONGYE:
				return "農業";
			default:
				return "-";
		}
	}
	public string GetStateString(HEROSTATE state)
	{
		// Unlisted states show "err".
		switch (state) {
			case HEROSTATE.DAIMING:
				return "待命";
			case HEROSTATE.DEAD:
				return "死亡";
			case HEROSTATE.JUNSHI:
				return "軍師";
			case HEROSTATE.JUNZHU:
				return "君主";
			case HEROSTATE.XIUXING:
				return "修行";
			case HEROSTATE.YIBAN:
				return "一般";
			case HEROSTATE.YINSHI:
				return "隱士";
			case HEROSTATE.ZAIYE:
				return "在野";
			default:
				return "err";
		}
	}

	public string GetSkillString(SKILL skill)
	{
		// Display label for each skill; unlisted skills show "err".
		switch (skill) {
			case SKILL.HUOJI:
				return "火計";
			case SKILL.FUBING:
				return "伏兵";
			case SKILL.HUNLUAN:	
				return "混亂";
			case SKILL.NEIHONG:	
				return "內訌";

			case SKILL.SHOUSHI: //city
				return "收拾";
			case SKILL.MIEHUO:
				return "滅火";
			case SKILL.QIYU:
				return "祈雨";
			case SKILL.TIANBIAN: //city
				return "天變";

			case SKILL.GUWU:
				return "鼓舞";
			case SKILL.JILI:	
				return "激勵";
			
			case SKILL.LUOSHI:
				return "落石";
			case SKILL.LUOSHA:
				return "落沙";
			case SKILL.SHUIJI:
				return "水計";
			case SKILL.ZHANBU:
				return "占卜";
				
			case SKILL.YAOSHU:
				return "妖術";
			case SKILL.HUANSHU:
				return "幻術";
			case SKILL.ZHILIAO:
				return "治療";
			case SKILL.XIANSHU:
				return "仙術";

			case SKILL.SUGONG:
				return "速攻";
			case SKILL.HUOJIAN:
				return "火箭";
			case SKILL.LUANSHE:
				return "亂射";
			case SKILL.QISHE:
				return "騎射";

			case SKILL.FENFA:
				return "奮發";
			case SKILL.BUZHEN:
				return "佈陣";
			case SKILL.QIANGXING:
				return "強行";
			case SKILL.FANJI:
				return "反計";
			case SKILL.SHUISHEN:
				return "水神";
			case SKILL.TENGJIA:
				return "藤甲";
			case SKILL.CHENZHUO:
				return "沉著";
				
			case SKILL.WUSHUANG:
				return "無雙";
			case SKILL.HUISHE:
				return "回射";
			case SKILL.YUANJIAN:
				return "遠箭";
			default:
				return "err";
		}
	}
	
	public string GetTerrianName(L2Terrian tr)
	{
		// Unlisted terrain returns an empty string.
		string retval = string.Empty;
		switch(tr)
		{
			case L2Terrian.CHENG:
				retval = "城";
				break;
			case L2Terrian.DAOLU:
				retval = "道路";
				break;
			case L2Terrian.GUAN:
				retval = "關";
				break;
			case L2Terrian.NONE:
				retval = "無";
				break;
			case L2Terrian.PING:
				retval = "平";
				break;
			case L2Terrian.SEN:
				retval = "森";
				break;
			case L2Terrian.SHAN:
				retval = "山";
				break;
			case L2Terrian.SHUI:
				retval = "水";
				break;
			case L2Terrian.ZHAO:
				retval = "沼澤";
				break;
			default:
				break;
		}
		return retval;
	}
    /// <summary>
    /// Counts how many thresholds in row grow of m_exptab the experience reaches, stopping at the
    /// first one it misses. For grow 0 and exp 2700: 700, 1300 and 2600 are reached and 5200 is
    /// not, so the result is 3. From 12000 up the result is 6. A grow above 15 is logged, and the
    /// table access then throws.
    /// </summary>
    int CalcSkillValid(int exp, int grow)
    {
        if (grow > 15)
        {
            Debug.LogError("grow err:" + grow.ToString());
        }

        int raw_sv = 0;
        for(int i=0; i<6; ++i)
        {
            if (exp < m_exptab[grow, i])
            {
                // raw_sv is always between 0 and 6 here, so the clamp does not change it.
                return Mathf.Clamp(raw_sv, 0, 6);
            }
            else
            {
                raw_sv = i + 1;
            }
        }

        return raw_sv;
    }
	/// <summary>
	/// level indexes a column and is valid only for 0 to 5. A level above 5 logs and returns 0.
	/// </summary>
	public int GetExpByLevel(int level, int grow)
	{
		// grow above 15 also returns 0 after logging. For grow 1 and level 2 the result is 4000.
		if(grow > 15 || level > 5)
		{
			Debug.LogError("grow/level err:" + grow.ToString() +"-" + level.ToString());
			return 0;
		}
		return m_exptab[grow, level];
	}
    /// <summary>
    /// Coroutine form of AddExp. The gain is clamped so exp never exceeds DataHero.ExpMax and a
    /// negative gain adds nothing. With a UI, each newly usable skill is announced in list order
    /// with a sound and a two-second wait. m_skill_valid is raised only after all announcements, so
    /// it changes only if the coroutine runs to its end.
    /// </summary>
    public IEnumerator AddExp(DataHero hero, int add, ui_sysinfo ui_si)
    {
        hero.m_exp += Mathf.Clamp(add, 0, DataHero.ExpMax - hero.m_exp);
        int skill_level = CalcSkillValid(hero.m_exp, hero.m_grow);
        if (skill_level > hero.m_skill_valid && skill_level <= 6)
        {
            if (ui_si != null)
            {
                // Announces the skills from the old valid count up to the new one. m_skills must
                // hold at least skill_level entries, or indexing throws.
                for (int i = hero.m_skill_valid; i < skill_level; ++i)
                {
                    string skillname = Instance.GetSkillString(hero.m_skills[i]);
                    ui_si.ShowSysInfo(string.Format("{0}具備了<color=#00b0ffff>{1}</color>能力", hero.ToColorStr(false), skillname), 2);
                    SoundManager.instance.PlayEF(EFFECT.SUCESS);
                    yield return new WaitForSeconds(2f);
                }
            }
            hero.m_skill_valid = skill_level;
        }
    }
	/// <summary>
	/// Immediate form: the same clamped gain and skill count update, without announcements.
	/// </summary>
	public void AddExp(DataHero hero, int add)
	{
		hero.m_exp += Mathf.Clamp (add, 0, DataHero.ExpMax - hero.m_exp);
		//update skillvalid
		int skill_level = CalcSkillValid(hero.m_exp, hero.m_grow);

		if (skill_level > hero.m_skill_valid && skill_level <= 6) {
			hero.m_skill_valid = skill_level;
		}
	}
	public void AddYongming(DataHero hero, int add)
	{
		// Keeps yongming within 0 and DataHero.YongmingMax, so a negative add can lower it but
		// never below 0.
		hero.m_yongming = Mathf.Clamp (hero.m_yongming + add, 0, DataHero.YongmingMax);
	}

    /// <summary>
    /// Recomputes every existing MetaGroup row from the live group. Each row's group id must still
    /// resolve in m_datagroups, since the group is used without a null check.
    /// </summary>
    public void UpdateMetaGroup()
    {
        foreach (MetaGroup t in m_metagroup.Values)
        {
            DataGroup group = GetDataGroup(t.m_groupid);
            t.m_color = group.m_color32;
            t.m_cities = GetCitiesByGroup(group.m_id);
            t.m_groupid = group.m_id;
            t.m_heronum = GetHerosByGroup(group.m_id).Count;
            t.m_jin = group.m_jin;
            t.m_liang = group.m_liang;
            t.m_masterid = group.m_masterid;
            t.m_shengwang = group.Shengwang;
            t.m_shibing = GetShibingByGroup(group.m_id);
            t.m_junshi = GetJunshiByGroup(group.m_id);
        }
    }

    /// <summary>
    /// Detaches a hero from its city: city lists, taishou and development slots. When changegroup
    /// is true it also detaches the hero from its group, clearing master and canmou links. A hero
    /// with city 0 is left entirely untouched, including its group.
    /// </summary>
    public void HeroLeave(DataHero hero, bool changegroup)
    {
        if (hero.m_city != 0)
        {
            if (hero.m_datacity.m_herolist.ContainsKey(hero.m_id))
            {
                hero.m_datacity.m_herolist.Remove(hero.m_id);
                if (hero.m_datacity.Taishou == hero)
                {
                    hero.m_datacity.Taishou = null;
                }
                if (hero.m_datacity.DevShangye == hero)
                {
                    hero.m_datacity.DevShangye = null;
                }
                if (hero.m_datacity.DevNongye == hero)
                {
                    hero.m_datacity.DevNongye = null;
                }
                if (hero.m_datacity.DevFangzai == hero)
                {
                    hero.m_datacity.DevFangzai = null;
                }
                if (hero.m_datacity.DevChengfang == hero)
                {
                    hero.m_datacity.DevChengfang = null;
                }
                // When the last serving hero leaves, the city becomes unowned and loses its
                // taishou.
                if (hero.m_datacity.m_herolist.Count == 0)
                {
                    hero.m_datacity.m_groupid = 0;
                    hero.m_datacity.m_group = null;
                    hero.m_datacity.Taishou = null;

                }
            }
            if (hero.m_datacity.m_herolistWide.Contains(hero))
            {
                hero.m_datacity.m_herolistWide.Remove(hero);
            }
            if (hero.m_datacity.m_herolistYinshi.Contains(hero))
            {
                hero.m_datacity.m_herolistYinshi.Remove(hero);
            }

            if (changegroup)
            {
                if (hero.m_datagroup != null)
                {
                    if (hero.isMaster)
                    {
                        hero.m_datagroup.Master = null;
                    }
                    if (hero.m_datagroup.Canmou == hero)
                    {
                        hero.m_datagroup.Canmou = null;
                    }
                    hero.m_groupid = 0;
                    hero.m_datagroup = null;

                }
            }

            // The city link is always cleared. Callers such as HeroGoHome and HeroMove set a new
            // one afterwards.
            hero.m_city = 0;
            hero.m_datacity = null;
        }
    }
    //The hero must have a city
    public void HeroMove(DataHero hero, DataCity city)
    {
        // The group and same-city checks only log; the move still happens. The hero leaves its old
        // city but keeps its group. A working hero becomes the taishou and sets the city's group
        // when it is the city's only hero, and a master always becomes taishou. ZAIYE and YINSHI
        // heroes join the matching city list.
        if(hero.isWork())
        {
            if(city.m_groupid != 0 && hero.m_groupid != city.m_groupid)
            {
                Debug.LogError("cant move to other group city");
            }
            if(hero.m_city == city.m_id)
            {
                Debug.LogError("cant move to self city");
            }
        }
        HeroLeave(hero, false);

        hero.m_datacity = city;
        hero.m_city = city.m_id;
        if (hero.isWork())
        {
            hero.m_datacity.m_herolist.Add(hero.m_id, hero);
            if (city.m_herolist.Count == 1)
            {
                city.Taishou = hero;
                city.m_group = hero.m_datagroup;
                city.m_groupid = hero.m_groupid;
            }
            if (hero.isMaster) //master go
            {
                city.Taishou = hero;
            }
        }
        else if (hero.m_state == HEROSTATE.ZAIYE)
        {
            city.m_herolistWide.Add(hero);
        }
        else if (hero.m_state == HEROSTATE.YINSHI)
        {
            city.m_herolistYinshi.Add(hero);
        }
    }

    /// <summary>
    /// Moves a working hero into a city of another group. The checks for an empty city, the hero's
    /// own city and a non-working hero only log. The hero leaves its old group, takes the city's
    /// group and gets loyalty from CalcNewZhong, so city.m_group must be non-null.
    /// </summary>
    public void HeroJoin(DataHero hero, DataCity city)
    {
        //no empty city
        if (city.m_groupid == 0 || city.m_herolist.Count == 0)
        {
            Debug.LogError(hero.DebugName + "join empty ciry?");
        }
        if (hero.isWork())
        {
            if (hero.m_groupid == city.m_groupid)
            {
                Debug.LogError(hero.DebugName + "join self city?");
            }
        }
        else
        {
            Debug.LogError(hero.DebugName + "is not work?");
        }
        HeroLeave(hero, true);

        hero.m_datacity = city;
        hero.m_city = city.m_id;
        hero.m_groupid = city.m_groupid;
        hero.m_datagroup = city.m_group;
        hero.m_zhong = Instance.CalcNewZhong(hero, city.m_group);
        hero.m_datacity.m_herolist.Add(hero.m_id, hero);
    }

    /// <summary>
    /// Turns a working hero into a ZAIYE hero who stays in the same city. The city is saved before
    /// HeroLeave because HeroLeave clears the link. Loyalty, group, soldiers, morale and training
    /// are all reset, and the task becomes TESHU.
    /// </summary>
    public void HeroGoHome(DataHero hero)
    {
        if(!hero.isWork())
        {
            Debug.LogError("state must be in working");
        }
        DataCity her = hero.m_datacity;
        HeroLeave(hero, true);
        hero.m_zhong = 0;
        hero.m_groupid = 0;
        hero.m_datagroup = null;
        hero.m_shibing = 0;
        hero.m_shiqi = 0;
        hero.m_xunlian = 0;
        hero.m_dandang = HERO_DANDANG.TESHU;

        hero.m_city = her.m_id;
        hero.m_datacity = her;
        hero.m_state = HEROSTATE.ZAIYE;
        her.m_herolistWide.Add(hero);
    }

    /// <summary>
    /// Turns a YINSHI or DAIMING hero into ZAIYE in its current city, clearing group and troop
    /// values. Any other state is only logged, and the hero must already have a city link. A
    /// xianren without items receives a random free item.
    /// </summary>
    public void HeroGoXiaye(DataHero hero)
    {
        if (!(hero.m_state == HEROSTATE.YINSHI || hero.m_state == HEROSTATE.DAIMING) || hero.isWork())
        {
            Debug.LogError("state err" + hero.m_state.ToString());
        }

        if (hero.m_datacity.m_herolistYinshi.Contains(hero))
        {
            hero.m_datacity.m_herolistYinshi.Remove(hero);
        }
        hero.m_zhong = 0;
        hero.m_groupid = 0;
        hero.m_datagroup = null;
        hero.m_shibing = 0;
        hero.m_shiqi = 0;
        hero.m_xunlian = 0;
        hero.m_dandang = HERO_DANDANG.TESHU;


        hero.m_state = HEROSTATE.ZAIYE;
        hero.m_datacity.m_herolistWide.Add(hero);
        if (isXianren(hero) && hero.m_items.Count == 0)
        {
            DataItem item = null;
            if (GetFreeItem(out item))
            {
                hero.AddItem(item.ItemID);
            }
        }
    }

    /// <summary>
    /// Recruits a ZAIYE, YINSHI or DAIMING hero into the city's group as YIBAN, or as JUNSHI when
    /// Zhi_base is above 90 (90 stays YIBAN). Unexpected states and cities are logged but the hero
    /// still joins. A YINSHI xianren without items receives a random free item.
    /// </summary>
    public void HeroGoWork(DataHero hero, DataCity city)
    {
        if (hero.isWork() || city.m_groupid == 0 || city.m_herolist.Count==0)
        {
            Debug.LogError("");
        }
        if (hero.m_state == HEROSTATE.ZAIYE)
        {
            hero.m_datacity.m_herolistWide.Remove(hero);
        }
		else if (hero.m_state == HEROSTATE.YINSHI)
		{
			hero.m_datacity.m_herolistYinshi.Remove(hero);
            //xianren item
            if (isXianren(hero) && hero.m_items.Count == 0)
            {
                DataItem item = null;
                if (GetFreeItem(out item))
                {
                    hero.AddItem(item.ItemID);
                }
            }
		}
        else if (hero.m_state == HEROSTATE.DAIMING)
        {
            //pass
        }
        else
        {
            Debug.LogError(hero.DebugName + "state err:" + hero.m_state.ToString());
        }

        hero.m_city = city.m_id;
        hero.m_datacity = city;
        hero.m_groupid = city.m_groupid;
        hero.m_datagroup = city.m_group;
        hero.m_zhong = Instance.CalcNewZhong(hero, city.m_group);
        hero.m_datacity.m_herolist.Add(hero.m_id, hero);
        hero.m_state = HEROSTATE.YIBAN;
        if (hero.Zhi_base > 90)
        {
            hero.m_state = HEROSTATE.JUNSHI;
        }
    }
    /// <summary>
    /// Items are released before anything else so they become free again. A xianren is not removed
    /// but reappears elsewhere as YINSHI; any other hero is marked DEAD, detached and removed from
    /// m_dataheros.
    /// </summary>
    public void HeroDead(DataHero hero)
    {
        foreach (ITEM item in hero.m_items)
        {
            ItemRelease(item);
        }

        if (isXianren(hero))
        {
            XianrenDead(hero);
        }
        else
        {
            hero.m_state = HEROSTATE.DEAD;
            HeroLeave(hero, true);
            if (m_dataheros.ContainsKey(hero.m_id))
            {
                m_dataheros.Remove(hero.m_id);
            }
        }
    }

    bool isXianren(DataHero hero)
    {
        // Hero ids 492 through 499 inclusive count as xianren.
        if (hero.m_id >= 492 && hero.m_id <= 499)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Detaches the hero from city and group, then places it as YINSHI in a random city with id
    /// from 1 to the number of cities. The Contains check keeps it from being listed twice.
    /// </summary>
    void XianrenDead(DataHero hero)
    {
        HeroLeave(hero, true);
        hero.m_state = HEROSTATE.YINSHI;
        int cityid = UnityEngine.Random.Range(1, m_datacitys.Keys.Count + 1);
        hero.m_city = cityid;
        hero.m_datacity = m_datacitys[cityid];
        if (!hero.m_datacity.m_herolistYinshi.Contains(hero))
        {
            hero.m_datacity.m_herolistYinshi.Add(hero);
        }
    }

    void ItemRelease(ITEM item)
    {
        // Marks the item free. The hero's own m_items list is not changed here.
        DataItem it = GetDataItem(item);
        it.cur_heroid = -1;
    }
    
    /// <summary>
    /// Picks uniformly among items with no holder. It returns false with a null item when every
    /// item is held, and the picked item's holder is not set here.
    /// </summary>
    bool GetFreeItem(out DataItem dataitem)
    {
        List<DataItem> result = new List<DataItem>();
        foreach (KeyValuePair<ITEM, DataItem> kv in m_dataitems)
        {
            if (kv.Value.cur_heroid == -1)
            {
                result.Add(kv.Value);
            }
        }
        if (result.Count == 0)
        {
            dataitem = null;
            return false;
        }
        dataitem = result[UnityEngine.Random.Range(0, result.Count)];
        return true;
    }
    /// <summary>
    /// Removes the group and every relation row that involves it. Its MetaGroup row, cities and
    /// heroes are not changed here.
    /// </summary>
    public void GroupDead(DataGroup group)
    {
        m_datagroups.Remove(group.m_id);
        List<GroupRelation> relations = GetRelation(group.m_id);
        foreach (GroupRelation r in relations)
        {
            m_relations.Remove(r);
        }
    }

    public List<DataHero> GetChildren(DataHero parent)
    {
        // Children are heroes whose m_parentid is the parent's id and who are not dead, among
        // loaded heroes only.
        List<DataHero> result = Instance.GetHeroByFilter((DataHero hero) =>
        {
            if (hero.m_parentid == parent.m_id && hero.m_state != HEROSTATE.DEAD)
            {
                return true;
            }
            return false;
        });

        return result;
    }

    public void EmptyCity(DataCity city)
    {
        // Logs when heroes remain, but the city is made unowned anyway.
        if (city.GetHeroByFilter(null).Count != 0)
        {
            Debug.LogError(string.Format("{0}:{1} heronum not 0", city.m_id, city.m_name));
        }
        city.m_groupid = 0;
        city.m_group = null;
        city.m_taishou = null;
    }
	//==========================    Relation Operations ==================================
	
	public GroupRelation GetRelation(int groupa, int groupb)
    {
        // Returns the first row for the pair in either order, or null when none exists.
        foreach (GroupRelation r in m_relations)
        {
            if ((r.m_groupA == groupa && r.m_groupB == groupb) || 
				(r.m_groupA == groupb  && r.m_groupB == groupa))
            {
                return r;
            }
        }
        return null;
    }

    public List<GroupRelation> GetRelation(int groupid)
    {
        // Every row in which the group appears on either side.
        List<GroupRelation> result = new List<GroupRelation> ();
        foreach( GroupRelation r in m_relations)
        {
            if(r.m_groupA == groupid || r.m_groupB == groupid)
            {
                result.Add(r);
            }
        }
        return result;
    }

    public List<DataGroup> GetJiemeng(int groupid)
    {
        List<DataGroup> result = new List<DataGroup>();
        // Rows with a positive m_jiemeng_month count as alliances, and the partner group is
        // returned for each. GetDataGroup gives null for an id no longer loaded.
        foreach (GroupRelation r in m_relations)
        {
            if (r.m_jiemeng_month > 0)
            {
                if (groupid == r.m_groupA)
                {
                    result.Add(GetDataGroup(r.m_groupB));
                }
                else if(groupid == r.m_groupB)
                {
                    result.Add(GetDataGroup(r.m_groupA));
                }
            }
        }
        return result;
    }
    

    //===================================Other config Oper=======
    public void DbgDataCheck()
    {
        //group-city
        if (Groups.Count != m_metagroup.Count)
        {
            // Checks that groups and MetaGroup rows match one to one. Each problem is logged, and
            // the city and hero checks below also call Debug.Break, which pauses the editor.
            Debug.LogError("group count err");
        }
        foreach (DataGroup group in Groups)
        {
            if (group.m_isdead)
            {
                Debug.LogError("dead group need remove");
            }
            if (!m_metagroup.ContainsKey(group.m_id))
            {
                Debug.LogError("metagroup miss:" + group.m_id);
            }

        }
        
        // A city's group id and group object must both be set or both be empty. An owned city
        // needs a taishou flagged as taishou, and its serving heroes must be working members of
        // the same group. Heroes in its ZAIYE and YINSHI lists must have the matching state, no
        // group and a city.
        foreach (DataCity city in m_datacitys.Values)
        {
            if (city.m_groupid == 0 && city.m_group!=null)
            {
                Debug.LogError(city.DebugName + "city group err 1");
                Debug.Break();
            }
            else if(city.m_groupid != 0 && city.m_group == null)
            {
                Debug.LogError(city.DebugName + "city group err 2");
                Debug.Break();
            }

            if (city.m_groupid != 0 && city.Taishou == null)
            {
                Debug.LogError(city.DebugName + "taishou err 1");
                Debug.Break();
            }
            else if (city.m_groupid == 0 && city.Taishou != null)
            {
                Debug.LogError(city.DebugName + "taishou err 2");
                Debug.Break();
            }
            if (city.Taishou != null && !city.Taishou.m_taishou)
            {
                Debug.LogError(city.DebugName + "taishou err 3");
                Debug.Break();
            }
            if (city.m_groupid != 0)
            {
                DataHero temp = default(DataHero);
                foreach (DataHero hero in city.GetHeroByFilter(null))
                {
                    if (hero.m_taishou)
                    {
                        if (temp == null)
                        {
                            temp = hero;
                        }
                        else
                        {
                            if (temp.m_id != hero.m_id)
                            {
                                Debug.LogError(hero.DebugName + "taishou multip");
                                Debug.Break();
                            }
                        }
                    }
                    if (hero.m_groupid == 0 || hero.m_datagroup == null)
                    {
                        Debug.LogError(hero.DebugName + "group conflict");
                        Debug.Break();
                    }
                    if (!hero.isWork())
                    {
                        Debug.LogError(hero.DebugName + "workstate confict:" + hero.m_state.ToString());
                        Debug.Break();
                    }
                    if (hero.m_groupid != city.m_groupid || hero.m_datagroup != city.m_group)
                    {
                        Debug.LogError(hero.DebugName + "conflict with city");
                        Debug.Break();
                    }
                }
                foreach (DataHero hero in city.GetYinshiHeroList())
                {
                    if (hero.m_state != (HEROSTATE.YINSHI))
                    {
                        Debug.LogError(hero.DebugName);
                        Debug.Break();
                    }
                    if (hero.m_groupid != 0 || hero.m_datagroup != null)
                    {
                        Debug.LogError(hero.DebugName);
                        Debug.Break();
                    }
                    if (hero.m_city == 0 || hero.m_datacity == null)
                    {
                        Debug.LogError(hero.DebugName);
                        Debug.Break();
                    }
                }
                foreach (DataHero hero in city.GetZaiyeHeroList())
                {
                    if (hero.m_state != (HEROSTATE.ZAIYE))
                    {
                        Debug.LogError(hero.DebugName);
                        Debug.Break();
                    }
                    if (hero.m_groupid != 0 || hero.m_datagroup != null)
                    {
                        Debug.LogError(hero.DebugName);
                        Debug.Break();
                    }
                    if (hero.m_city == 0 || hero.m_datacity == null)
                    {
                        Debug.LogError(hero.DebugName);
                        Debug.Break();
                    }
                }
            }
        }
        
        // For each live hero the city id must match the linked city, and working and ZAIYE heroes
        // must be in their city's matching list.
        foreach (DataHero hero in m_dataheros.Values)
        {
            if (!hero.isLive())
            {
                continue;
            }
            if(hero.m_city != 0 && hero.m_city!= hero.m_datacity.m_id)
            {
                Debug.LogError(hero.DebugName + " cityerr city:" + hero.m_city.ToString() + "not equ datacity:" + hero.m_datacity.m_id.ToString());
                Debug.Break();
            }
            if(hero.isWork() && !(hero.m_datacity.m_herolist.ContainsKey(hero.m_id)))
            {
                Debug.LogError(hero.DebugName + " work city err");
                Debug.Break();
            }
            if(hero.m_state == HEROSTATE.ZAIYE && !hero.m_datacity.m_herolistWide.Contains(hero))
            {
                Debug.LogError(hero.DebugName + " zaiye city err");
                Debug.Break();
            }
        }
    }

    /// <summary>
    /// Warns for each neighbour link that has no link back from the neighbour.
    /// </summary>
    void DBGCfgDataCheck()
    {
        foreach (DataCity city in m_datacitys.Values)
        {
            foreach(DataCity c in city.GetCityLinkByFilter(null))
            {
                if(!c.m_citylink.Contains(city))
                {
                    Debug.LogWarning(city.DebugName + " has no reserve link from " + c.DebugName);
                }
            }
        }
    }
    
    public string GetNPCName(NPC npc)
    {
        // Unlisted NPC kinds fall back to the generic label.
        switch (npc)
        {
            case NPC.CHILD:
                return "孩童";
            case NPC.KING:
                return "獻帝";
            case NPC.MAN:
                return "男人";
            case NPC.OLD_MAN:
                return "老漢";
            case NPC.OLD_WOMEN:
                return "老婆";
            case NPC.WOMEN:
                return "女人";
            default:
                return "平民";
        }
    }
    public DataItem GetDataItem(ITEM item)
    {
        // Unknown items are logged and return null.
        if (m_dataitems.ContainsKey(item))
        {
            return m_dataitems[item];
        }
        Debug.LogError("itemid err" + item.ToString());
        return null;
    }
	public delegate bool ItemFilter(ITEM item, DataItem dataitem);
	public List<ITEM> GetItems(ItemFilter filter)
	{
		List<ITEM> result = new List<ITEM>();
		foreach (KeyValuePair<ITEM, DataItem> kv in m_dataitems)
		{
			// A null filter returns every item id.
			if (filter == null || filter(kv.Key, kv.Value))
			{
				result.Add(kv.Key);
			}
		}
		return result;
	}

    /// <summary>
    /// Reputation is 70% of the base plus a quarter of the summed Minzhong, minus 15 per city, all
    /// with integer division. Base 1000 with two cities at Minzhong 60 and 80 gives 700 + 35 - 30 =
    /// 705.
    /// </summary>
    public int CalcShengwang(DataGroup group)
    {
        List<DataCity> cities = group.GetCities();
		int citysum = 0;
		foreach (DataCity c in cities)
			citysum += c.Minzhong;
        return group.m_shengwangbase * 70/100 + citysum / 4  - cities.Count * 3 * 5;
    }
    /// <summary>
    /// Commands per turn grow with the square of reputation: (Shengwang / 100)^2 * 0.07, truncated.
    /// The player adds 5, 4 or 3 by difficulty and is clamped to 3 to 7: reputation 500 gives 1, so
    /// 5 on NORMAL. AI groups add 3 plus the difficulty's numeric value, with no clamp.
    /// </summary>
    public int CalcCmdNum(DataGroup group)
    {
        int val = 0;
        if (group.m_isplayer)
        {
            if (m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                val = (int)(group.Shengwang * 0.01f * group.Shengwang*0.01f*0.07f) + 5;
                return Mathf.Clamp(val, 3, 7);
            }
            else if(m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                val = (int)(group.Shengwang * 0.01f * group.Shengwang * 0.01f * 0.07f) + 4;
                return Mathf.Clamp(val, 3, 7);
            }
            else
            {
                val = (int)(group.Shengwang * 0.01f * group.Shengwang * 0.01f * 0.07f) + 3;
                return Mathf.Clamp(val, 3, 7);
            }

        }
        else
        {
            val = (int)(group.Shengwang * 0.01f * group.Shengwang * 0.01f * 0.07f) + 3 + (int)(Instance.m_storycfg.m_difficult);
            return val;
        }
    }

    /// <summary>
    /// The natural log of Mei plus a random bonus below exp / 10000. Mei 100 gives 4. Below 10000
    /// exp the bonus is Range(0, 0), which returns 0.
    /// </summary>
    public int CalcShangyeGrow(DataHero hero)
    {
        int ret = hero.Mei;
        return (int)(Mathf.Log(ret)) + UnityEngine.Random.Range(0, hero.m_exp / 10000);
    }

    /// <summary>
    /// Same formula as CalcShangyeGrow but using Zheng.
    /// </summary>
    public int CalcNongyeGrow(DataHero hero)
    {
        int ret = hero.Zheng;
        return (int)(Mathf.Log(ret)) + UnityEngine.Random.Range(0, hero.m_exp / 10000);
    }

    /// <summary>
    /// Zhi / 30 plus the same experience bonus, so Zhi 90 gives 3 before the bonus.
    /// </summary>
    public int CalcZhishuiGrow(DataHero hero)
    {
        int ret = hero.Zhi;
		return ret/30 + UnityEngine.Random.Range(0, hero.m_exp / 10000);
    }

    /// <summary>
    /// WU / 40 plus the experience bonus, so WU 80 gives 2.
    /// </summary>
    public int CalcChengfangGrow(DataHero hero)
    {
        int ret = hero.WU;
		return ret/40 + UnityEngine.Random.Range(0, hero.m_exp / 10000);
    }

	public int CalcMinzhongGrow(DataHero hero, int jin)
	{
		// renkou / 100 is integer division before the square root. With renkou 40000 and Minzhong
		// 80 the divisor is (20 + 80) * 10 = 1000, so 5000 gold gives 5.
		return (int)(jin / ((Mathf.Sqrt(hero.m_datacity.m_renkou/100) + hero.m_datacity.Minzhong) * 10));
	}
	
	/// <summary>
	/// Food for a march: 35 per 10000 soldiers per day, or 60 when attacking. Days of zero or less
	/// are logged but still computed. 10000 attacking soldiers for 30 days need 1800.
	/// </summary>
	public int CalcBinliangNeed(int shibing, int days, bool attacker)
	{
        if (days <= 0)
        {
            Debug.LogError("days err:" + days.ToString());
        }
        int need_base = 35;
        if (attacker)
        {
            need_base = 60;
        }
		return (int)(shibing / 10000.0f * need_base * days);
	}

	/// <summary>
	/// Inverse of CalcBinliangNeed: 1800 food for 10000 attackers lasts 1800 / 60 = 30 days. No
	/// soldiers returns 0 to avoid dividing by zero.
	/// </summary>
	public int CalcBingliangToDays(int shibing, int bingliang, bool attacker)
	{
        if (shibing == 0)
        {
            return 0;
        }
        int need_base = 35;
        if (attacker)
        {
            need_base = 60;
        }
		return (int)(bingliang / (shibing / 10000.0f * need_base));
	}
    /// <summary>
    /// With a null group no tech or AI discount applies. LV3 is checked first, so the highest
    /// tuntian level held decides the cut. AI factions use half the base. Result =
    /// shibing * base * days / 10000.
    /// </summary>
    public int CalcBinliangNeedNormal(DataGroup group, int shibing, int days)
    {
        // Any difficulty outside the three listed keeps 10 + MonthGone / 12 with integer division.
        // On HARD after 24 months the base is 8 + 2 = 10. TUNTIAN_LV2 takes it to 8 and an AI
        // group halves it to 4, so 20000 soldiers for 30 days need 20000 * 4 * 30 / 10000 = 240.
        float need_base = 10 + MonthGone/12;
        if ( Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
        {
            need_base = 5;
        }
        else if(Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
        {
            need_base = 8;
        }
        else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
        {
            need_base = 8 + MonthGone/12.0f;
        }
        
        if (group!=null)
        {
            if (group.HasTech(TECH_ITEM.TUNTIAN_LV3))
            {
                need_base -= 3;
            }else if (group.HasTech(TECH_ITEM.TUNTIAN_LV2))
            {
                need_base -= 2;
            }
            else if (group.HasTech(TECH_ITEM.TUNTIAN_LV1))
            {
                need_base -= 1;
            }
            need_base = Mathf.Clamp(need_base, 0, 100);
        }

        if (group!=null && !group.m_isplayer)
        {
            need_base /= 2;
        }

        return (int)(shibing* need_base * days / 10000.0f);

    }

    /// <summary>
    /// Looks only at the first YINSHI hero in the searcher's city. If the searcher's Zheng + Mei is
    /// higher, a draw of 51 to 99 out of 0 to 99 (49 in 100) finds that hero. Otherwise, or with an
    /// empty list, it returns null.
    /// </summary>
    public DataHero CalcSousuoHero(DataHero hero)
    {
        List<DataHero> rec = hero.m_datacity.GetYinshiHeroList();
        if (rec == null || rec.Count == 0)
        {
            return null;
        }
        DataHero cmp = rec[0];
        if (hero.Zheng + hero.Mei > cmp.Zheng + cmp.Mei)
        {
            int rate = UnityEngine.Random.Range(0, 100);
            Debug.Log("yr=" + rate.ToString());
            if (rate > 50)
            {
                return cmp;
            }
        }
        return null;
    }

    public bool CalcDengyong(DataHero source, DataHero dest, int gold)
    {
        int dy_rate = PreCalcDengyong(source, dest, gold);
        
        Debug.Log("dengyong dfrate=" + dy_rate);
        // Success needs a draw above the rate: rate 20 succeeds on 21 to 99, 79 in 100, and rate
        // 100 never succeeds.
        bool r = UnityEngine.Random.Range(0, 100) > dy_rate;
        return r;
    }

    /// <summary>
    /// Resistance of dest to being recruited by source, from 20 to 100, where higher is harder.
    /// Loyalty of 90 or more returns 100 outright. Otherwise the base is loyalty (or 60 when not
    /// working), adjusted by family ties, likes, stat gaps of up to 5 each and yiqi, and then by
    /// difficulty. Example: not working gives 60; source Zhi 20 higher gives 55; Mei 3 lower gives
    /// 58; a player source on NORMAL gives 63.
    /// </summary>
    public int PreCalcDengyong(DataHero source, DataHero dest, int gold)
    {

        if (dest.m_zhong >= 90)
        {
            return 100;
        }
        int base_xin = 0;
        if (dest.isWork())
        {
            base_xin = dest.m_zhong;
        }
        else
        {
            base_xin = 60;
        }
        if (dest.m_parentid == source.m_id || source.m_parentid == dest.m_id)
        {
            if (Instance.m_storycfg.m_family_ralationship)
            {
                base_xin -= 10;
                base_xin = Mathf.Clamp(base_xin, 0, 100);
            }
        }
        if (dest.m_familygroup != 0 && dest.m_familygroup == source.m_familygroup)
        {
            if (Instance.m_storycfg.m_family_ralationship)
            {
                base_xin -= 10;
                base_xin = Mathf.Clamp(base_xin, 0, 100);
            }
        }
        if (Instance.m_storycfg.m_like_ralationship)
        {
            if (dest.m_datagroup!=null && dest.m_datagroup.m_master != null)
            {
                // When enabled, dest resists less the further its like is from its own master's,
                // by up to 50. Distance from the source's like beyond 30 adds resistance, and
                // distance under 30 lowers it, by up to 30 either way.
                base_xin -= Mathf.Clamp(Mathf.Abs(dest.m_like - dest.m_datagroup.m_master.m_like) / 2, 0, 50);
            }
            base_xin += Mathf.Clamp(Mathf.Abs(source.m_like - dest.m_like) - 30, -30, 30);
        }

        base_xin = Mathf.Clamp(base_xin, 0, 100);

        base_xin -= Mathf.Clamp(source.Zhi - dest.Zhi, -5, 5);
        base_xin = Mathf.Clamp(base_xin, 0, 100);

        base_xin -= Mathf.Clamp(source.Zheng - dest.Zheng, -5, 5);
        base_xin = Mathf.Clamp(base_xin, 0, 100);

        base_xin -= Mathf.Clamp(source.Mei - dest.Mei, -5, 5);
        base_xin = Mathf.Clamp(base_xin, 0, 100);
        if (dest.isWork())
        {
            base_xin += dest.m_yiqi;
            base_xin = Mathf.Clamp(base_xin, 0, 100);
        }
        base_xin = Mathf.Clamp(base_xin, 20, 100);

        // source must belong to a group, since its player flag is read without a null check.
        if (source.m_datagroup.m_isplayer)
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                base_xin = (int)(base_xin * 0.8f);
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                base_xin = (int)(base_xin * 1.1f);
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
                base_xin = (int)(base_xin * 1.3f);
            }
        }else
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                base_xin += 5;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                base_xin -= 5;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
                base_xin -= 15;
            }
        }
        base_xin = Mathf.Clamp(base_xin, 20, 100);
        return base_xin;
    }

    /// <summary>
    /// Chance that a sowing of discord works is source Zhi over source Zhi plus the average of
    /// target and target master Zhi, shifted by difficulty. Zhi 90 against 70 and 80 gives 90 / 165
    /// = 0.55, minus 0.3 for a player on HARD. Success returns 2 to 5 and failure 0. dest must have
    /// a group with a master.
    /// </summary>
    public int CalcLijian(DataHero source, DataHero dest)
    {
		int stay = (dest.Zhi + dest.m_datagroup.Master.Zhi) / 2;
        float lr = (float)source.Zhi / (float)(source.Zhi + stay);
        if (source.m_datagroup.m_isplayer)
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                lr -= 0.2f;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
                lr -= 0.3f;
            }
        }
        else
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                lr += 0.1f;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
                lr += 0.2f;
            }
        }
        Debug.Log("lijian rate :" + lr.ToString());
        lr = Mathf.Clamp(lr, 0, 1);
        if(UnityEngine.Random.Range(0f, 1.0f) < lr)
        {
            return UnityEngine.Random.Range(2, 6);
        }
        return 0;
    }

    public int CalcNewZhong(DataHero hero, DataGroup group)
    {
        // Starts at 100 minus a third of the like gap to the master: 40 against 100 gives 80.
        // Parent or child of the master adds 10, and the same non-zero family group adds 10.
        // Player groups get +20 on EASY and +10 on NORMAL, and the result is clamped to 100.
        int val= Mathf.Clamp(100 - Mathf.Abs(hero.m_like - group.m_master.m_like) / 3, 0, 100);
		if (hero.m_parentid == group.m_master.m_id || hero.m_id == group.m_master.m_parentid) {
			val += 10;
			val = Mathf.Clamp(val, 0, 100);
		}
		if ( hero.m_familygroup != 0 && hero.m_familygroup == group.m_master.m_familygroup) {
			val += 10;
			val = Mathf.Clamp(val, 0, 100);
		}
        if (group.m_isplayer)
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                val += 20;
            }
            else 
            if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                val += 10;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
            }
            
        }
        else
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
            }
        }
        return Mathf.Clamp(val, 0, 100);
    }

    /// <summary>
    /// Days of loyalty gained from a gift of gold. joggle = sqrt(17 - (75 - like gap) / 5) with
    /// integer division inside. With gap 0, master Mei 81 and 400 gold: 9 * 20 / 1.41 / 5 = 25.5,
    /// clamped to 15. Player groups add 1 to 4 on EASY or 1 to 2 on NORMAL. dest must have a group
    /// with a master.
    /// </summary>
    public int CalcZhongGrow(DataHero dest, int gold)
    {
        float joggle = Mathf.Sqrt(17 - (75 - Mathf.Abs(dest.m_like - dest.m_datagroup.m_master.m_like))/5);
        float day = Mathf.Sqrt(dest.m_datagroup.m_master.Mei) * Mathf.Sqrt(gold) / joggle;
        day /= 5;
        day = Mathf.Clamp(day, 0, 15);
        if (dest.m_datagroup.m_isplayer)
        {
            if (Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                day += UnityEngine.Random.Range(1, 5);
            }
            else
            {
                if (Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
                {
                    day += UnityEngine.Random.Range(1, 3);
                }
                else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
                {
                }
            }
        }
        return (int)day;
    }

    public int CalcZhongDegrow(DataHero dest)
    {
        if (dest.m_datagroup == null)
        {
            // Without a group the whole current loyalty is returned. Otherwise the drop is 2 to 6.
            return dest.m_zhong;
        }
		return UnityEngine.Random.Range (2, 7);
    }

	public int CalcMubing(DataHero source)
	{
		// Recruits Mei * 10 + yongming + group reputation soldiers, never more than the city's
		// population. Mei 70, yongming 300 and reputation 500 give 1500.
		int val = source.Mei * 10 + source.m_yongming + source.m_datagroup.Shengwang;
		return Mathf.Clamp(val, 0, source.m_datacity.m_renkou);
	}

	public int CalcHuibing(DataHero source)
	{
		// WU * 10 * (kind + 1), capped by the city's population: WU 80 with kind 1 gives 1600.
		int val = source.WU * 10 * (source.m_kind + 1);
		return Mathf.Clamp(val, 0, source.m_datacity.m_renkou);
	}

	public int CalcLueduoJin(DataHero source)
	{
		// Range(2, 4) gives 2 or 3, so WU 80 with kind 0 loots 320 or 480 gold.
		return source.WU * 2 * (source.m_kind + 1) * UnityEngine.Random.Range(2, 4);
	}

	public int CalcLueduoLiang(DataHero source)
	{
		// Multiplier 5 to 7. WU below 80 makes the result negative.
		return (source.WU - 80) * (source.m_kind + 1) * UnityEngine.Random.Range(5,8);
	}

	/// <summary>
	/// Masters always get 20000. Others start at 8000 and gain 500 for each 416 yongming (10000 /
	/// 24): 1000 yongming gives 2 steps, 9000. 10000 yongming reaches 24 steps, 20000.
	/// </summary>
	public int CalcMaxShibing(DataHero hero)
	{
        if (hero.isMaster)
        {
            return 20000;
        }
		int base_shibing = 8000;
		int max_shibing = 20000;
		int add_shibing = 500;
		int yongming_need = (max_shibing - base_shibing) / add_shibing;
		int yongming_for_one_add = 10000 / yongming_need;
		return 8000 + (hero.m_yongming / yongming_for_one_add) * 500;
	}

	public float DiffCoe
	{
        // 1, 1.3 or 1.7 for EASY, NORMAL and HARD, and 1 for any other value.
        get {
            if ( Instance.m_storycfg.m_difficult == StoryDifficult.EASY)
            {
                return 1;
            }
            else
                if ( Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL)
            {
                return 1.3f;
            }
            else if (Instance.m_storycfg.m_difficult == StoryDifficult.HARD)
            {
                return 1.7f;
            }
            return 1;
        }
	}
	public int CalcXunlian(DataHero source, DataHero dest)
	{
		// Each hero contributes a tenth of its WU, truncated, so 85 and 72 give 8 + 7 = 15.
		return source.WU / 10 + dest.WU / 10;
	}

	/// <summary>
	/// Alliance succeeds when the offer's value (2 * jin + liang + 500) is at least 2000 and not
	/// below hate cubed times qixian over 2. For hate 10 and qixian 6 the bar is 3000, so jin 1000
	/// and liang 1000 (3500) succeed. A relation row for the pair must exist.
	/// </summary>
	public bool CalcJiemeng(JieMengData jm)
	{
		GroupRelation r = GetRelation (jm.m_source_group.m_id, jm.m_dest_group.m_id);
		
		int money = jm.m_jin * 2 + jm.m_liang;
        money += 500;
		if (money < 2000) {
			return false;
		}
		if (r.m_hate * r.m_hate* r.m_hate *jm.m_qixian/ 2 > money) {
			return false;
		}
		return true;
	}

	public int CalcWJJingong(JingongData jg)
	{
		int money = jg.m_jin * 2 + jg.m_liang;
		// Square root of 2 * jin + liang, truncated: 200 jin and 500 liang give 30.
		int val = (int)(Mathf.Sqrt (money));
		return val;
	}

	public void RefreshZhongByNewMaster(DataGroup group)
	{
		// Recomputes loyalty for every hero the group reports, against the current master, so the
		// master must be set first.
		foreach (DataHero h in group.GetDataHeros()) {
			h.m_zhong = CalcNewZhong(h, group);
		}
	}

	public void ZhongDecCommon(DataHero hero)
	{
        if (hero.m_datagroup != null && hero.m_datagroup.Master != null)
        {
            // Loyalty drops by a tenth of the like gap to the master, never below 0: a gap of 45
            // takes 4. Heroes without a group or master are unchanged.
            int dec = Mathf.Abs(hero.m_like - hero.m_datagroup.Master.m_like) / 10;
            hero.m_zhong -= Mathf.Clamp( dec, 0, hero.m_zhong);
        }
	}

    public void CalcAllShengwang()
    {
        foreach(DataGroup group in Groups)
        {
            // Assigning the property to itself runs its setter for every group, as AferRetrieve
            // does after a load.
            group.ShengwangBase = group.ShengwangBase;
        }
    }

    public int CalcMiPerJin(DataGroup group)
    {
        // Depends only on the current month: 3 in months 1, 4, 7 and 10, 4 in months 2, 5, 8 and
        // 11, and 5 otherwise.
        if (m_month == 1 || m_month == 4 || m_month == 7 || m_month == 10)
        {
            return 3;
        }
        if (m_month == 2 || m_month == 5 || m_month == 8 || m_month == 11)
        {
            return 4;
        }
        return 5;
    }
    
    public int CalcMaxQili(DataHero hero)
    {
        // Zhi above 75 adds 4 per point, so Zhi 90 gives 160.
        if (hero.Zhi >= 75)
        {
            return 100 + (hero.Zhi - 75) * 4;
        }
        return 100;
    }

    /// <summary>
    /// Returns the first id from 5000 upward that no custom hero uses. Heroes of the loaded game
    /// are not checked.
    /// </summary>
    public int GenNewHeroID()
    {
        int base_id = 5000;
        int id = base_id;
        while(true)
        {
            if (m_custom_dataheros.ContainsKey(id))
            {
                id += 1;
            }
            else
            {
                break;
            }
        }
        return id;
    }
}
