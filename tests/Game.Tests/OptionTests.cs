/*
 * Drives the options screen with pad steps and reads its sliders, tabs and footer text from the
 * screen. It then checks that UserData and SoundManager hold the set values and that the novel
 * scene acts on them. OpenOptions reaches the title, clicks Config and asserts the options scene
 * is active; NewGame walks the title menus into the first scenario. Each test uses a new HOME, and
 * the second OpenOptions in the first test finds the values stored by the first one.
 */
using System;
using System.IO;
using MyApplication;
using Player;
using UnityEngine;
using Xunit;
using static PlayerRun;

// The options screen from the title and over the game, played with the pad: values set there hold
// after a restart and the novel scene types, waits and draws its window by them.
[Collection("Player")]
public class OptionTests
{
    static GamePlayer OpenOptions()
    {
        var player = ToTitle(new GamePlayer());
        // A pointer click on Config, not a key step, opens the options scene.
        player.Step("click Config");
        player.Wait(2);
        Assert.Equal("OptionMenuScene", Engine.ActiveScene);
        return player;
    }

    static void NewGame(GamePlayer player)
    {
        Steps(player, "Down", "Submit", "wait 2", "Down", "Submit", "wait 3");
        Assert.Contains("text Text: The kettle began to hum.", player.Screen());
    }


    [Fact]
    public void VolumeAndTextSpeedHoldAfterRestart()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "option-" + Guid.NewGuid()));
        var player = OpenOptions();
        // Two Downs reach the BGM volume slider, and two Lefts bring it to 0.8; the footer
        // explains the focused item.
        Steps(player, "Down", "Down", "Left", "Left");
        Assert.Contains("slider BGMVolume: 0.8", player.Screen());
        Assert.Contains("text FooterText: BGMの音量を調整します。", player.Screen());
        // Five Lefts on the text speed slider take it to 0.0.
        Steps(player, "Up", "Right", "Down", "Left", "Left", "Left", "Left", "Left");
        Assert.Contains("slider TextDispSpeed: 0.0", player.Screen());
        Steps(player, "Cancel", "wait 1");
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);

        player = OpenOptions();
        Assert.Contains("slider BGMVolume: 0.8", player.Screen());
        Assert.Equal(0.8f, SoundManager.Instance.master_volume.BGM, 3);
        // A text speed of 0.0 is stored as the largest text put delay.
        Assert.Equal(UserData.MAX_TEXT_PUT_DELAY, UserData.Instance.TextPutDelay);
        // R1 moves to the text tab, which keeps the 0.0 from the first visit.
        player.Step("R1");
        Assert.Contains("tab MainTab: テキスト", player.Screen());
        Assert.Contains("slider TextDispSpeed: 0.0", player.Screen());

        Steps(player, "Cancel", "wait 1");
        NewGame(player);
        // With the slowest typing, only part of the second line has appeared half a second after
        // Submit.
        player.Press("Submit");
        player.Wait(0.5f);
        Assert.Contains("text Text: The kettle began to hum. / Steam rose", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConfigFromThePauseMenuClosesBackToTheStoryWhichUsesItsValues()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "option-" + Guid.NewGuid()));
        var player = new GamePlayer();
        player.Start("SplashScene");
        player.Wait(3);
        NewGame(player);
        // Submit, then Square opens the pause menu, and three Downs with Submit open the options
        // over the story on its sound tab.
        Steps(player, "Submit", "Square", "Down", "Down", "Down", "Submit", "wait 1");
        Assert.Contains("tab MainTab: サウンド", player.Screen());
        // R1 moves to the text tab; the steps set the auto speed to 1.0 and the window alpha to
        // 0.6.
        Steps(player, "R1", "Down", "Down", "Right", "Right", "Right", "Right", "Right", "Down", "Left", "Left");
        Assert.Contains("slider TextAutoSpeed: 1.0", player.Screen());
        Assert.Contains("slider WindowAlpha: 0.6", player.Screen());
        // Cancel closes the options and goes back to the pause menu, where Item2, the entry that
        // opened them, is still selected.
        player.Step("Cancel");
        Assert.DoesNotContain("tab MainTab: テキスト", player.Screen());
        Assert.Contains("selected: Item2", player.Screen());
        // Cancel closes the pause menu, and L1 turns on auto mode.
        Steps(player, "Cancel", "L1");
        Assert.Equal("NovelScene", Engine.ActiveScene);
        // The message window's image takes the 0.6 alpha set in the options.
        Assert.Equal(0.6f, GameObject.Find("MessageWindow").transform.Find("Image").GetComponent<UnityEngine.UI.Image>().color.a, 3);
        player.Wait(1);
        // After one second, auto mode has moved the story to its next page.
        Assert.Contains(player.Screen(), l => l.StartsWith("text Text: A tiny window"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DecideOnTheButtonLayoutSwapsItAndStays()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "option-" + Guid.NewGuid()));
        var player = new GamePlayer();
        player.Start("SplashScene");
        player.Wait(3);
        NewGame(player);
        // The steps open the options from the pause menu, move across the tabs with L1 and decide
        // on the button layout item.
        Steps(player, "Submit", "Square", "Down", "Down", "Down", "Submit", "wait 1", "L1", "L1", "Down", "Down", "Down", "Down", "Submit");
        // Deciding shows the other layout's name and its Button_O caption. After Cancel, 日本式 is
        // listed again and the options root still exists.
        Assert.Contains("text Text: 欧米式", player.Screen());
        Assert.Contains("image Caption(Clone): Button_O", player.Screen());
        player.Step("Cancel");
        Assert.Contains("text Text: 日本式", player.Screen());
        Assert.NotNull(GameObject.Find("OptionMenuRoot(Clone)"));
    }
}
