/*
 * Holds item and stage data in memory, loaded from JSON text assets through ResourceLoader
 * callbacks. loadJson starts both loads: items come from one asset, while stage info is fetched
 * one numbered file at a time, each callback requesting the next until a request yields no text
 * asset, and only then are the block layouts for every counted stage requested. Saved "got" flags
 * from GameManager are merged in by position during loading and written back as JSON arrays by
 * saveItems. The query methods look entries up by id or stage number and assume loading has
 * finished.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class DataManager
{
	/// <summary>
	/// Created when the class is first used; there is no lock or lazy step.
	/// </summary>
	private static DataManager instance = new DataManager();
	public static DataManager Instance {
		get {
			return instance;
		}
	}
	/// <summary>
	/// Keyed by the item id from the JSON, not by the position in the file.
	/// </summary>
	private Dictionary<int, ItemData> itemDataDic = null;
	private List<TextAsset> textAssetList = null;
	/// <summary>
	/// Keyed by each stage's "no" field.
	/// </summary>
	private Dictionary<int,StageData> stageDataDic = null;
	/// <summary>
	/// Filled in the order the block callbacks arrive, so it is searched by StageBlocks.no rather
	/// than indexed.
	/// </summary>
	private List<StageBlocks> stageBlockList = null;
	private Dictionary<int,StageBlocks> stageBlockDic = null;
	/// <summary>
	/// Reset to 0 by loadStageData, then counts stage info files as they load; the block loader
	/// uses it as the stage count.
	/// </summary>
	private int maxStage = 49;

	public enum BonusType
	{
		NONE = 0,
		COIN,
		ITEM
	}

	/// <summary>
	/// One item entry; isGot is merged from save data rather than read from the item JSON.
	/// </summary>
	public class ItemData
	{
		public string name;
		public string codename;
		public bool isWeapon;
		public bool isGot;

		public ItemData ()
		{}

		public ItemData (string name, string codename, bool isWeapon, bool isGot)
		{
			this.name = name;
			this.codename = codename;
			this.isWeapon = isWeapon;
			this.isGot = isGot;
		}
	}

	public class QuestData
	{
		public int type;
		public int value;

		public QuestData ()
		{}

		public QuestData (int type, int value)
		{
			this.type = type;
			this.value = value;
		}
	}

	public class BonusData
	{
		public int type;
		public int value;
		public bool isGot;

		public BonusData ()
		{}

		public BonusData (int type, int value, bool isGot)
		{
			this.type = type;
			this.value = value;
			this.isGot = isGot;
		}
	}

	public class StageData
	{
		public QuestData quest;
		public BonusData bonus;
		public string bg;
		public bool story;
		public string tips;
		public StageData ()
		{}

		public StageData (QuestData quest, BonusData bonus, string bg, bool story, string tips)
		{
			this.quest = quest;
			this.bonus = bonus;
			this.bg = bg;
			this.story = story;
			this.tips = tips;
		}
	}

	/// <summary>
	/// Filled by JsonMapper from the stage JSON; the two-element arrays are only defaults and are
	/// replaced by whatever the JSON holds.
	/// </summary>
	public class Blocks {
		public int[] Position = new int[2];
		public int[] Size = new int[2];
		public string Type = string.Empty;

		public Blocks () {}
		public Blocks (int[] position, int[] size, string type)
		{
			Position = position;
			Size = size;
			Type = type;
		}
	}
	public class StageBlocks {
		public int no;
		public List<Blocks> blockList;

		public StageBlocks ()
		{}

		public StageBlocks (int no, List<Blocks> blockList)
		{
			this.no = no;
			this.blockList = blockList;
		}
	}
	/// <summary>
	/// Both loads go through ResourceLoader callbacks; the dictionaries exist right away but stay
	/// empty until the callbacks run.
	/// </summary>
	public void loadJson ()
	{
		loadItemData();
		loadStageData();
	}
	
	private void loadItemData ()
	{
		itemDataDic = new Dictionary<int, ItemData>();
		ResourceLoader resourceLoader = ResourceLoader.shared();
		resourceLoader.resourceLoad(ResourceLoader.ResourceType.RES_DATA_ITEM,string.Empty,false,onLoadedItem);
	}
	
	private void onLoadedItem (string fileName, string assetName, object obj)
	{
		TextAsset textAsset = obj as TextAsset;
		if(textAsset != null) {
			JsonData jsonData = JsonMapper.ToObject(textAsset.text);
			// The save holds a JSON array of booleans; entry i takes flag i, and items past the
			// end of the saved list start as not got.
			List<bool> getDataList = JsonMapper.ToObject<List<bool>>(GameManager.Instance.ItemGetData);
			if(getDataList == null) {
				getDataList = new List<bool>();
			}
			for(int i=0; i<jsonData.Count; i++) {
				int id = (int)(jsonData[i]["id"]);
				string name = (string)(jsonData [i] ["name"]);
				string codename = (string)(jsonData [i] ["codename"]);
				bool isWeapon = (bool)(jsonData [i] ["isWeapon"]);
				bool isGot = false;
				if(i < getDataList.Count) {
					isGot = getDataList[i];
				}
				// A repeated id makes Dictionary.Add throw and stops the rest of the file from
				// loading.
				itemDataDic.Add(id,new ItemData(name, codename, isWeapon,isGot));
			}
		}else {
			
		}
	}
	
	private void loadStageData ()
	{
		stageDataDic = new Dictionary<int, StageData>();
		textAssetList = new List<TextAsset>();
		maxStage = 0;
		// Starts the chain with index 0, which requests "StageData1".
		loadStageData(maxStage);
	}
	private void loadStageData(int index)
	{
		ResourceLoader resourceLoader = ResourceLoader.shared();
		resourceLoader.resourceLoad(ResourceLoader.ResourceType.RES_DATA_STAGEINFO,"StageData" + (index +1).ToString(),false,onLoadedStageData);
	}
	
	private void onLoadedStageData (string fileName, string assetName, object obj)
	{
		TextAsset textAsset = obj as TextAsset;
		int no;
		if(textAsset != null) {
				textAssetList.Add(textAsset);
				// The asset name gives a zero-based index into the saved bonus flags, e.g.
				// "StageData3" gives 2.
				no = int.Parse(assetName.Replace("StageData",string.Empty)) - 1;

				List<bool> getDataList = JsonMapper.ToObject<List<bool>>(GameManager.Instance.BonusData);
				if(getDataList == null) {
					getDataList = new List<bool>();
				}
				JsonData jsonData = JsonMapper.ToObject(textAsset.text);
					// The dictionary key comes from the JSON "no" field, while the bonus flag
					// index comes from the file name.
					int stageNum = (int)(jsonData["no"]);
					QuestData quest = new QuestData((int)(jsonData["quest"]["type"]),(int)(jsonData["quest"]["value"]));
					BonusData bonus;
					if(no < getDataList.Count) {
						bonus = new BonusData((int)(jsonData["bonus"]["type"]),(int)(jsonData["bonus"]["value"]),getDataList[no]);
					}
					else {
						bonus = new BonusData((int)(jsonData["bonus"]["type"]),(int)(jsonData["bonus"]["value"]),false);
					}
					// A stage without a bonus counts as already collected.
					if(bonus.type == (int)DataManager.BonusType.NONE) {
						bonus.isGot = true;
					}
					string bg = (string)(jsonData["bg"]);
					bool story = (bool)(jsonData["story"]);
					string tips = (string)jsonData["tips"];
					stageDataDic.Add(stageNum, new StageData(quest, bonus, bg, story, tips));
			// Counts this stage and requests the next file, e.g. after StageData3 loads maxStage
			// is 3 and "StageData4" is asked for.
			maxStage++;
			loadStageData(maxStage);
		}else {
			// The first missing file ends the chain; block data is loaded only for the stages
			// counted so far.
			loadStageBlockData();
		}
	}

	private void loadStageBlockData ()
	{
		stageBlockList = new List<StageBlocks>();
		ResourceLoader resourceLoader = ResourceLoader.shared();
			// Requests Stage1 through Stage{maxStage}; all requests go out at once and their
			// callbacks may add to stageBlockList in any order.
			for(int j=0; j<maxStage; j++) {
				resourceLoader.resourceLoad(ResourceLoader.ResourceType.RES_DATA_STAGE,"Stage" + (j+1).ToString(),false,onLoadedStage);
			}
	}

	private void onLoadedStage (string fileName, string assetName, object obj)
	{
		TextAsset textAsset = obj as TextAsset;
		if(textAsset != null) {
			List<Blocks> block = JsonMapper.ToObject<List<Blocks>> (textAsset.text);
			// e.g. "Stage12" gives 12, the number loadStageBlocks searches for.
			int no = int.Parse(assetName.Replace("Stage", string.Empty));
			stageBlockList.Add(new StageBlocks (no, block));
		}
		else {
			
		}
	}

	/// <summary>
	/// These lookups throw KeyNotFoundException for a stage number that was not loaded.
	/// </summary>
	public QuestData loadQuestData (int stageNum)
	{
		return stageDataDic[stageNum].quest;
	}

	public BonusData loadBonusData (int stageNum)
	{
		return stageDataDic[stageNum].bonus;
	}
	public string loadBGName (int stageNum)
	{
		return stageDataDic[stageNum].bg;
	}
	public bool hasAfterStory (int stageNum)
	{
		return stageDataDic[stageNum].story;
	}

	public string loadTips (int stageNum)
	{
		return stageDataDic[stageNum].tips;
	}

	/// <summary>
	/// Writes the flags in the dictionaries' enumeration order; on the next load they are read back
	/// by position, item by item and stage by stage.
	/// </summary>
	public void saveItems ()
	{
		//アイテム
		List<bool> getDataList = new List<bool>();
		foreach(ItemData item in itemDataDic.Values){
			getDataList.Add(item.isGot);
		}
		GameManager.Instance.SetItemGetData(JsonMapper.ToJson(getDataList));

		//コイン
		List<bool> bonusGetDataList = new List<bool>();
		foreach(StageData stage in stageDataDic.Values){
			bonusGetDataList.Add(stage.bonus.isGot);
		}
		GameManager.Instance.SetBonusGetData(JsonMapper.ToJson(bonusGetDataList));

	}
	
	/// <summary>
	/// Changes only memory; saveItems must run for the change to be stored.
	/// </summary>
	public void getItem (int id)
	{
		itemDataDic[id].isGot = true;
	}
	public void getBonus (int stageNum)
	{
		stageDataDic[stageNum].bonus.isGot = true;
	}
	
	public bool isItemGot (int id)
	{
		return itemDataDic[id].isGot;
	}
	public bool isBonusGot (int stageNum)
	{
		return stageDataDic[stageNum].bonus.isGot;
	}
	public ItemData itemDataAt (int id)
	{
		return itemDataDic[id];
	}
	public BonusData bonusDataAt (int stageNum)
	{
		return stageDataDic[stageNum].bonus;
	}
	public int itemNum ()
	{
		return itemDataDic.Count;
	}
	public int maxStageNum ()
	{
		return maxStage;
	}

	/// <summary>
	/// Throws when no entry has the given number, since SingleOrDefault then returns null; two
	/// entries with the same number make SingleOrDefault throw as well.
	/// </summary>
	public List<Blocks> loadStageBlocks (int stageNum) {
		return (from data in stageBlockList where data.no == stageNum select data).SingleOrDefault().blockList;
	}
}
