/*
 * Each Player test points HOME at a fresh temporary folder and boots through SplashScene to the
 * title with ToTitle. It then starts the "savetest" scenario and drives it with input steps. It
 * checks results in three places: the lines of player.Screen(), Engine.ActiveScene and
 * Engine.Errors, and the save files (page0.sav, page6.sav, master.sav) under
 * NovelSceneMain.GetSaveDirName(). The BinarySerializer facts need no Player and round-trip
 * strings through the save stream in memory.
 */
using System;
using System.IO;
using MyApplication;
using MyApplication.Event;
using Player;
using UnityEngine;
using Xunit;
using static PlayerRun;

// Save and load in the novel scene, played in the Player: slots, load from the title, quick save
// and load, auto save, step back, back to the title.
[Collection("Player")]
public class SaveLoadTests
{
    /// <summary>A fresh game at the title, then the test scenario started as the title starts one.</summary>
    static GamePlayer StartScenario(string home, bool autosave = false)
    {
        // HOME is process-wide and is set before the GamePlayer starts; xUnit runs the tests of
        // one collection one at a time, so another "Player" test can't change it mid-run.
        Environment.SetEnvironmentVariable("HOME", home);
        var player = ToTitle(new GamePlayer());
        // Both auto-save flags follow the single argument, and only
        // AutoSavesAtTheTitleAndAtAChoice passes true.
        UserData.Instance.SetFlag(UserData.Flags.ENABLE_AUTO_SAVE_TITLE, autosave);
        UserData.Instance.SetFlag(UserData.Flags.ENABLE_AUTO_SAVE_SELECT, autosave);
        NovelUtil.set_param(800.0f, 600.0f, "scenario/");
        // The scenario path and the 800 by 600 size are set before the request, since the novel
        // scene is entered straight after it.
        TransitionManager.Instance.RequestNovelScene("savetest");
        player.Wait(4);
        return player;
    }

