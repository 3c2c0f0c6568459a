using System;
using System.IO;
using MyApplication;
using Player;
using UnityEngine;
using Xunit;

// The options screen from the title, played with the pad: values set there hold after a restart.
[Collection("Player")]
public class OptionTests
{
    static GamePlayer OpenOptions()
    {
        var player = new GamePlayer();
        player.Start("SplashScene");
        for (int i = 0; i < 600 && Engine.ActiveScene != "TitleMenuScene"; i++) player.Frames(1);
        player.Wait(1);
        player.Step("click Config");
        player.Wait(2);
        Assert.Equal("OptionMenuScene", Engine.ActiveScene);
        return player;
    }

    static void Steps(GamePlayer player, params string[] steps) { foreach (var s in steps) player.Step(s); }

    [Fact]
    public void VolumeAndTextSpeedHoldAfterRestart()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "option-" + Guid.NewGuid()));
        var player = OpenOptions();
        Steps(player, "Down", "Down", "Left", "Left");
        Assert.Contains("slider BGMVolume: 0.8", player.Screen());
        Assert.Contains("text FooterText: BGMの音量を調整します。", player.Screen());
        Steps(player, "Up", "Right", "Down", "Right", "Right");
        Assert.Contains("slider TextDispSpeed: 0.7", player.Screen());
        Steps(player, "Cancel", "wait 1");
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);

        player = OpenOptions();
        Assert.Contains("slider BGMVolume: 0.8", player.Screen());
        Assert.Equal(0.8f, SoundManager.Instance.master_volume.BGM, 3);
        Assert.Equal(Mathf.RoundToInt(0.3f * UserData.MAX_TEXT_PUT_DELAY), UserData.Instance.TextPutDelay);
        player.Step("R1");
        Assert.Contains("tab MainTab: テキスト", player.Screen());
        Assert.Contains("slider TextDispSpeed: 0.7", player.Screen());
    }

    [Fact]
    public void DecideOnTheButtonLayoutSwapsItAndStays()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "option-" + Guid.NewGuid()));
        var player = OpenOptions();
        Steps(player, "L1", "L1", "Down", "Down", "Down", "Down", "Submit");
        Assert.Contains("text Text: 欧米式", player.Screen());
        Assert.Contains("image Caption(Clone): Button_O", player.Screen());
        player.Step("Cancel");
        Assert.Contains("text Text: 日本式", player.Screen());
        Assert.Equal("OptionMenuScene", Engine.ActiveScene);
    }
}
