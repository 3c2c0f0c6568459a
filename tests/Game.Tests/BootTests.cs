/*
 * Each test boots the game headless through GamePlayer, with HOME pointed at a new temporary
 * folder so that it starts without system data. BootToTitle collects every screen line seen until
 * the title menu is up. The first test boots twice to see master.sav created and then only read.
 * The second drives the title menu with input steps. Engine state such as ActiveScene is global,
 * and the shared "Player" collection keeps these tests from running alongside others in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

// The game started in the Player, as a player starts it: splash screen, system data, title menu.
[Collection("Player")]
public class BootTests
{
    /// <summary>Runs the Player from SplashScene until the title menu shows, keeping every
    /// screen seen on the way.</summary>
    static List<string> BootToTitle(GamePlayer player)
    {
        var seen = new List<string>();
        player.Start("SplashScene");
        // The loop stops after 600 frames (10 s at the stub's 1/60 s step), so a boot that never
        // reaches the title menu ends in failing asserts rather than a hang.
        for (int i = 0; i < 600 && Engine.ActiveScene != "TitleMenuScene"; i++)
        {
            seen.AddRange(player.Screen());
            player.Frames(1);
        }
        // One more wait after the scene switch, so the title menu's own screen is captured as
        // well.
        player.Wait(1);
        seen.AddRange(player.Screen());
        return seen;
    }

    [Fact]
    public void FirstRunCreatesSystemDataAndSecondRunLoadsIt()
    {
        string home = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid());
        // The save directory is derived from HOME, as the StartsWith check below confirms, so the
        // GUID folder gives this run an empty save.
        Environment.SetEnvironmentVariable("HOME", home);

        var first = BootToTitle(new GamePlayer());
        string master = Path.Combine(MyApplication.NovelSceneMain.GetSaveDirName(), "master.sav");
        Assert.StartsWith(home, master);
        Assert.Contains("text text: ロード中です…", first);
        Assert.Contains("text text: 新しいセーブデータを作成しています…", first);
        Assert.True(File.Exists(master));
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.Contains("text Text: ロード", first);
        Assert.Contains("text Text: ゲーム終了", first);
        // With a new save the Chapter entry is drawn grey (0.5, 0.5, 0.5) while LoadGame is white.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), GameObject.Find("Chapter").transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().color);
        Assert.Equal(Color.white, GameObject.Find("LoadGame").transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().color);

        // The second boot must read master.sav, not rewrite it: the file keeps its write time and
        // the "creating" message is absent.
        DateTime written = File.GetLastWriteTimeUtc(master);
        var second = BootToTitle(new GamePlayer());
        Assert.DoesNotContain("text text: 新しいセーブデータを作成しています…", second);
        Assert.Equal(written, File.GetLastWriteTimeUtc(master));
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
    }

    [Fact]
    public void TitleMenuMovesTheSelectionAndQuits()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid()));
        var player = new GamePlayer();
        BootToTitle(player);
        // The first Down lands on MainTitle and the second on LoadGame, whose selection also
        // changes the background image.
        player.Step("Down");
        Assert.Contains("selected: MainTitle", player.Screen());
        player.Step("Down");
        Assert.Contains("selected: LoadGame", player.Screen());
        Assert.Contains("image Image: title_bg_loadgame", player.Screen());

        player.Step("click Quit");
        // The Quit flag is checked only after waiting, since the click alone is not followed by an
        // assert.
        player.Wait(2);
        Assert.True(player.Quit);
    }
}
