// The host's scenes: what Unity would load from the game's scene files, built in code with the game's own
// components, wired as the scenes would wire them. Art is blank: sprites carry names only.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Stands in for NGUI's button: a tap on its collider calls its action.</summary>
public class HostButton : MonoBehaviour {
	/// <summary>
	/// Set by Scenes.button or directly; it must be set before the first click.
	/// </summary>
	public Action action;
	/// <summary>
	/// Receives the OnClick that Host sends by message after a tap.
	/// </summary>
	void OnClick() { action(); }
}

/// <summary>
/// The title screen's menu (the game's scripts hold no title screen): opens a screen on top. The equipment screen's
/// back loads the title on top of the one it was opened from; the older title then goes.
/// </summary>
public class TitleMenu : MonoBehaviour {
	void Start() {
		GameManager.Instance.SceneName = "Title";
		// Loading the title on top leaves an older title root; every other root carrying a
		// TitleMenu is destroyed, so one title remains.
		foreach (GameObject root in Player.Roots()) if (root != gameObject && root.GetComponent<TitleMenu>() != null) Destroy(root);
	}
	public void open(string scene) {
		// Once every stage is cleared, a stage select would stand on the last stage that the data holds.
		if (scene == "Character") GameManager.Instance.CurrentStageNum = Mathf.Min(GameManager.Instance.CurrentStageNum, DataManager.Instance.maxStageNum());
		// The screen loads on top of the title, which stays underneath.
		StartCoroutine(LoadLevelUtil.Instance.Additive(scene));
	}
}

public static class Scenes {
	/// <summary>
	/// One board cell in screen units; Host.cell, the goal's place and BlockManager.BlockSize all
	/// use it.
	/// </summary>
	public const int Cell = 100;
	/// <summary>
	/// Top-left corner of the board on screen; rows go down from here.
	/// </summary>
	public static readonly Vector2 Board = new Vector2(60, 1000);
	/// <summary>
	/// Each named sound effect gets a short silent clip, so SoundManager finds every name it is
	/// asked for.
	/// </summary>
	static readonly string[] effects = { SoundManager.TAP, SoundManager.TOUCHCOIN, SoundManager.BREAKENEMY, SoundManager.BLOCKHIT,
		SoundManager.STAGECLEAR, SoundManager.BACK, SoundManager.STAGEMOVE, SoundManager.STAGEDECIDE, SoundManager.SHOWTIPS,
		SoundManager.BREAKITEM, SoundManager.SHOWRESULT, SoundManager.BREAKPLANT, SoundManager.USEITEM, SoundManager.GETITEM, SoundManager.TAP_SMALL };
	/// <summary>
	/// The music clips are given 60 s each.
	/// </summary>
	static readonly string[] music = { SoundManager.TITLE, SoundManager.STAGESELECT, SoundManager.PLAY };

	public static void Register(string assetServerUrl) {
		// The Loading builder keeps the server URL for the ResourceLoader it creates.
		Player.RegisterScene("Loading", () => loading(assetServerUrl));
		Player.RegisterScene("Title", title);
		Player.RegisterScene("Play", play);
		Player.RegisterScene("Result", result);
		Player.RegisterScene("Character", character);
		Player.RegisterScene("Option", option);
	}

