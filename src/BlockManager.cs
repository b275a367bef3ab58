/*
 * Keeps one scene-wide block manager that loads enemy records from a JSON text asset, builds block
 * objects from stage data under its own transform, and maps grid cells to local positions. Awake
 * sets the shared instance and loads the records, which the stage lookups then scan. The batch
 * setters and queries walk only the manager's active direct children, so blocks must be parented
 * here, as CreateBlock does.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BlockManager : MonoBehaviour {

	/// <summary>
	/// One enemy record mapped from JSON; Stage lists the stage numbers it covers, and each lookup
	/// takes the first record whose Stage contains the asked number.
	/// </summary>
	public class EnemyData {
		public string Name = string.Empty;
		public List<int> Stage;
		public int Coin;
		public int Weak;
		public int Type;
	}

	// Block Properties
	public List< EnemyData > EnemyDataList = new List< EnemyData >();
	public float SnapLevel = 1.0f;
	public const string BLOCK = "Block";
	public const string MYUNITBLOCK = "Myunit_block";
	public const string ENEMYBLOCK = "Enemy_block";
	public const string ITEMBLOCK = "Item_block";
	public const string BLOCKSHORT_H = "Block_short_H";
	public const string BLOCKLONG_H = "Block_long_H";
	public const string BLOCKSHORT_L = "Block_short_L";
	public const string BLOCKLONG_L = "Block_long_L";
	
	// 객체 생성국 공통 속성 필드
	public Vector2 Origin;
	public Vector2 BlockSize;

	// 레벨 정보 필드
	public int Raw;
	public int Column;
	public float BlastSpeed;

	// 용도 별 프리팹 
	public GameObject MyunitPrefab;
	public GameObject BlockPrefab;
	public GameObject EnemyPrefab;
	public GameObject ItemPrefab;
	public TextAsset JsonEnemyDataList;

	public bool isBreakBlockMode{ get; private set; }

	// Instance 전용 public 함수
	public static BlockManager Instance{
		get{ return instance; }
	}

	static Dictionary< string, int > fa;
	static Dictionary< string, int > fb;

	void LoadEnemyData() {
		// LitJson fills each EnemyData by matching JSON keys to these public field names, and the
		// result replaces the inspector list.
		EnemyDataList = JsonMapper.ToObject< List< EnemyData > >(JsonEnemyDataList.text);
	}

	/// <summary>
	/// A linear scan that returns the first match's coin, or 0 if no record lists the stage; for
	/// example, records with Stage [1,2] and [2,3] give stage 2 the first record's coin.
	/// </summary>
	public int enemyCoin(int stage) {
		int length = EnemyDataList.Count;
		for (int i = 0; i < length; i++) {
			if (EnemyDataList[i].Stage.Contains(stage)) {
				return EnemyDataList[i].Coin;
			}
		}
		return 0;
	}

	public string enemyName (int stage) {
		int length = EnemyDataList.Count;
		for (int i = 0; i < length; i++) {
			if (EnemyDataList[i].Stage.Contains(stage)) {
				return EnemyDataList[i].Name;
			}
		}
		return string.Empty;
	}

	public string enemySpriteName (int stage) {
		return "Enemy_block_" + enemyName(stage);
	}

	public int enemyWeakItem (int stage) {
		int length = EnemyDataList.Count;
		for (int i = 0; i < length; i++) {
			if (EnemyDataList[i].Stage.Contains(stage)) {
				return EnemyDataList[i].Weak;
			}
		}
		return 0;
	}

	public int enemyType (int stage) {
		int length = EnemyDataList.Count;
		for (int i = 0; i < length; i++) {
			if (EnemyDataList[i].Stage.Contains(stage)) {
				return EnemyDataList[i].Type;
			}
		}
		// Unlike the other lookups, an unmatched stage falls back to type 1 rather than 0.
		return 1;
	}

	/// <summary>
	/// Each active child must hold a BlockController beneath it; isBreakBlockMode stores the last
	/// requested value.
	/// </summary>
	public void setBroken(bool canBroken){

		for(int i = 0; i < transform.childCount ; i ++) {
			if(transform.GetChild(i).gameObject.activeSelf) {
				(transform.GetChild(i)).GetComponentInChildren<BlockController>().setBroken(canBroken);
			}
		}
		isBreakBlockMode = canBroken;	
	}

	public void setEnemyBrokenByBlock(bool canBroken) {
		int length = transform.childCount;
		for(int i = 0; i < length; i ++) {
			if(transform.GetChild(i).gameObject.activeSelf) {
				(transform.GetChild(i)).GetComponentInChildren<BlockController>().setBrokenbyBlock(canBroken);	
			}
		}
	}

	public void setCollider(bool isOn){
		
		for(int i = 0; i < transform.childCount ; i ++) {
			if(transform.GetChild(i).gameObject.activeSelf) {
				(transform.GetChild(i)).GetComponentInChildren<BoxCollider>().enabled = isOn;
			}
		}	
	}

	/// <summary>
	/// Determines whether this instance is moving block.
	/// </summary>
	/// <returns><c>true</c> if this instance is moving block; otherwise, <c>false</c>.</returns>
	public bool existDraggingBlock() {
		for(int i = 0; i < transform.childCount ; i ++) {
			if(transform.GetChild(i).gameObject.activeSelf) {
				if((transform.GetChild(i)).GetComponentInChildren<BlockController>().isDrag) {
					return true;
				}
			}
		}
		return false;
	}
	

	/// <summary>
	/// 일반 블록 갯수 세기
	/// </summary>
	public int NormalBlockNum() {
		int number = 0; 
		for(int i = 0; i < transform.childCount ; i ++) {
			GameObject go = transform.GetChild(i).gameObject;
			if(!go.gameObject.activeSelf) continue;
			// The match is case-sensitive, so Block_short_* and Block_long_* count, but names such
			// as Myunit_block or Enemy_block_A do not.
			if(go.name.Contains("Block_")) {
				number++;
			}
		}
		return number;
	}

	// Game 모드용
	public GameObject CreateBlock(DataManager.Blocks blockData){
	
		GameObject instance = null;
		// Type must be Player, Block, Enemy or Treasure, because the steps below all use the
		// instance.
		switch(blockData.Type) {

		case "Player" : 
			instance = Instantiate(MyunitPrefab );
			break;
		case "Block": 
			instance = Instantiate(BlockPrefab);
			break;
		case "Enemy" : 
			instance = Instantiate(EnemyPrefab);
			break;
		case "Treasure" : 
			instance = Instantiate( ItemPrefab);
			break;
		default : 
			break;
		}

		BlockController bc = instance.GetComponentInChildren<BlockController>();
		// The prefab needs direct children named Sprite, Character and Shadow.
		UISprite bsp = instance.transform.FindChild("Sprite").GetComponent<UISprite>();
		UISprite cha = instance.transform.FindChild("Character").GetComponent<UISprite>();
		UISprite sha = instance.transform.FindChild("Shadow").GetComponent<UISprite>();

		instance.transform.parent = transform;
		// Size holds width and height in cells, and the longer side sets orientation and
		// LengthRatio: [1,3] is vertical with ratio 3, while [2,1] and any square are horizontal.
		bc.isVertical = blockData.Size[0] < blockData.Size[1];
		bc.LengthRatio = bc.isVertical ? blockData.Size[1]: blockData.Size[0];
		// Grid y grows downward and local y upward, hence the negation; BlockSize (100,100),
		// Origin (-200,300) and Position [1,2] give (-100,100).
		instance.transform.localPosition = new Vector2(BlockSize.x * blockData.Position[0] + Origin.x,  -BlockSize.y * blockData.Position[1] + Origin.y);

		switch (blockData.Type) {
		case "Player" :
			bc.isMyUnitBlock = true;
			instance.name = MYUNITBLOCK;
			bsp.spriteName = MYUNITBLOCK;
			break;
		case "Enemy" :
			instance.name = "Enemy_block_A";
			bsp.spriteName = "Enemy_block_A";
			cha.spriteName = "Enemy_block_A";
			bc.isEnemy = true;
			break;
		case "Treasure" :
			instance.name = ITEMBLOCK;
			bsp.spriteName = ITEMBLOCK;
			cha.spriteName = ITEMBLOCK;
			bc.isTreasure = true;
			break;
		case "Block" :
			// A length of 2 picks the short sprite and any other length the long one; horizontal
			// blocks take the _L names and vertical ones the _H names.
			bool isVertical = bc.isVertical;
			if( !isVertical ) {
				if(bc.LengthRatio == 2) {
					instance.name = BLOCKSHORT_L;
					bsp.spriteName = BLOCKSHORT_L;
				}
				else
				{
					instance.name = BLOCKLONG_L;
					bsp.spriteName = BLOCKLONG_L;
				}
			}
			else if(isVertical) {
				if(bc.LengthRatio == 2) {
					instance.name = BLOCKSHORT_H;
					bsp.spriteName = BLOCKSHORT_H;
				}
				else
				{
					instance.name = BLOCKLONG_H;
					bsp.spriteName = BLOCKLONG_H;
				}
			}
			cha.gameObject.SetActive(false);
			sha.gameObject.SetActive(false);
			break;
		default :
			break;
		}
		
		return instance;
	}

	public Vector2 inverseGridPosition(Vector2 pos)
	{
		// Uses the same cell-to-local mapping as CreateBlock and also accepts fractional
		// coordinates.
		return new Vector2(pos.x * BlockSize.x + Origin.x, -(pos.y * BlockSize.y) + Origin.y);
	}
	
	public Vector2 inverseGridPosition(int x, int y)
	{
		return new Vector2(x * BlockSize.x + Origin.x, -(y * BlockSize.y) + Origin.y);
	}



	void OnGUI(){

	}


	/// <summary>
	/// Later copies destroy their GameObject, but LoadEnemyData still runs on them this frame.
	/// </summary>
	void Awake() {
		if(instance == null) {
			instance = this;
		}
		else {
			GameObject.Destroy(gameObject);
		}
		LoadEnemyData();
	}

	void Update () {

	}

	static BlockManager instance;

}