    /// <summary>
    /// A new Guid per call keeps every test's folder apart from every other test's and from any
    /// earlier run.
    /// </summary>
    static string NewHome() { return Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid()); }


    [Fact]
    public void SaveToASlotThenLoadItFromTheTitleAfterARestart()
    {
        string home = NewHome();
        var player = StartScenario(home);
        Steps(player, "Submit", "Square", "Down", "Submit", "Submit", "wait 2");
        Assert.Contains("text Title: Test day", player.Screen());
        Assert.Contains("text Message: Two steps, count 2.", player.Screen());
        // A save to the first slot is expected to write page0.sav.
        Assert.True(File.Exists(Path.Combine(NovelSceneMain.GetSaveDirName(), "page0.sav")));

        // The new GamePlayer restarts from SplashScene with HOME unchanged, so the load from the
        // title must find the page0.sav written above.
        player = ToTitle(new GamePlayer());
        player.Step("click LoadGame");
        Assert.Contains("text Message: Two steps, count 2.", player.Screen());
        Steps(player, "Submit", "wait 3");
        Assert.Equal("NovelScene", Engine.ActiveScene);
        Assert.Contains("text Text: Two steps, count 2.", player.Screen());
        Assert.Contains("bgm: M-1", player.Screen());
        Assert.Contains("image ScriptImage_-1: room_day", player.Screen());
        Assert.Contains("image CharaBody_mia: mia_a01", player.Screen());
        // The fore page's ScriptImage_0 must get back its gamma of (0.5, 1, 1), so the load
        // restores shader state as well as the images.
        Assert.Equal(new Vector3(0.5f, 1, 1), ForeLayer("ScriptImage_0").GetComponent<GammaShader>().gamma);
    }

    [Fact]
    public void QuickSaveGoOnThenQuickLoad()
    {
        var player = StartScenario(NewHome());
        Steps(player, "Submit", "Start");
        // The Start step is the quick save, and its message line must show.
        Assert.Contains("text text: クイックセーブしました。", player.Screen());
        Steps(player, "wait 1", "Submit");
        Assert.Contains("text Text: Three steps.", player.Screen());
        // The loaded text is the line from before "Three steps", which shows the quick save state
        // replaced the later one.
        Steps(player, "Select", "click ButtonYes", "wait 3");
        Assert.Contains("text Text: Two steps, count 2.", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuickLoadOfADamagedQuickSaveErasesItAndGoesToTheTitle()
    {
        var player = StartScenario(NewHome());
        Steps(player, "Submit", "Start", "wait 1");
        string page = Path.Combine(NovelSceneMain.GetSaveDirName(), "page6.sav");
        byte[] bytes = File.ReadAllBytes(page);
        // The range bytes[..^4] drops the last four bytes, so a 100-byte quick save is rewritten
        // as 96 bytes.
        File.WriteAllBytes(page, bytes[..^4]);
        Steps(player, "Select", "click ButtonYes", "wait 3");
        Assert.Contains(player.Screen(), l => l.Contains("クイックセーブデータが破損しています。"));
        // Answering No in the damage dialog must lead to the title and delete page6.sav.
        Steps(player, "click ButtonNo", "wait 1");
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.False(File.Exists(page));
    }

    [Fact]
    public void AutoSavesAtTheTitleAndAtAChoice()
    {
        var player = StartScenario(NewHome(), true);
        Steps(player, "Submit", "wait 0.5", "Submit", "Submit", "Submit", "Square", "Down", "Down", "Submit");
        Assert.Contains("text PageText: オートセーブ", player.Screen());
        // FindAll matches whole lines, so exactly two screen lines may carry this title.
        Assert.Equal(2, player.Screen().FindAll(l => l == "text Title: Test day").Count);
        Assert.Contains("text Message: Four steps.", player.Screen());
    }

    [Fact]
    public void StepBackReturnsToThePreviousLabel()
    {
        var player = StartScenario(NewHome());
        Steps(player, "Submit", "wait 0.5", "Submit", "Submit", "Up", "click ButtonBackSkip", "wait 3");
        Assert.Contains("text Text: Two steps, count 2.", player.Screen());
        Assert.DoesNotContain("text Text: Four steps.", player.Screen());
    }

    [Fact]
    public void PauseTitleSavesSystemDataAndReturnsToTheTitle()
    {
        var player = StartScenario(NewHome());
        string master = Path.Combine(NovelSceneMain.GetSaveDirName(), "master.sav");
        // For a missing file this call returns a fixed earliest time instead of throwing, so the
        // later comparison also holds if master.sav did not exist yet.
        DateTime before = File.GetLastWriteTimeUtc(master);
        Steps(player, "Square", "Down", "Down", "Down", "Down", "Down", "Submit", "wait 2");
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.True(File.GetLastWriteTimeUtc(master) > before);
    }

    [Fact]
    public void BackFromBattleReturnsToTheTitle()
    {
        var player = StartScenario(NewHome());
        // The battle return is requested directly, with no input steps before it.
        TransitionManager.Instance.RequestBackFromBattleScene();
        player.Wait(2);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.Contains("bgm: Reencarnacao_ inst", player.Screen());
    }

    [Fact]
    public void QuickLoadWithoutAQuickSaveSaysSoAfterASlotSave()
    {
        var player = StartScenario(NewHome());
        // The slot save writes no page6.sav, so the quick load that follows finds no quick save
        // and must say so without logging an engine error.
        Steps(player, "Square", "Down", "Submit", "Submit", "wait 2", "Cancel", "Cancel", "Up", "click ButtonQuickLoad", "click ButtonYes", "wait 2");
        Assert.Contains("text text: クイックセーブデータがありません。", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheArrowsGoByPositionInTheQuickLoadDialog()
    {
        var player = StartScenario(NewHome());
        // The first quick load dialog is answered after Right, and the second, reopened with
        // Select, must have ButtonYes selected after Left.
        Steps(player, "Submit", "Start", "wait 1", "Submit", "Select", "Right", "Submit", "wait 1", "Select", "Left");
        Assert.Contains("selected: ButtonYes", player.Screen());
        Steps(player, "Submit", "wait 3");
        Assert.Contains("text Text: Two steps, count 2.", player.Screen());
        Assert.Empty(Engine.Errors);
    }
}

// The save stream itself: one serializer saves, loads its bytes back and saves again; a slot
// save stream begins with the current version.
public class BinarySerializerTests
{
    [Fact]
    public void SavesAgainAfterALoadFromMemory()
    {
        // One serializer serves both directions: BeginLoad after a save and BeginSave after a
        // load.
        var se = new BinarySerializer();
        string text = "first";
        se.BeginSave(5);
        se.Serialize(ref text);
        byte[] bytes = se.GetBytes();
        se.BeginLoad(ref bytes);
        se.Serialize(ref text);
        text = "second";
        se.BeginSave(6);
        se.Serialize(ref text);
        bytes = se.GetBytes();
        se.BeginLoad(ref bytes);
        se.Serialize(ref text);
        // After the second load the version is 6, not the 5 of the first stream.
        Assert.Equal(6, se.VersionCode);
        Assert.Equal("second", text);
    }

    [Fact]
    public void BeginSaveStartsAStreamWithTheCurrentVersion()
    {
        var save = new EventScriptSaveData();
        // The test passes 3, but the loaded VersionCode must equal CURRENT_VERSION.
        save.BeginSave(3);
        string name = "savetest";
        save.Serialize(ref name);

        var load = new BinarySerializer();
        load.SetBytes(save.GetBytes());
        // This is the second load path, SetBytes and then BeginLoadFromMemory, as opposed to
        // BeginLoad(ref bytes).
        load.BeginLoadFromMemory();
        string read = "";
        load.Serialize(ref read);
        Assert.Equal(EventScriptSaveData.CURRENT_VERSION, load.VersionCode);
        Assert.Equal("savetest", read);
    }
}
