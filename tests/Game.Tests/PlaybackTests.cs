/*
 * Tests the reading aids in the playtest scenario using pad steps, pointer clicks, direct pointer
 * events and the mouse position. Open sets HOME, reaches the title and requests playtest with an
 * optional tag through the TransitionManager singleton, then waits 4 s. Tests that pass a tag such
 * as "*p5|" see other pages of the scenario. Tests that reuse a home call Open again to check that
 * read marks and saved voices outlast a restart.
 */
using System;
using System.IO;
using System.Linq;
using MyApplication;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static PlayerRun;

// The novel scene's reading aids through the Player: backlog with voice replay and voice save,
// auto mode, skip and chapter skip, hiding the window, the playback bar.
[Collection("Player")]
public class PlaybackTests
{
	/// <summary>
	/// The backlog after the first three pages: each speaker is shown in － marks, and an empty line
	/// separates one speaker's block from the next.
	/// </summary>
	const string Log = "text LogText: － Ann － / Good morning. /  / － Ben － / Hello there. / The rain stopped.";

	static string NewHome() { return Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid()); }

	/// <summary>Boots to the title menu, then starts the test scenario as the title menus do.</summary>
	static GamePlayer Open(string home, string tag = "")
	{
		Environment.SetEnvironmentVariable("HOME", home);
		var player = ToTitle(new GamePlayer());
		// The -1 and the tag are passed to RequestNovelScene as they are.
		SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("playtest", -1, tag);
		player.Wait(4);
		return player;
	}

	/// <summary>
	/// Matches a whole screen line exactly, not a part of one.
	/// </summary>
	static bool Shows(GamePlayer player, string line) { return player.Screen().Contains(line); }

	[Fact]
	public void BacklogReplaysAndSavesAVoiceThatOutlastsARestart()
	{
		string home = NewHome();
		var player = Open(home);
		// Two Submits reach the third page, then Triangle opens the backlog, which offers Voice
		// Save.
		player.Step("Submit"); player.Step("Submit");
		player.Step("Triangle");
		Assert.Contains(Log, player.Screen());
		Assert.Contains("text Text: Voice Save", player.Screen());
		// Submit in the backlog replays the voice of the selected entry, A001_0001.
		player.Step("Submit");
		Assert.Contains("voice: A001_0001", player.Screen());
		// Square opens the voice save list, where all 6 slots read NO DATA; a second Square saves
		// the voice into slot 01 with its text and speaker.
		player.Step("Square"); player.Wait(1);
		Assert.Contains("text Text_num: 01", player.Screen());
		Assert.Equal(6, player.Screen().Count(l => l == "text Text_: NO DATA"));
		player.Step("Square");
		Assert.Contains("text Text_: Good morning.", player.Screen());
		Assert.Contains("text Text_speaker: － Ann －", player.Screen());
		// The first Cancel closes the voice list, the second closes the backlog, and the story
		// page is unchanged.
		player.Step("Cancel"); player.Wait(1);
		Assert.DoesNotContain("text Text_num: 01", player.Screen());
		player.Step("Cancel");
		Assert.DoesNotContain(Log, player.Screen());
		Assert.Contains("text Text: The rain stopped.", player.Screen());

		// After a restart with the same home, slot 01 still holds the saved line, and one fewer
		// slot reads NO DATA.
		player = Open(home);
		player.Step("Triangle");
		player.Step("Square"); player.Wait(1);
		Assert.Contains("text Text_: Good morning.", player.Screen());
		Assert.Equal(5, player.Screen().Count(l => l == "text Text_: NO DATA"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void VoiceSaveKeepsASpeakerNameThatHoldsTags()
	{
		// The "*p6|" page has a speaker name with tags, and the saved slot shows it as plain "－
		// Cid －".
		var player = Open(NewHome(), "*p6|");
		player.Step("Triangle"); player.Step("Submit");
		player.Step("Square"); player.Wait(1);
		player.Step("Square");
		Assert.Contains("text Text_speaker: － Cid －", player.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void BacklogScrollsWithUpAndDown()
	{
		var player = Open(NewHome(), "*p5|");
		player.Step("Submit"); player.Step("Triangle");
		string log = player.Screen().Single(l => l.StartsWith("text LogText:"));
		Assert.EndsWith(" / Line 14.", log);
		Assert.DoesNotContain("After the choice.", log);
		// Up scrolls so the view starts at "After the choice."; Down brings back the first view
		// exactly.
		player.Step("Up");
		Assert.StartsWith("text LogText: After the choice. / ", player.Screen().Single(l => l.StartsWith("text LogText:")));
		player.Step("Down");
		Assert.Contains(log, player.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PauseMenuOpensTheBacklogWhichStaysUnderTheVoiceMenu()
	{
		var player = Open(NewHome());
		player.Step("Square");
		// Moves down at most four times until Item3 is selected; Submit on it opens the backlog.
		for (int i = 0; i < 4 && !Shows(player, "selected: Item3"); i++) player.Step("Down");
		player.Step("Submit");
		Assert.Contains("text LogText: － Ann － / Good morning.", player.Screen());
		// Opening and closing the voice menu leaves the backlog open underneath.
		player.Step("Square"); player.Wait(1);
		player.Step("Cancel"); player.Wait(2);
		Assert.Contains("text LogText: － Ann － / Good morning.", player.Screen());
		// Closing the backlog returns to the pause menu with Item3 still selected.
		player.Step("Cancel");
		Assert.DoesNotContain("text LogText: － Ann － / Good morning.", player.Screen());
		Assert.Contains("selected: Item3", player.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AutoModeTurnsThePagesAndShowsItsSign()
	{
		var player = Open(NewHome());
		player.Wait(3);
		Assert.Contains("text Text: Good morning.", player.Screen());
		// The first page is fully shown after the wait. By the end of the L1 step, the Auto sign
		// is up and the next page is showing.
		player.Step("L1");
		Assert.Contains("image Auto: Auto", player.Screen());
		Assert.Contains("text Text: Hello there.", player.Screen());
		player.Wait(3.5f);
		Assert.Contains("text Text: The rain stopped.", player.Screen());
		// A second L1 turns auto off, and 4 s pass with the page unchanged.
		player.Step("L1");
		Assert.DoesNotContain("image Auto: Auto", player.Screen());
		player.Wait(4);
		Assert.Contains("text Text: The rain stopped.", player.Screen());
		// Up opens the playback bar, whose AutoPlay button turns auto on again.
		player.Step("Up");
		player.Step("click ButtonAutoPlay");
		Assert.Contains("image Auto: Auto", player.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SkipPassesOnlyReadTextAndReadMarksHoldAfterARestart()
	{
		string home = NewHome();
		var player = Open(home);
		// On a fresh home, skip shows its Fast sign but stays on the first page, since nothing has
		// been read yet.
		player.Step("R1");
		Assert.Contains("image Fast: Fast", player.Screen());
		Assert.Contains("text Text: Good morning.", player.Screen());
		// R1 turns skip off, two Submits read the pages, and Item4 in the pause menu returns to
		// the title.
		player.Step("R1"); player.Step("Submit"); player.Step("Submit");
		player.Step("Square");
		for (int i = 0; i < 6 && !Shows(player, "selected: Item4"); i++) player.Step("Down");
		player.Step("Submit"); player.Wait(2);
		Assert.Equal("TitleMenuScene", Engine.ActiveScene);

		// With the same home, skip now passes the read pages to the last one and is still on.
		player = Open(home);
		player.Step("R1"); player.Wait(2);
		Assert.Contains("text Text: The rain stopped.", player.Screen());
		Assert.Contains("image Fast: Fast", player.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void HoldingFastSkipsAllWithTheOptionAndSkipGoesToTheNextChapter()
	{
		var player = Open(NewHome());
		player.Step("Up");
		// The bar's skip button jumps to the next chapter.
		player.Step("click ButtonSkip"); player.Wait(2);
		Assert.Contains("text Text: A new chapter.", player.Screen());

		// With the skip-all flag set, holding ButtonFast through its pointer handlers passes
		// unread text to the end within half a second.
		SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.SKIP_DISPITE_READ_OR_NOT, true);
		var fast = GameObject.Find("ButtonFast").GetComponent<MyButtonLongPress>();
		var press = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
		fast.OnPointerDown(press);
		player.Wait(0.5f);
		Assert.Contains("text Text: The end.", player.Screen());
		fast.OnPointerUp(press);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void CancelHidesTheWindowAndTheNextPressShowsIt()
	{
		var player = Open(NewHome());
		// Cancel hides the message window; the next Submit shows its text and name again.
		player.Step("Cancel");
		Assert.DoesNotContain("text Text: Good morning.", player.Screen());
		player.Step("Submit");
		Assert.Contains("text Text: Good morning.", player.Screen());
		Assert.Contains("text Text: Ann", player.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PlaybackBarOpensWithUpOrThePointerAtTheTop()
	{
		var player = Open(NewHome());
		player.Step("Up");
		Assert.Contains("image ButtonSkip: ButtonSkip", player.Screen());
		player.Step("Down");
		Assert.DoesNotContain("image ButtonSkip: ButtonSkip", player.Screen());
		// A pointer 10 px below the top of the screen opens the bar, and one 100 px above the
		// bottom closes it.
		Input.mousePosition = new Vector3(100, Screen.height - 10, 0);
		player.Wait(1);
		Assert.Contains("image ButtonAutoPlay: ButtonAutoPlay", player.Screen());
		Input.mousePosition = new Vector3(100, 100, 0);
		player.Wait(1);
		Assert.DoesNotContain("image ButtonAutoPlay: ButtonAutoPlay", player.Screen());
		// Puts the pointer outside the screen before the test ends.
		Input.mousePosition = new Vector3(-1, -1, 0);
		Assert.Empty(Engine.Errors);
	}
	[Fact]
	public void SkipStopsAtAChoiceWhenTheOptionSaysSo()
	{
		// Runs once with stopping at choices off and once with it on, each on a fresh home and
		// with the skip-all flag set.
		foreach (bool stop in new[] { false, true })
		{
			var player = Open(NewHome());
			SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.SKIP_DISPITE_READ_OR_NOT, true);
			SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.END_SKIP_ON_SELECTION, stop);
			player.Step("R1"); player.Wait(2);
			Assert.Contains("text Text: Go left.", player.Screen());
			// Skip stays on at the choice only when stopping is off.
			Assert.Equal(!stop, Shows(player, "image Fast: Fast"));
			player.Step("Down"); player.Step("Submit"); player.Wait(1);
			// Choosing with Down and Submit leads to "After the choice." within one second only
			// when stopping is on.
			Assert.Equal(stop, Shows(player, "text Text: After the choice."));
		}
		Assert.Empty(Engine.Errors);
	}
}
