/*
 * Turns the current stage's quest record into display text and checks whether its condition is
 * met. Both public methods load the quest data for the stage number held by the game manager. They
 * switch on its integer type, whose values must follow the order of QuestType and QuestStrings.
 * Conditions read play counters, magic-use flags, the equipped id, an enemy-touch flag set from
 * outside through myunitHitEnemy, or the active children of the block manager.
 */
using UnityEngine;

public class QuestManager : MonoBehaviour {

	#region SINGLETON PATTERN
	static QuestManager instance = null;
	public static QuestManager Instance { get { return instance; } }
	
	void Awake () {
		if (instance == null) {
			instance = this;
		}else{
			Destroy(gameObject);
		}
	}
	#endregion
	
	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Indexed by quest type, so entry order must match QuestType; the moves, times and equip
	/// entries are suffixes that showQuest prefixes with a number or an item name.
	/// </summary>
	string[] QuestStrings = {"なし","手以内にクリア","秒以内にクリア","魔法を使わずにクリア","魔法を使ってクリア",
		"マイユニットが敵に触れないようにクリア","敵を倒してクリア","宝を潰さずにクリア","を装備してクリア"
	};
	public enum QuestType {
		NONE,
		MOVES,
		TIMES,
		NOUSEMAGIC,
		USEMAGIC,
		NOHITENEMY,
		HITENEMY,
		NOHITITEM,
		EQUIP
	}

	Transform[] blocks;
	[SerializeField]
	private bool isMyunitHitEnemy;

	/// <summary>
	/// Example: a MOVES quest with value 10 returns "10" followed by the MOVES suffix; a type
	/// outside the enum falls through to an empty string.
	/// </summary>
	public string showQuest(){
		DataManager.QuestData questData = DataManager.Instance.loadQuestData(GameManager.Instance.CurrentStageNum);
		switch(questData.type){
		case((int)QuestType.NONE):
			return QuestStrings[questData.type];
		case((int)QuestType.MOVES):
			return questData.value + QuestStrings[questData.type];
		case((int)QuestType.TIMES):
			return questData.value + QuestStrings[questData.type];
		case((int)QuestType.NOUSEMAGIC):
			return QuestStrings[questData.type];
		case((int)QuestType.USEMAGIC):
			return QuestStrings[questData.type];
		case((int)QuestType.NOHITENEMY):
			return QuestStrings[questData.type];
		case((int)QuestType.HITENEMY):
			return QuestStrings[questData.type];
		case((int)QuestType.NOHITITEM):
			return QuestStrings[questData.type];
		case((int)QuestType.EQUIP):
			return DataManager.Instance.itemDataAt(questData.value).name + QuestStrings[questData.type];
		}
		return string.Empty;
	}

	public bool isClearedNow(){ 
		DataManager.QuestData questData = DataManager.Instance.loadQuestData(GameManager.Instance.CurrentStageNum);
		switch(questData.type){
		case((int)QuestType.NONE):
			return true;
		case((int)QuestType.MOVES):
			// The move limit passes at the limit itself, but the time limit is strict: with value
			// 60, a stopwatch reading of exactly 60 fails.
			if(PlayManager.Instance.showMovesCount() <= questData.value) return true;
			break;
		case((int)QuestType.TIMES):
			if(PlayManager.Instance.showStopwatch() < questData.value) return true;
			break;
		case((int)QuestType.NOUSEMAGIC):
			if(PlayManager.Instance.usedHint == false
			   && PlayManager.Instance.usedBreakBlock == false ) return true;
			break;
		case((int)QuestType.USEMAGIC):
			if(PlayManager.Instance.usedHint == true
			   || PlayManager.Instance.usedBreakBlock == true ) return true;
			break;
		case((int)QuestType.NOHITENEMY):
			if(isMyunitHitEnemy == false) return true;
			break;
		case((int)QuestType.HITENEMY):
			// Any child whose name contains Enemy and that is still active fails the quest at
			// once; only when none remain does it pass.
			blocks = BlockManager.Instance.transform.GetComponentsInChildren<Transform>();
			for(int i=0; i < blocks.Length;i++){ 
				if(blocks[i].name.Contains("Enemy") && blocks[i].gameObject.activeSelf == true){
					return false;
				}
			}
			return true;
		case((int)QuestType.NOHITITEM):
			// Passes as soon as one active child named with Item is found; with none left it falls
			// through to false.
			blocks = BlockManager.Instance.transform.GetComponentsInChildren<Transform>();
			for(int i=0; i < blocks.Length;i++){ 
				if(blocks[i].name.Contains("Item") && blocks[i].gameObject.activeSelf == true){
					return true;
				}
			}
			break;
		case((int)QuestType.EQUIP):
			if(GameManager.Instance.EquipID == questData.value) return true;
			break;
		}
		return false;
	}

	/// <summary>
	/// Sets the flag read by the NOHITENEMY check; its starting value comes from the serialized
	/// field.
	/// </summary>
	public void myunitHitEnemy(bool isHit){ 
		isMyunitHitEnemy = isHit;
	}
}//class
