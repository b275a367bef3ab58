/*
 * Drives screens through Host commands: the equipment list and its blinking mark, the option
 * panel's sound switch, seller notice and dialogs, and the sound manager's volumes and fade. Items
 * are gathered from every root object. Volume expects exactly one playing source with the given
 * clip name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests : GameTest {
	static CharacterSelectItem[] Items() => Player.Roots().SelectMany(r => r.GetComponentsInChildren<CharacterSelectItem>()).ToArray();
	static AudioSource[] Playing() => SoundManager.Instance.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).ToArray();
	static float Volume(string clip) => Playing().Single(a => a.clip.name == clip).volume;

	// The items whose sprite blinks within a second.
	static string Marked() {
		// Takes 60 samples of 0.01 s each and keeps the id of any item whose sprite alpha falls
		// below 1. The sorted set keeps ids unique and in order, so one mark reads "1".
		SortedSet<int> blinking = new SortedSet<int>();
		for (int f = 0; f < 60; f++) {
			Host.Wait(0.01f);
			foreach (CharacterSelectItem item in Items())
				if (item.transform.Find("Sprite").GetComponent<UISprite>().alpha < 1) blinking.Add(item.id);
		}
		return string.Join(",", blinking);
	}

	[Fact]
	public void EquipmentMarksSelectsSavesAndConfirmsFromTitleAndStage() {
		// Equipment 1 is marked on opening, and the list holds 0, 1, 3 and 5. The first tap on
		// item 3 selects and saves it and moves the mark. The second tap confirms and closes the
		// screen.
		GameManager.Instance.SetEquipID(1);
		Do("equip");
		Assert.Equal("1", Marked());
		Assert.Equal(new[] { 0, 1, 3, 5 }, Items().Select(i => i.id).OrderBy(i => i));
		Do("item 3");
		Assert.Equal(3, GameManager.Instance.EquipID);
		Assert.Equal("3", Marked());
		Do("item 3");
		Host.Wait(1);
		Assert.Null(GameObject.Find("/Character"));
		Do("equip");
		Do("back");
		Host.Wait(1);
		// Back to the title leaves nothing of the screen behind: its root, its lists, its copy of the item atlas.
		Assert.Equal(new[] { "Title" }, Player.Roots().Where(r => r.GetComponent<GameManager>() == null && r.GetComponent<SoundManager>() == null).Select(r => r.name));
		// From a stage, the screen opens over the board. After confirming, play goes on and the
		// next drag counts as one move.
		Do("play 1");
		Do("equip");
		Assert.NotNull(GameObject.Find("/Character"));
		Do("item 3");
		Host.Wait(1);
		Assert.Null(GameObject.Find("/Character"));
		Do("drag 2 0 4 0");
		Assert.Equal(1, PlayManager.Instance.showMovesCount());
	}

	[Fact]
	public void EquipmentOpensFromTheTitleOnceEveryStageIsCleared() {
		// After a clear count of 3 and a restart, the title opens the same list on the Forest
		// background.
		GameManager.Instance.ClearStageNum = 3;
		Start();
		Do("equip");
		Assert.Equal(new[] { 0, 1, 3, 5 }, Items().Select(i => i.id).OrderBy(i => i));
		Assert.Equal("Forest", Object.FindObjectOfType<CharacterSelectManager>().StageBackGround.spriteName);
	}

	[Fact]
	public void SoundSwitchIsSavedAndAppliedAndBackOrTheBackKeyLeaves() {
		// Turning sound off saves the flag and drops the playing music to 0. After the restart,
		// new music stays silent until sound is turned back on, which gives 0.8.
		SoundManager.Instance.BGMPlay(SoundManager.TITLE, true);
		Do("option");
		Do("sound");
		Assert.False(GameManager.Instance.Sound);
		Assert.Equal(0, Volume(SoundManager.TITLE));
		Start();
		Assert.False(GameManager.Instance.Sound);
		SoundManager.Instance.BGMPlay(SoundManager.TITLE, true);
		Assert.Equal(0, Volume(SoundManager.TITLE));
		Do("option");
		Do("sound");
		Assert.True(GameManager.Instance.Sound);
		Assert.Equal(0.8f, Volume(SoundManager.TITLE));
		// Back slides the panel to relative offset (1, 0) and removes it within half a second.
		UIAnchor panel = GameObject.Find("/Option/Option_Panel").GetComponent<UIAnchor>();
		Do("back");
		Host.Wait(0.5f);
		Assert.Equal(new Vector2(1, 0), panel.relativeOffset);
		Assert.Null(GameObject.Find("/Option"));
		// The escape key leaves the panel open on iPhone and closes it on Android.
		Do("option");
		Application.platform = RuntimePlatform.IPhonePlayer;
		Do("escape");
		Assert.NotNull(GameObject.Find("/Option"));
		Application.platform = RuntimePlatform.Android;
		Do("escape");
		Host.Wait(0.5f);
		Assert.Null(GameObject.Find("/Option"));
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "代金支払い方法：Google Inc.その他")]
	[InlineData(RuntimePlatform.IPhonePlayer, "代金支払い方法：Apple Inc.その他")]
	[InlineData(RuntimePlatform.LinuxEditor, "代金支払い方法：その他")]
	public void SellerNoticeNamesTheStoreOfThePlatform(RuntimePlatform platform, string payment) {
		// The payment line names the store of the given platform, and no store on a desktop.
		Application.platform = platform;
		Do("option");
		Do("specify");
		Assert.Contains(payment, Object.FindObjectOfType<SwitchSpecify>().specifyLabel.text);
	}

	[Fact]
	public void TappingADialogClosesItsTargetOrItself() {
		Do("option");
		Do("terms");
		// With target set to its Text child, the first tap destroys only the text, and the second
		// tap destroys the dialog itself.
		ClickToDestroy terms = Object.FindObjectOfType<ClickToDestroy>();
		GameObject text = terms.transform.Find("Text").gameObject;
		terms.target = text;
		Do("tap Terms");
		Assert.True(text == null && terms != null);
		Do("tap Terms");
		Assert.True(terms == null);
		// A finger on the middle of an open dialog closes it, whatever lies under it.
		Do("specify");
		Do("tap");
		Assert.Null(Object.FindObjectOfType<ClickToDestroy>());
	}

	[Fact]
	public void SoundPlaysByNameWithItsCorrectionIgnoresUnknownNamesAndFadesOut() {
		Do("play 1");
		SoundManager sound = SoundManager.Instance;
		// Each clip plays at its own corrected volume: 0.9 for the play music and 0.7 for the coin
		// sound. Unknown names start nothing.
		Assert.Equal(0.9f, Volume(SoundManager.PLAY), 3);
		sound.SEPlay(SoundManager.TOUCHCOIN);
		Assert.Equal(0.7f, Volume(SoundManager.TOUCHCOIN), 3);
		int playing = Playing().Length;
		sound.SEPlay("NoSuchSound");
		sound.BGMPlay("NoSuchMusic");
		Assert.Equal(playing, Playing().Length);
		// A quarter second into the fade the volume lies between 0.2 and 0.7, and by 0.75 s the
		// music has stopped.
		sound.BGMStopFadeOut();
		Host.Wait(0.25f);
		Assert.InRange(Volume(SoundManager.PLAY), 0.2f, 0.7f);
		Host.Wait(0.5f);
		Assert.DoesNotContain(Playing(), a => a.clip.name == SoundManager.PLAY);
	}
}
