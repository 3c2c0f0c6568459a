/*
 * Drives whole scenarios through a GamePlayer and checks the lines it reports on screen. Each test
 * gets a fresh HOME directory, except the movie test, which reuses one on purpose. StartScenario
 * reaches the title, sets any requested flags, asks the TransitionManager for the named novel
 * scene and runs frames until that scene is active. Next presses Submit, waits, then reads the
 * screen. Assertions compare those lines, layer positions read through X, and components found on
 * layers. Most tests end by checking that the engine recorded no errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MyApplication;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PlayerRun;

// A scenario's pictures and sound played in the Player: background layers and transitions,
// characters, the face in the window, music, sounds, voices, quake, petals, a movie, loadscene;
// characters at the centre, a motion started again, erasing by names and a layer's gamma.
[Collection("Player")]
public class MediaTests
{
    /// <summary>
    /// A new GUID in the name means each call gives a directory that no earlier run has written to.
    /// </summary>
    static string NewHome() { return Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid()); }

    static GamePlayer StartScenario(string name, string home, params UserData.Flags[] flags)
    {
        // HOME is set before the GamePlayer is built, which points this run at the given
        // directory; a test that passes the same path twice relies on this to find what the first
        // run stored.
        Environment.SetEnvironmentVariable("HOME", home);
        var player = ToTitle(new GamePlayer());
        // Flags are set once the title is reached and before the scene is requested, so the
        // scenario sees them from its first line.
        foreach (var flag in flags) UserData.Instance.SetFlag(flag, true);
        TransitionManager.Instance.RequestNovelScene(name);
        // Runs at most 600 single frames. If the scene never becomes active, the loop simply ends
        // and the later assertions fail, so the test does not hang.
        for (int i = 0; i < 600 && Engine.ActiveScene != "NovelScene"; i++) player.Frames(1);
        // Gives the scenario time to show its first page before the caller reads the screen.
        player.Wait(3);
        return player;
    }

    /// <summary>
    /// The screen is read after the wait, so callers check the state `seconds` after the press
    /// rather than right after it.
    /// </summary>
    static List<string> Next(GamePlayer player, float seconds)
    {
        player.Press("Submit");
        player.Wait(seconds);
        return player.Screen();
    }

    [Fact]
    public void ScenarioShowsLayersCharactersAndSound()
    {
        var player = StartScenario("media", NewHome(), UserData.Flags.MUTE_JACOPO);
        var screen = player.Screen();
        Assert.Contains("image ScriptImage_-1: room_day", screen);
        Assert.Contains("bgm: m1", screen);

        screen = Next(player, 0.5f);
        Assert.Contains("image CharaBody_mia: mia_a01", screen);
        Assert.Contains("voice: A001_0001", screen);
        Assert.Contains("se: BELL", screen);
        player.Wait(1);

        screen = Next(player, 1.5f);
        Assert.Contains("image CharaBody_ren: ren_a01", screen);
        Assert.Contains("image CharaBody_mia: mia_a02", screen);

        screen = Next(player, 1);
        Assert.Contains("image FaceImage01: mia_f01", screen);
        player.Wait(0.5f);
        Assert.Contains("bgm: m2", player.Screen());
        Assert.DoesNotContain(player.Screen(), l => l.StartsWith("voice"));
        player.Wait(1);

        // At 0.6 s into the background transition, the old and new room images are both listed on
        // layer -1, and the text window is not showing; one more second leaves only the new one.
        screen = Next(player, 0.6f);
        Assert.Contains("image ScriptImage_-1: room_night", screen);
        Assert.Contains("image ScriptImage_-1: room_day", screen);
        Assert.DoesNotContain(screen, l => l.StartsWith("text Text: N"));
        player.Wait(1);
        screen = player.Screen();
        Assert.DoesNotContain("image ScriptImage_-1: room_day", screen);
        Assert.DoesNotContain("image CharaBody_ren: ren_a01", screen);
        Assert.DoesNotContain("bgm: m2", screen);

        screen = Next(player, 1);
        Assert.Contains("quake", screen);
        Assert.Contains("effect: PetalEffectClone", screen);
        Assert.Contains("bgm: m2", screen);

        screen = Next(player, 2);
        Assert.Contains("image ScriptImage_0: garden", screen);
        // Two seconds after the press, the garden on layer 0 has replaced everything else: no
        // layer -1 image, character body, effect or quake line remains.
        Assert.DoesNotContain(screen, l => l.StartsWith("image ScriptImage_-1") || l.StartsWith("image CharaBody") || l.StartsWith("effect") || l == "quake");
        Assert.Contains("bgm: Reencarnacao_ inst", screen);

        screen = Next(player, 1);
        Assert.Contains("movie: mov_sample.mp4", screen);
        // At most four more presses, 2 s apart, to leave the novel scene once the movie has
        // played; the loop stops as soon as the scene changes.
        for (int i = 0; i < 4 && Engine.ActiveScene == "NovelScene"; i++) Next(player, 2);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Casting to RectTransform throws if the named layer's transform is a plain Transform.
    /// </summary>
    static float X(string layer) { return ((RectTransform)ForeLayer(layer)).anchoredPosition.x; }

    [Fact]
    public void CharactersAtTheCentreARestartedMotionErasingByNamesAndGammaSetAgain()
    {
        var player = StartScenario("chartest", NewHome());
        Next(player, 2);
        // Both characters are centred, yet ren must stand to the left of mia.
        Assert.True(X("CharaBody_ren") < X("CharaBody_mia"));

        Next(player, 0.8f);
        // mia's x is sampled 0.8 s into one motion, then 0.1 s after the next press; the smaller
        // second value shows the motion started again from its beginning.
        float before = X("CharaBody_mia");
        Next(player, 0.1f);
        Assert.True(X("CharaBody_mia") < before);
        player.Wait(2);

        Next(player, 1.5f);
        // After the erase by names, mia's body image is no longer listed.
        Assert.DoesNotContain("image CharaBody_mia: mia_a01", Next(player, 1.5f));

        for (int i = 0; i < 3; i++) Next(player, 1.5f);
        // Three presses later, layer 0 has a GammaShader that is enabled, uses the Image's own
        // material and holds the gamma (1, 0.5, 1); the next command changes it to (1, 1, 0.5).
        var image = ForeLayer("ScriptImage_0").GetComponent<Image>();
        var shader = image.GetComponent<GammaShader>();
        Assert.True(shader.enabled);
        Assert.Same(image.material, shader.mat);
        Assert.Equal(new Vector3(1, 0.5f, 1), shader.gamma);
        Next(player, 1.5f);
        Assert.Equal(new Vector3(1, 1, 0.5f), shader.gamma);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SoundsKeepTheirVolumeAndStopWhenAsked()
    {
        var player = StartScenario("soundtest", NewHome());
        Assert.Contains("se: BELL", player.Screen());
        // Array.Find returns null if no source is playing BELL; bell.volume would then throw
        // instead of failing an assertion.
        var bell = Array.Find(SoundManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "BELL");
        // The bell plays at half the SE master volume, compared to 3 decimal places; for example,
        // a master of 0.8 gives 0.4.
        Assert.Equal(0.5f * SoundManager.Instance.master_volume.SE, bell.volume, 3);

        var screen = Next(player, 2);
        Assert.Contains("se: CLICK", screen);
        Assert.DoesNotContain("se: BELL", screen);

        screen = Next(player, 3);
        Assert.Contains("text Text: Stopped.", screen);
        Assert.DoesNotContain(screen, l => l.StartsWith("bgm"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MovieIsSkippedOnlyOnceRead()
    {
        string home = NewHome();
        // Both runs share one home. The first run marks the movie as read, so in the second run
        // the press 0.2 s into the movie skips it.
        for (int run = 0; run < 2; run++)
        {
            var player = StartScenario("media", home);
            for (int i = 0; i < 6; i++) Next(player, 2);
            Assert.Contains("movie: mov_sample.mp4", Next(player, 0.7f));
            // In run 0 the movie must still be listed after the press; in run 1 it must be gone.
            Assert.Equal(run == 0, Next(player, 0.2f).Contains("movie: mov_sample.mp4"));
            for (int i = 0; i < 4 && Engine.ActiveScene == "NovelScene"; i++) Next(player, 2);
        }
    }
}
