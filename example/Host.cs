// The host's side of the player: starts the game as a phone would, turns typed lines into touches, taps and
// button presses, and prints a plain text view of what is on screen.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Keeps no state of its own: every method acts on the running game through Player, Input and the
/// game's singletons, and advances it by whole frames.
/// </summary>
public static class Host {
	/// <summary>
	/// Returned for an unknown command and for a command whose numbers don't parse or whose words
	/// are too few.
	/// </summary>
	public const string Help = "commands: show, play N, title, drag X Y X Y, tap [X Y | NAME], hint, magic, undo, equip, item N, "
		+ "option, sound, terms, specify, back, escape, wait SECONDS, quit";

	/// <summary>
	/// An Android phone whose saves and download cache live under saveFolder, with the asset server on this machine
	/// (by default serving the shipped bundles on a free port); the Loading scene comes first.
	/// </summary>
	public static AssetServer Start(string saveFolder, int port = 0, string bundles = null) {
		// The platform and both folders are set before any scene loads, so the objects that the
		// Loading scene builds see them from their first frame.
		Application.platform = RuntimePlatform.Android;
		Application.dataPath = AppContext.BaseDirectory;
		Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(saveFolder, "save")).FullName;
		Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(saveFolder, "cache")).FullName;
		// With port 0 the server takes a free port; the caller owns the returned server and
		// disposes it.
		AssetServer server = new AssetServer(bundles ?? Path.Combine(AppContext.BaseDirectory, "bundles"), port);
		// Scene builders must be registered before the first LoadLevel, since Loading is looked up
		// by name.
		Scenes.Register(server.Url);
		Application.LoadLevel("Loading");
		return server;
	}

	/// <summary>Runs the Loading scene until the Title scene is reached, writing the gauge as it fills.</summary>
	public static bool LoadToTitle(TextWriter output) {
		// Starts at -1 so the first reading is printed even when it is 0%.
		int shown = -1;
		Stopwatch clock = Stopwatch.StartNew();
		while (Application.loadedLevelName != "Title") {
			// The limit is wall-clock time, not a frame count; false means the Title scene never
			// loaded.
			if (clock.Elapsed.TotalSeconds > 30) return false;
			frame();
			LoadingManager loading = LoadingManager.Instance;
			// Until the LoadingManager exists, percent stays equal to shown and nothing is
			// printed; a fill of 0.456 prints 46%.
			int percent = loading == null ? shown : Mathf.RoundToInt(100 * Mathf.Clamp01(loading.loadingGauge.fillAmount));
			// The assignment inside the message updates shown, so each percentage is written once.
			if (percent != shown) output.WriteLine("loading " + (shown = percent) + "%");
		}
		// The game's data files may still be on their way from the server or the cache.
		while (Player.Downloading) frame();
		output.WriteLine("scene: Title");
		return true;
	}

	/// <summary>
	/// One game frame, then a 1 ms sleep so loops like LoadToTitle don't spin without letting the
	/// clock move.
	/// </summary>
	static void frame() {
		Player.Frame();
		Thread.Sleep(1);
	}

	public static void Wait(float seconds) {
		// Counts frames at 1/60 s each, so 0.5 s is about 30 frames; zero or less runs none.
		for (float t = 0; t < seconds; t += 1f / 60) frame();
	}

	public static string Command(string line) {
		// A null separator array splits on any whitespace, and empty entries from repeated spaces
		// are dropped.
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return string.Empty;
		// Remembered so that only exceptions the game raised during this command are appended
		// below.
		int errors = Player.Exceptions.Count;
		string said;
		// Only parse and missing-word errors turn into the help text; other exceptions leave
		// Command.
		try { said = run(w); } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { said = Help; }
		// Every command but show lets the game run afterwards, 0.5 s or the given seconds, so its
		// effects can play out.
		if (w[0] != "show") Wait(w[0] == "wait" ? float.Parse(w[1]) : 0.5f);
		for (int i = errors; i < Player.Exceptions.Count; i++) said += "\nerror: " + Player.Exceptions[i].Message;
		return said;
	}

	static string run(string[] w) {
		switch (w[0]) {
		case "show": return View();
		case "play":
			int stage = int.Parse(w[1]);
			// Stage numbers run from 1 to the data's last stage.
			if (stage < 1 || stage > DataManager.Instance.maxStageNum()) return "no stage " + w[1];
			// Set before loading, since PlayManager.Start reads CurrentStageNum to build the
			// board.
			GameManager.Instance.CurrentStageNum = stage;
			Application.LoadLevel("Play");
			return "stage " + w[1];
		case "title":
			Application.LoadLevel("Title");
			return "title";
		case "drag": return drag(cell(w[1], w[2]), cell(w[3], w[4]));
		// Three words tap a board cell, two tap a named object, one taps the screen's centre.
		case "tap": return w.Length == 3 ? tap(cell(w[1], w[2])) : w.Length == 2 ? tap(w[1]) : tap(new Vector2(Screen.width / 2, Screen.height / 2));
		case "hint": return tap("HintButton");
		case "magic": return tap("MagicButton");
		case "undo": return tap("UndoButton");
		// On the play screen equip is a button; elsewhere the equipment screen is opened through
		// the title menu.
		case "equip": return PlayManager.Instance != null ? tap("EquipButton") : open("Character");
		case "option": return open("Option");
		case "item":
			// Of several items with that id the newest is clicked; the click is sent by message,
			// with no touch.
			CharacterSelectItem item = all().Select(go => go.GetComponent<CharacterSelectItem>()).LastOrDefault(c => c != null && c.id == int.Parse(w[1]));
			if (item == null) return "no item " + w[1] + " on screen";
			item.SendMessage("OnClick");
			return "item " + w[1];
		case "sound": return tap("SoundSwitch");
		case "terms": return tap("TermsButton");
		case "specify": return tap("SpecifyButton");
		// The option screen's back is preferred while it is open; otherwise the equipment
		// screen's.
		case "back": return tap(find("OptionBack") != null ? "OptionBack" : "CharacterBack");
		case "escape":
			Input.PressKey(KeyCode.Escape);
			return "back key";
		case "wait": return "waited " + w[1] + " s";
		default: return Help;
		}
	}

	/// <summary>
	/// Works only while a TitleMenu exists, that is on the Title scene.
	/// </summary>
	static string open(string scene) {
		TitleMenu menu = UnityEngine.Object.FindObjectOfType<TitleMenu>();
		if (menu == null) return "not at the title";
		menu.open(scene);
		return scene;
	}

	/// <summary>The screen point at the middle of a board cell.</summary>
	public static Vector2 cell(string x, string y) {
		// Cells are Cell units wide and rows go down the screen, so y is negated: cell("5", "2")
		// is (60 + 550, 1000 - 250) = (610, 750).
		return Scenes.Board + new Vector2(Scenes.Cell * (int.Parse(x) + 0.5f), -Scenes.Cell * (int.Parse(y) + 0.5f));
	}

	/// <summary>
	/// Each phase gets its own frame so the game sees began, moved and ended separately; the finger
	/// jumps straight to the end point.
	/// </summary>
	public static string drag(Vector2 from, Vector2 to) {
		Input.SetTouch(TouchPhase.Began, from);
		frame();
		Input.SetTouch(TouchPhase.Moved, to);
		frame();
		Input.SetTouch(TouchPhase.Ended, to);
		frame();
		return "dragged";
	}

	/// <summary>A finger down and up at a point; NGUI then sends OnClick to the collider under it.</summary>
	public static string tap(Vector2 point) {
		Input.SetTouch(TouchPhase.Began, point);
		frame();
		Input.SetTouch(TouchPhase.Ended, point);
		frame();
		RaycastHit hit;
		// The ray comes from the main camera through the screen point; the first collider hit gets
		// the click.
		if (!Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit)) return "tapped nothing";
		hit.collider.SendMessage("OnClick");
		return "tapped " + hit.collider.name;
	}

	static string tap(string name) {
		GameObject go = find(name);
		Collider c = go == null ? null : go.GetComponent<Collider>();
		// A missing object, one without a collider or one whose collider is switched off is not
		// tapped.
		if (c == null || !c.enabled) return name + " can't be tapped now";
		// The touch is placed at the object's world position, then OnClick is sent to the object
		// itself.
		Input.SetTouch(TouchPhase.Began, go.transform.position);
		frame();
		Input.SetTouch(TouchPhase.Ended, go.transform.position);
		frame();
		go.SendMessage("OnClick");
		return "tapped " + name;
	}

	static GameObject[] all() {
		// Every object reachable under the scene roots, each root's children after the root.
		return Player.Roots().SelectMany(root => root.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).ToArray();
	}
	/// <summary>The newest active object of that name, "(Clone)" aside.</summary>
	static GameObject find(string name) { return all().LastOrDefault(go => go.name.Replace("(Clone)", "") == name); }

	/// <summary>What is on screen: the visible widgets (the board's blocks as a map), what plays, the saved progress.</summary>
	public static string View() {
		StringBuilder s = new StringBuilder("scene: " + Application.loadedLevelName + "\n");
		// Each root starts fully opaque; panels and widgets below multiply into it.
		foreach (GameObject root in Player.Roots()) describe(root, root.name, 1, s);
		// The board map is added only while a BlockManager exists, that is in Play.
		if (BlockManager.Instance != null) board(s);
		if (SoundManager.Instance != null)
			foreach (AudioSource a in SoundManager.Instance.GetComponentsInChildren<AudioSource>())
				if (a.isPlaying) s.AppendLine("audio: " + a.clip.name + " volume " + a.volume.ToString("0.##") + (a.loop ? " (loop)" : ""));
		GameManager game = GameManager.Instance;
		if (game != null) s.AppendLine("coins: " + game.Coin + ", cleared stage: " + game.ClearStageNum + ", equipped item: " + game.EquipID + ", sound " + (game.Sound ? "on" : "off"));
		// Drops the last line break.
		return s.ToString().TrimEnd();
	}

	static void describe(GameObject go, string path, float alpha, StringBuilder s) {
		// An inactive object hides its whole subtree; the BlockManager's subtree is drawn by board
		// instead.
		if (!go.activeSelf || go.GetComponent<BlockManager>() != null) return;
		UIPanel panel = go.GetComponent<UIPanel>();
		// A panel's alpha carries down to everything under it.
		if (panel != null) alpha *= panel.alpha;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null && w.enabled) {
			// The widget's alpha also carries to its children: a panel at 0.5 over a widget at 0.4
			// prints alpha 0.2.
			alpha *= w.alpha;
			// Nearly transparent widgets are not printed, but their children are still visited.
			if (alpha > 0.005f) {
				UISprite sprite = w as UISprite;
				// Any enabled widget that is not a label is printed as a sprite.
				string what = w is UILabel label ? "label \"" + label.text.Replace("\n", " / ") + "\"" : "sprite " + sprite.spriteName;
				if (sprite != null && sprite.fillAmount < 1) what += " fill " + Mathf.RoundToInt(100 * Mathf.Clamp01(sprite.fillAmount)) + "%";
				Vector3 p = go.transform.position;
				// World position rounded to whole units; alpha is printed only when visibly below
				// 1.
				s.AppendLine(path + ": " + what + " at (" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.y) + ")" + (alpha < 0.995f ? " alpha " + alpha.ToString("0.##") : ""));
			}
		}
		foreach (Transform child in go.transform) describe(child.gameObject, path + "/" + child.name, alpha, s);
	}

	static void board(StringBuilder s) {
		BlockManager blocks = BlockManager.Instance;
		// Indexed [y, x]: Column counts rows and Raw counts columns.
		char[,] map = new char[blocks.Column, blocks.Raw];
		for (int y = 0; y < blocks.Column; y++) for (int x = 0; x < blocks.Raw; x++) map[y, x] = '.';
		StringBuilder names = new StringBuilder();
		// A block's digit is its index in InitBlockList; from index 10 the character runs past
		// '9', so 10 shows as ':'.
		for (int i = 0; i < Stage.Instance().InitBlockList.Count; i++) {
			GameObject go = Stage.Instance().InitBlockList[i].gameObject;
			// Blocks that are gone or inactive leave their cells as '.'.
			if (go == null || !go.activeSelf) continue;
			BlockController bc = go.GetComponentInChildren<BlockController>();
			Vector2Int at = bc.gridPosition, size = bc.gridSize;
			names.Append(" " + i + "=" + go.name + "(" + at.x + "," + at.y + ")");
			// A block at (1, 2) of size (2, 1) fills map[2, 1] and map[2, 2]; cells off the board
			// are skipped, and a later block overwrites an earlier one.
			for (int y = at.y; y < at.y + size.y; y++)
				for (int x = at.x; x < at.x + size.x; x++)
					if (y >= 0 && y < blocks.Column && x >= 0 && x < blocks.Raw) map[y, x] = (char)('0' + i);
		}
		s.AppendLine("board:" + names);
		for (int y = 0; y < blocks.Column; y++) {
			s.Append("  ");
			for (int x = 0; x < blocks.Raw; x++) s.Append(map[y, x]);
			s.AppendLine();
		}
	}
}
