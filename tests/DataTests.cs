/*
 * Checks the game's data side by restarting the program on one save folder. It covers the loading
 * gauge and the data read from the bundled JSON, got flags and coins kept across restarts,
 * encrypted save files, the cache clear on a large version, and the blocking web request. Anything
 * a test expects to survive must be saved before Start runs again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>Loading, game data, saved progress, encrypted files and the web request.</summary>
public class DataTests : GameTest {
	static readonly string Bundles = Path.Combine(AppContext.BaseDirectory, "bundles");
	/// <summary>
	/// Expected values are read from the same bundle files the game loads.
	/// </summary>
	static JsonElement Json(string file) { return JsonDocument.Parse(File.ReadAllText(Path.Combine(Bundles, "data", file))).RootElement; }
	static DataManager Data => DataManager.Instance;

	[Fact]
	public void LoadingFillsTheGaugeThenLoadsTheData() {
		StringWriter log = new StringWriter();
		Start(log: log);
		// Replace drops carriage returns so any line ending matches. The log must end with the
		// full gauge and then the Title scene.
		Assert.EndsWith("loading 100%\nscene: Title\n", log.ToString().Replace("\r", ""));
		Assert.Equal(Json("item.dat/item.json").GetArrayLength(), Data.itemNum());
		JsonElement info = Json("stageinfo.dat/StageData1.json");
		Assert.Equal(info.GetProperty("quest").GetProperty("value").GetInt32(), Data.loadQuestData(1).value);
		Assert.Equal(info.GetProperty("bonus").GetProperty("value").GetInt32(), Data.loadBonusData(1).value);
		Assert.Equal(info.GetProperty("tips").GetString(), Data.loadTips(1));
		Assert.Equal(Json("stage.dat/Stage1.json").GetArrayLength(), Data.loadStageBlocks(1).Count);
		// The hook runs after the Loading scene is built and before it starts. Start itself
		// asserts that the title is reached.
		Start(loading: l => l.textSprite = null); // a Loading scene without the prologue's text goes on to the title too
	}

	[Fact]
	public void GotFlagsAreSavedAndMergedOnTheNextStart() {
		Assert.False(Data.isBonusGot(1));
		Assert.True(Data.isBonusGot(3)); // bonus type NONE
		Data.getItem(3);
		Data.getBonus(1);
		Data.saveItems();
		Data.getItem(5); // not saved
		// Bonus 2 is taken after saveItems, like item 5, so it reads as not got after the restart.
		// Bonus 1 was taken before saving, so it survives.
		Data.getBonus(2);
		Start();
		Assert.True(Data.isItemGot(3));
		Assert.False(Data.isItemGot(5));
		Assert.False(Data.isItemGot(0));
		Assert.True(Data.isBonusGot(1));
		Assert.False(Data.isBonusGot(2));
		Assert.True(Data.isBonusGot(3));
	}

	[Fact]
	public void CoinsAreCappedNeverNegativeAndSurviveARestart() {
		GameManager g = GameManager.Instance;
		// 9990 fits under the 9999 cap. Adding 20 is refused when the second argument is true, and
		// clamped to 9999 when it is false. Negative amounts and spending more than is held are
		// refused, so 9999 − 9992 leaves 7.
		Assert.True(g.AddCoin(9990, false));
		Assert.False(g.AddCoin(20, true));
		Assert.Equal(9990, g.Coin);
		Assert.True(g.AddCoin(20, false));
		Assert.Equal(9999, g.Coin);
		Assert.False(g.AddCoin(-1, false));
		Assert.False(g.MinusCoin(10000));
		Assert.False(g.MinusCoin(-1));
		Assert.True(g.MinusCoin(9992));
		Assert.Equal(7, g.Coin);
		Start();
		g = GameManager.Instance;
		Assert.Equal(7, g.ShowCoin());
		Assert.Equal(7, g.Coin);
		// Text, a value over the cap and a negative value each read back as 0 coins.
		foreach (string bad in new[] { "abc", "12000", "-5" }) {
			FileManager.Instance.SaveFileEncrypt(GameManager.COIN, bad);
			Assert.Equal(0, g.Coin);
		}
	}

	[Fact]
	public void EncryptedFilesRoundTripAndDamagedFilesReadAsMissing() {
		FileManager f = FileManager.Instance;
		// The file name is a dot followed by the Base64 of the UTF-8 key.
		string path = Application.persistentDataPath + "/." + Convert.ToBase64String(Encoding.UTF8.GetBytes("Probe"));
		f.SaveFileEncrypt("Probe", "hello 123");
		Assert.DoesNotContain("hello", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
		Assert.Equal("hello 123", f.LoadFileDecrypt("Probe"));
		Assert.Equal(string.Empty, f.LoadFileDecrypt("Missing"));
		// Seeded noise gives the same 32 bytes on every run. Both it and 15 zero bytes read as
		// empty, the same as a missing file.
		byte[] noise = new byte[32];
		new System.Random(1).NextBytes(noise);
		File.WriteAllBytes(path, noise);
		Assert.Equal(string.Empty, f.LoadFileDecrypt("Probe"));
		File.WriteAllBytes(path, new byte[15]);
		Assert.Equal(string.Empty, f.LoadFileDecrypt("Probe"));
	}

	[Fact]
	public void AVersionOf1000OrMoreClearsTheCacheAndCounts1000Less() {
		// Every bundle file is copied into the save folder, so version.txt can change without
		// touching the shared bundles.
		string copy = Directory.CreateDirectory(Path.Combine(Saves, "bundles")).FullName;
		foreach (string file in Directory.GetFiles(Bundles, "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(copy, Path.GetRelativePath(Bundles, file));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file, to);
		}
		File.WriteAllText(Path.Combine(copy, "version.txt"), "1010");
		string marker = Path.Combine(Application.temporaryCachePath, "UnityCache", "marker");
		Directory.CreateDirectory(Path.GetDirectoryName(marker));
		File.WriteAllText(marker, "");
		Start(copy);
		Assert.False(File.Exists(marker));
		// 1010 − 1000 = 10.
		Assert.Equal(10, ResourceLoader.shared().version);
	}

	[Fact]
	public void SyncWebRequestGivesTheBodyOrNull() {
		Assert.Equal(File.ReadAllText(Path.Combine(Bundles, "version.txt")), Loader.sendSyncWebRequest(Server.Url + "/version.txt"));
		Assert.Null(Loader.sendSyncWebRequest(Server.Url + "/nothing"));
		// Binding port 0 and then stopping the listener yields a port with nothing listening, so
		// the request cannot connect and returns null.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Assert.Null(Loader.sendSyncWebRequest("http://127.0.0.1:" + port + "/version.txt"));
	}
}