	/// <summary>
	/// Without a parent the object becomes a scene root; the position is local to the parent.
	/// </summary>
	static GameObject obj(string name, Transform parent, float x = 0, float y = 0) {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y);
		return go;
	}
	/// <summary>
	/// Widgets are 100 by 100 unless sized otherwise.
	/// </summary>
	static T widget<T>(string name, Transform parent, float x, float y, int width = 100, int height = 100) where T : UIWidget {
		T w = obj(name, parent, x, y).AddComponent<T>();
		w.width = width;
		w.height = height;
		return w;
	}
	static UISprite sprite(string name, Transform parent, string spriteName, float x = 0, float y = 0, int width = 100, int height = 100) {
		UISprite s = widget<UISprite>(name, parent, x, y, width, height);
		s.spriteName = spriteName;
		return s;
	}
	static UILabel label(string name, Transform parent, string text, float x = 0, float y = 0) {
		// Every label is 600 by 60.
		UILabel l = widget<UILabel>(name, parent, x, y, 600, 60);
		l.text = text;
		return l;
	}
	static BoxCollider collider(GameObject go, float width, float height) {
		BoxCollider c = go.AddComponent<BoxCollider>();
		// The box is 10 units deep along z, so a ray cast through a screen point can meet it.
		c.size = new Vector3(width, height, 10);
		return c;
	}
	static BoxCollider button(string name, Transform parent, float x, float y, Action action) {
		// The sprite is named after the object, and its 140 by 100 collider matches the sprite.
		UISprite s = sprite(name, parent, name, x, y, 140, 100);
		s.gameObject.AddComponent<HostButton>().action = action;
		return collider(s.gameObject, 140, 100);
	}
	static T tween<T>(GameObject go) where T : UITweener {
		T t = go.AddComponent<T>();
		// Added switched off, so the tween stays idle until the game's code enables it.
		t.enabled = false;
		return t;
	}
	static List<SoundManager.SoundData> clips(string[] names, float seconds) {
		List<SoundManager.SoundData> list = new List<SoundManager.SoundData>();
		foreach (string name in names)
			list.Add(new SoundManager.SoundData { name = name, audioClip = AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false),
				volumeCorrect = name == SoundManager.TOUCHCOIN ? -0.3f : name == SoundManager.PLAY ? 0.1f : 0 });
		return list;
	}

	static void loading(string url) {
		GameObject game = obj("GameManager", null);
		game.AddComponent<GameManager>();
		// The ResourceLoader sits on the GameManager's object and downloads from the asset
		// server's URL.
		game.AddComponent<ResourceLoader>().url = url;
		SoundManager sound = obj("SoundManager", null).AddComponent<SoundManager>();
		sound.SEDataList = clips(effects, 0.5f);
		sound.BGMDataList = clips(music, 60);
		Transform ui = obj("UI Root", null, 360, 640).transform;
		LoadingManager loader = obj("LoadingManager", ui).AddComponent<LoadingManager>();
		loader.loadNumLabel = label("LoadNum", ui, "", 0, -400);
		loader.downloadPercentLabel = label("DownloadPercent", ui, "", 0, -460);
		loader.loadingGauge = sprite("Gauge", ui, "loading_gauge", 0, -520, 600, 30);
		// Starts empty, so LoadToTitle first prints 0%.
		loader.loadingGauge.fillAmount = 0;
		loader.animationObj = sprite("Walker", ui, "loading_walk_01", 0, -300).gameObject.AddComponent<UISpriteAnimation>();
		// The prefix matches the first frame's name, loading_walk_01.
		loader.animationObj.namePrefix = "loading_walk_";
		loader.textSprite = label("Prologue", ui, "むかしむかし、迷宮の奥に王様が閉じこめられました。\nブロックを動かして、出口まで導いてください。").gameObject;
	}

	static void title() {
		// The root is named after its scene, as LoadLevelUtil.Remove looks scenes up by root name.
		GameObject root = obj("Title", null, 360, 640);
		root.AddComponent<TitleMenu>();
		label("Logo", root.transform, "スライドブロック", 0, 200);
	}

	static GameObject blockPrefab(string name, UIAtlas atlas, GameObject coin, bool animated, bool crack) {
		return Player.Asset(() => {
			GameObject root = new GameObject(name);
			UISprite body = sprite("Sprite", root.transform, name);
			// Pivoted at its top-left, so the block spreads right and down from its grid position,
			// like the cells in Host.cell.
			body.pivot = UIWidget.Pivot.TopLeft;
			// The face sits at the middle of a 100-unit cell.
			UISprite face = sprite("Character", root.transform, "", 50, -50);
			UISprite shadow = sprite("Shadow", root.transform, "shadow");
			// Both sprites share the one block atlas built in play.
			body.atlas = face.atlas = atlas;
			body.depth = 10;
			// The face is drawn above the block body.
			face.depth = 12;
			// Only the player's unit gets an animated face.
			if (animated) face.gameObject.AddComponent<UISpriteAnimation>();
			BlockController bc = body.gameObject.AddComponent<BlockController>();
			bc.BlockSprite = body;
			bc.CharacterSprite = face;
			bc.ShadowSprite = shadow;
			bc.CoinPrefab = coin;
			// Only enemy blocks get a crack sprite.
			if (crack) bc.CrackSprite = sprite("Crack", root.transform, "crack");
			bc.BlastSpeed = 10;
			bc.BlastLargeTo = 2;
			bc.BlastRotateTo = 360;
			bc.BlastMoveTo = 0.8f;
			bc.BlastDuration = 0.3f;
			bc.StopToDrop = 0.2f;
			bc.DropTime = 0.4f;
			// The collider sits on the body, next to the BlockController, so taps and drags reach
			// it.
			body.gameObject.AddComponent<BoxCollider>();
			BlockLight light = body.gameObject.AddComponent<BlockLight>();
			// Only the body lights up.
			light.Sprites = new List<UISprite> { body };
			light.LightPower = 0.5f;
			light.Duration = 0.1f;
			return root;
		});
	}

	static GameObject coinPrefab() {
		return Player.Asset(() => {
			GameObject root = new GameObject("Coin");
			// One cell square, moved to (50, -50) so it covers the cell below and right of the
			// coin's position, as a block does.
			BoxCollider c = collider(root, Cell, Cell);
			c.center = new Vector3(Cell / 2, -Cell / 2);
			CoinController coin = root.AddComponent<CoinController>();
			coin.CoinSprite = sprite("CoinSprite", root.transform, "Coin", 50, -50, 60, 60);
			tween<TweenPosition>(coin.CoinSprite.gameObject);
			tween<TweenRotation>(coin.CoinSprite.gameObject);
			tween<TweenAlpha>(coin.CoinSprite.gameObject);
			coin.AddCoinLabel = label("AddCoinLabel", root.transform, "", 50, -20);
			// Hidden until a coin is collected.
			coin.AddCoinLabel.enabled = false;
			coin.AddCoinLabelColor = new Color(1, 0.9f, 0.2f);
			tween<TweenAlpha>(coin.AddCoinLabel.gameObject);
			// Rises from y -20 to 40, 60 units over half a second.
			TweenPosition rise = tween<TweenPosition>(coin.AddCoinLabel.gameObject);
			rise.from = new Vector3(50, -20);
			rise.to = new Vector3(50, 40);
			rise.duration = 0.5f;
			return root;
		});
	}

	static void play() {
		Transform ui = obj("UI Root", null).transform;
		Transform panel = obj("Panel", ui).transform;
		// PlayManager is a scene root of its own, outside the UI tree.
		PlayManager manager = obj("PlayManager", null).AddComponent<PlayManager>();
		obj("QuestManager", null).AddComponent<QuestManager>();
		UIAtlas atlas = Player.Asset(() => new GameObject("Block Atlas")).AddComponent<UIAtlas>();
		GameObject coin = coinPrefab();
		// Placed at Board with a zero origin, so grid cell (x, y) lands where Host.cell points.
		BlockManager blocks = obj("BlockManager", panel, Board.x, Board.y).AddComponent<BlockManager>();
		blocks.Origin = Vector2.zero;
		blocks.BlockSize = new Vector2(Cell, Cell);
		// A 6 by 6 board; Host.board reads the same two sizes.
		blocks.Raw = 6;
		blocks.Column = 6;
		blocks.MyunitPrefab = blockPrefab(BlockManager.MYUNITBLOCK, atlas, coin, true, false);
		blocks.BlockPrefab = blockPrefab(BlockManager.BLOCK, atlas, coin, false, false);
		blocks.EnemyPrefab = blockPrefab(BlockManager.ENEMYBLOCK, atlas, coin, false, true);
		blocks.ItemPrefab = blockPrefab(BlockManager.ITEMBLOCK, atlas, coin, false, false);
		blocks.JsonEnemyDataList = Resources.Load<TextAsset>("EnemyData");
		// The goal: a small box in the middle of the exit cell, at the right end of the Myunit's row.
		BoxCollider goal = collider(obj("Goal", panel, Board.x + 5.5f * Cell, Board.y - 2.5f * Cell), 10, 10);
		goal.size = new Vector3(10, 10, 30);
		// With depth 30 centred at z 12, the box spans z -3 to 27.
		goal.center = new Vector3(0, 0, 12);
		// Shares the board's corner, so hint arrows use the same grid origin.
		HintManager hint = obj("HintManager", panel, Board.x, Board.y).AddComponent<HintManager>();
		hint.ArrowSprite = Player.Asset(() => sprite("Arrow", null, "hint_arrow").gameObject).GetComponent<UISprite>();
		hint.CursorSprite = Player.Asset(() => sprite("Cursor", null, "hint_cursor", 0, 0, 1, 1).gameObject).GetComponent<UISprite>();
		// The four play buttons sit 160 units apart on one row, and the same colliders are handed
		// to the HintManager.
		hint.NoUseButtonsWithHint = new List<BoxCollider> {
			button("HintButton", ui, 120, 200, manager.useHint), button("MagicButton", ui, 280, 200, manager.useMagic),
			button("UndoButton", ui, 440, 200, manager.undo), button("EquipButton", ui, 600, 200, manager.openEquip) };
		manager.QuestLabel = label("Quest", ui, "", 300, 1150);
		// The name stays empty here; PlayManager.Start sets it from the equipped id, so id 7 gives
		// btn_item_007.
		manager.ItemIcon = sprite("ItemIcon", ui, "", 640, 1150);
	}

	static void result() {
		// Named after the scene, so LoadLevelUtil.Remove can find and destroy it.
		GameObject root = obj("Result", null);
		ResultManager result = root.AddComponent<ResultManager>();
		GameObject clear = obj("ClearTitle", root.transform);
		clear.AddComponent<UIAnchor>();
		result.ClearSpriteAll = clear;
		foreach (string letter in new[] { "C", "L", "E", "A", "R" }) {
			GameObject go = flourish("clear_" + letter, clear.transform, true);
			// Spaced by the count so far: C at -200, L at -100, E at 0, A at 100, R at 200.
			go.transform.localPosition = new Vector3(-200 + 100 * result.ClearCharacterSpriteObjects.Count, 0);
			result.ClearCharacterSpriteObjects.Add(go);
		}
		result.ClearSpriteObject = flourish("clear_title", clear.transform, false);
		result.ClearDecolationSpriteObject = flourish("clear_decoration", clear.transform, true);
		result.WhiteSpriteObject = flourish("clear_white", clear.transform, false);
		result.ClearGritterSpriteObjects.Add(flourish("clear_glitter", clear.transform, true));
		result.ClearSpriteTime = result.WhiteSpriteTime = 0.15f;
		result.DecolationSpriteTime = result.GritterSpriteTime = 0.3f;
		result.ClearFirstScale = result.DecolationSpriteFirstScale = 2;
		result.GritterSpriteFirstScale = 0.5f;
		result.AnchorGoUpVector = new Vector2(0, 0.25f);
		result.AnchorGoUpTime = 0.3f;
		GameObject results = obj("Results", root.transform);
		// An anchor offset one full width to the right.
		results.AddComponent<UIAnchor>().relativeOffset = new Vector2(1, 0);
		result.ResultObject = results;
		result.ResultLabelsGrid = obj("Rows", results.transform, -200, 100).AddComponent<UIGrid>();
		// The four rows stack downward, 80 units apart, in the order they are added.
		result.ResultLabelsGrid.arrangement = UIGrid.Arrangement.Vertical;
		result.ResultLabelsGrid.cellHeight = 80;
		result.ClearTimeObject = row("Time", "result_time", result.ResultLabelsGrid.transform);
		result.TurnsObject = row("Moves", "result_moves", result.ResultLabelsGrid.transform);
		result.CoinsObject = row("Coins", "result_coins", result.ResultLabelsGrid.transform);
		result.SpecialsObject = row("Specials", "result_specials", result.ResultLabelsGrid.transform);
		result.BonusItem = sprite("BonusItem", results.transform, "", 200, -250);
		tween<TweenColor>(result.BonusItem.gameObject).from = new Color(0.5f, 0.5f, 0.5f);
		result.BonusItemLight = sprite("BonusItemLight", results.transform, "", 200, -250);
		result.BonusItemEffect = sprite("BonusItemEffect", results.transform, "bonus_effect", 200, -250).gameObject;
		result.BonusItemGetNowIcon = sprite("BonusGetNow", results.transform, "bonus_get_now", 280, -200).gameObject;
		result.BonusItemHasGotIcon = sprite("BonusHasGot", results.transform, "bonus_has_got", 280, -200).gameObject;
		// These four start hidden.
		foreach (GameObject hidden in new[] { result.BonusItemLight.gameObject, result.BonusItemEffect, result.BonusItemGetNowIcon, result.BonusItemHasGotIcon })
			hidden.SetActive(false);
	}
	static GameObject flourish(string name, Transform parent, bool scales) {
		// Created inactive with an alpha tween, plus a scale tween when it grows or shrinks.
		GameObject go = sprite(name, parent, name).gameObject;
		tween<TweenAlpha>(go);
		if (scales) tween<TweenScale>(go);
		go.SetActive(false);
		return go;
	}
	static ResultItem row(string name, string spriteName, Transform grid) {
		UISprite back = sprite(name, grid, spriteName, 0, 0, 400, 70);
		// The row starts invisible; its alpha tween can bring it in.
		back.alpha = 0;
		tween<TweenAlpha>(back.gameObject);
		ResultItem item = back.gameObject.AddComponent<ResultItem>();
		// The value sits 250 units right of the row's centre.
		item.ValueLabel = label("Value", back.transform, "", 250, 0);
		return item;
	}

	static void character() {
		// Named after the scene so LoadLevelUtil.Remove can find it when the screen closes.
		GameObject root = obj("Character", null);
		Transform ui = obj("UI Root (2D)", root.transform, 360, 640).transform;
		CharacterSelectManager select = root.AddComponent<CharacterSelectManager>();
		// A black cover the size of the screen, drawn above the other widgets on this screen.
		UISprite cover = sprite("Cover", ui, "cover", 0, 0, Screen.width, Screen.height);
		cover.color = Color.black;
		cover.depth = 100;
		tween<TweenAlpha>(cover.gameObject);
		// The back button's name is the one Host's back command looks for.
		button("CharacterBack", ui, -260, -540, select.BackScene);
	}

	static void option() {
		GameObject root = obj("Option", null);
		GameObject panel = obj("Option_Panel", root.transform);
		OptionManager options = root.AddComponent<OptionManager>();
		options.OptionPanel = panel.AddComponent<UIPanel>();
		panel.AddComponent<UIAnchor>().relativeOffset = new Vector2(1, 0);
		// Wired by hand, not with button, because its sprite name differs from the object name
		// SoundSwitch that Host taps.
		options.SoundSwitchSprite = sprite("SoundSwitch", panel.transform, "option_on", 0, 300);
		options.SoundSwitchSprite.gameObject.AddComponent<HostButton>().action = options.switchSound;
		collider(options.SoundSwitchSprite.gameObject, 100, 100);
		button("TermsButton", panel.transform, 0, 100, options.showTerms);
		button("SpecifyButton", panel.transform, 0, -50, options.showSpecify);
		// Named OptionBack, which Host's back command prefers while it exists.
		button("OptionBack", panel.transform, -260, -540, options.GoToTitle);
		// The object handed over is the dialog's background, the label's parent.
		options.TermsObject = Player.Asset(() => dialog("Terms", "利用規約\n\n本アプリの利用にあたっては、以下の規約に同意したものとみなします。").transform.parent.gameObject);
		options.SpecifyObject = Player.Asset(() => {
			UILabel text = dialog("Specify", "");
			// SwitchSpecify is given the empty label.
			text.transform.parent.gameObject.AddComponent<SwitchSpecify>().specifyLabel = text;
			return text.transform.parent.gameObject;
		});
	}
	/// <summary>A dialog that a tap closes; it opens in the middle of the screen, in front of the panel.</summary>
	static UILabel dialog(string name, string text) {
		// A scene root placed at the screen's centre, drawn above the option panel's widgets.
		UISprite back = sprite(name, null, "dialog", Screen.width / 2, Screen.height / 2, 640, 1000);
		back.transform.localPosition += new Vector3(0, 0, -10);
		back.depth = 50;
		// The tap is taken by the background's collider, which matches the sprite's size.
		back.gameObject.AddComponent<ClickToDestroy>();
		collider(back.gameObject, 640, 1000);
		// Returns the label; callers reach the dialog itself through its parent.
		return label("Text", back.transform, text);
	}
}
