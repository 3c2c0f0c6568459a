/*
 * Each test boots the Player with a new HOME, sets novel flags on UserData, saves the system data,
 * and boots again so that the title menu reads the flags from disk. It then drives the menus by
 * named inputs and by clicks on object paths. It reads the screen as text lines (text, image,
 * movie, bgm, selected) and most tests end by checking that Engine.Errors is empty. ToTitle and
 * Steps come from the statically imported PlayerRun.
 */
using System;
using System.IO;
using MyApplication;
using Player;
using UnityEngine;
using Xunit;
using static PlayerRun;

// The extras reached from the title menu, played in the Player: chapter select, art gallery,
// concert hall, the main title's ending list and prologue, and the bonus script.
[Collection("Player")]
public class ExtraTests
{
    /// <summary>Boots with a fresh save, sets the flags as the game does, saves and restarts.</summary>
    static GamePlayer Boot(params string[] flags)
    {
        // A new folder per Boot, so flags from an earlier test or an earlier Boot in the same test
        // never carry over.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "extra-" + Guid.NewGuid()));
        var player = ToTitle(new GamePlayer());
        // Flags are set only after the first boot, once UserData exists. SaveSystemData runs over
        // later frames, so the loop steps up to 600 frames until is_finished.
        foreach (var flag in flags) UserData.Instance.SetNovelFlag(flag, 1);
        var save = UserData.Instance.SaveSystemData();
        for (int i = 0; i < 600 && !save.is_finished; i++) player.Frames(1);
        // A second GamePlayer boots from the saved file, as a real restart would.
        return ToTitle(new GamePlayer());
    }

    [Fact]
    public void ChapterMenuPagesAndStartsAChapterAtItsLabel()
    {
        // With the prologue flag and the second and third chapter flags, the pages reach the third
        // chapter and no further.
        var player = Boot("sf.mainprologue", "sf.chapter2", "sf.chapter3");
        player.Step("click Chapter");
        // Opening the menu plays the first page's movie; Cancel after it brings back the title
        // menu.
        Assert.Contains("movie: MOV_chapter_1st.mp4", player.Screen());
        player.Wait(2);
        player.Step("Cancel");
        player.Wait(2);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);

        player.Step("click Chapter");
        player.Wait(2);
        Assert.Contains("text TitleLeft: 第一章", player.Screen());
        Assert.Contains("text TitleRight: 第二章", player.Screen());
        // R1 turns to the next page and plays its movie; that page holds only the third chapter,
        // so no right-hand title is shown.
        player.Step("R1");
        Assert.Contains("movie: MOV_chapter_3rd.mp4", player.Screen());
        player.Wait(2);
        Assert.Contains("text TitleLeft: 第三章", player.Screen());
        Assert.DoesNotContain(player.Screen(), l => l.StartsWith("text TitleRight"));
        player.Step("R1");
        // A second R1 on the last open page plays no fourth-chapter movie.
        Assert.DoesNotContain("movie: MOV_chapter_4th.mp4", player.Screen());
        player.Step("click ButtonRight");
        player.Step("L1");
        // L1 from the third chapter's page plays MOV_chapter_3rd_re.
        Assert.Contains("movie: MOV_chapter_3rd_re.mp4", player.Screen());
        player.Wait(2);

        player.Step("click ButtonRight");
        // The start data is filled in over later frames, so the loop waits up to 600 frames for a
        // script name. It then checks that the scenario script opens at label *chapter2.
        var start = TransitionManager.Instance.novelscene_init_data_;
        for (int i = 0; i < 600 && start.script_name == ""; i++) player.Frames(1);
        Assert.Equal("scenario", start.script_name);
        Assert.Equal("*chapter2", start.jump_target);
        player.Wait(4);
        Assert.Contains("text Text: An aside.", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChapterStaysLockedWithoutThePrologueFlag()
    {
        // Without any flag, the Chapter click leaves the title menu in place.
        var player = Boot();
        player.Step("click Chapter");
        player.Wait(2);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
    }

    [Fact]
    public void ArtGalleryShowsPicturesCaptionsAndMovies()
    {
        // The sf.fataend flag alone is enough for the gallery's first pages to show.
        var player = Boot("sf.fataend");
        player.Step("click ArtGallery");
        Assert.Contains("image Image: thumb_garden", player.Screen());
        player.Step("Down");
        // Down then Submit opens a picture full size with its caption. Triangle hides the caption,
        // and a second Triangle brings it back.
        player.Step("Submit");
        player.Wait(1);
        Assert.Contains("image MainImage: room_day", player.Screen());
        Assert.Contains("text Text: Another", player.Screen());
        player.Step("Triangle");
        Assert.DoesNotContain("text Text: Another", player.Screen());
        player.Step("Triangle");
        // Submit in the viewer moves on to room_night, R1 to garden, and a further R1 reaches a
        // movie entry.
        player.Step("Submit");
        player.Wait(1);
        Assert.Contains("image MainImage: room_night", player.Screen());
        player.Step("R1");
        player.Wait(1);
        Assert.Contains("image MainImage: garden", player.Screen());
        player.Step("R1");
        Assert.Contains("movie: MOV_gallery_stairs.mp4", player.Screen());
        player.Wait(1);
        // Cancel closes the viewer: the gallery's background movie plays again and no main image
        // is left.
        player.Step("Cancel");
        player.Wait(2);
        Assert.Contains("movie: MOV_config_effect.mp4", player.Screen());
        Assert.DoesNotContain(player.Screen(), l => l.StartsWith("image MainImage"));

        // R1 on the thumbnails turns to a page without thumb_room, and L1 brings it back.
        player.Step("R1");
        Assert.DoesNotContain("image Image: thumb_room", player.Screen());
        player.Wait(1);
        player.Step("L1");
        Assert.Contains("image Image: thumb_room", player.Screen());
        player.Wait(1);
        player.Step("Cancel");
        player.Wait(1);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ArtGalleryPageTabGoesNoFurtherThanTheLastOpenPage()
    {
        var player = Boot("sf.fataend");
        player.Step("click ArtGallery");
        // Right is pressed more often than it takes to get past the open pages. Only if the tab
        // stops at the last open page do three L1 presses bring back thumb_room.
        Steps(player, "Up", "Up");
        for (int i = 0; i < 4; i++) Steps(player, "Right", "wait 1");
        for (int i = 0; i < 3; i++) Steps(player, "L1", "wait 1");
        Assert.Contains("image Image: thumb_room", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConcertHallPlaysTracksAndShowsLyrics()
    {
        var player = Boot("sf.fataend");
        player.Step("click ConcertHall");
        // The list opens on a page showing track 18's title; two Downs and Submit play 曲その2,
        // numbered 01., as bgm M-2.
        Assert.Contains("text Text: 曲その18", player.Screen());
        player.Step("Down");
        player.Step("Down");
        player.Step("Submit");
        Assert.Contains("text PlayingBGMText: 01. 曲その2", player.Screen());
        Assert.Contains("bgm: M-2", player.Screen());
        // Triangle shows the lyrics image for that track and Submit hides it again.
        player.Step("Triangle");
        Assert.Contains("image MainImage: lyric_02", player.Screen());
        player.Step("Submit");
        Assert.DoesNotContain("image MainImage: lyric_02", player.Screen());
        player.Wait(1);

        // Item3 plays M-3 and Item1 plays M-2. Clicking Item2 twice first stops all music, leaving
        // no bgm or title line, and then plays M-2 again.
        player.Step("click ConcertHallMenu/ButtonList/Item3");
        Assert.Contains("bgm: M-3", player.Screen());
        player.Step("click ConcertHallMenu/ButtonList/Item1");
        Assert.Contains("bgm: M-2", player.Screen());
        player.Step("click ConcertHallMenu/ButtonList/Item2");
        Assert.DoesNotContain(player.Screen(), l => l.StartsWith("bgm:") || l.StartsWith("text PlayingBGMText"));
        player.Step("click ConcertHallMenu/ButtonList/Item2");
        Assert.Contains("bgm: M-2", player.Screen());
        // Item0's track starts after a delay, so the loop waits up to 120 frames (2 s at 1/60 s)
        // for M-3 before checking its title, 02. 曲その3.
        player.Step("click ConcertHallMenu/ButtonList/Item0");
        for (int i = 0; i < 120 && !player.Screen().Contains("bgm: M-3"); i++) player.Frames(1);
        Assert.Contains("text PlayingBGMText: 02. 曲その3", player.Screen());

        // R1 turns the list to the page showing track 19.
        player.Step("R1");
        Assert.Contains("text Text: 曲その19", player.Screen());
        player.Step("click ConcertHallTextButton (5)");
        player.Step("Cancel");
        player.Wait(1);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Steps frames until the line shows or 600 frames pass. It never fails by itself, so callers
    /// assert the text afterwards.
    /// </summary>
    static void WaitForNovel(GamePlayer player, string text)
    {
        for (int i = 0; i < 600 && !player.Screen().Contains(text); i++) player.Frames(1);
    }

    [Fact]
    public void MainTitleListsReachedEndingsAndOpensThePrologue()
    {
        // With these two flags the main title shows the cleared background. The ending list names
        // ending 2 and ending 8 but leaves ending 1 as ????.
        var player = Boot("sf.badend2", "sf.fataend");
        player.Step("click MainTitle");
        player.Wait(1);
        Assert.Contains("image MainBGImage: maintitle_bg_cleared", player.Screen());
        // The prologue entry reads ？？？？ at first and プロローグ only after three more waits.
        Assert.Contains("text Text: ？？？？", player.Screen());
        player.Wait(3);
        Assert.Contains("text Text: プロローグ", player.Screen());

        player.Step("click EndingList");
        Assert.Contains("text EndingText1: 1. ????", player.Screen());
        Assert.Contains("text EndingText2: 2. バッドエンド2", player.Screen());
        Assert.Contains("text EndingText8: 8. トゥルーエンド", player.Screen());
        // Both Cancel and a click on EndingListUI close the list, leaving no ending lines on
        // screen.
        player.Step("Cancel");
        Assert.DoesNotContain(player.Screen(), l => l.StartsWith("text EndingText"));
        player.Step("click EndingList");
        Assert.Contains("text EndingText2: 2. バッドエンド2", player.Screen());
        player.Step("click EndingListUI");
        Assert.DoesNotContain(player.Screen(), l => l.StartsWith("text EndingText"));

        player.Step("click Prologue");
        // Clicking Prologue loads NovelScene, and the wait ends once its first text is shown.
        WaitForNovel(player, "text Text: Before it all began.");
        Assert.Equal("NovelScene", Engine.ActiveScene);
        Assert.Contains("text Text: Before it all began.", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PrologueStaysLockedBeforeTheClear()
    {
        // Without flags, clicking the still unnamed prologue entry leaves MainTitle as the active
        // scene.
        var player = Boot();
        player.Step("click MainTitle");
        player.Wait(3);
        player.Step("click Prologue");
        player.Wait(2);
        Assert.Equal("MainTitle", Engine.ActiveScene);
        Assert.Contains("text Text: ？？？？", player.Screen());
    }

    [Fact]
    public void OmakeStartsTheBonusScriptOnceUnlocked()
    {
        // Before sf.fataend, Omake does nothing. The second Boot makes a new HOME and a new player
        // with the flag set.
        var player = Boot();
        player.Step("click Omake");
        player.Wait(2);
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);

        player = Boot("sf.fataend");
        player.Step("click Omake");
        WaitForNovel(player, "text Text: A bonus page.");
        Assert.Contains("text Text: A bonus page.", player.Screen());
        player.Wait(2);
        // After the wait, Submit moves the novel on to its next page of text.
        player.Step("Submit");
        Assert.Contains("text Text: Thanks for playing.", player.Screen());
        Assert.Empty(Engine.Errors);
    }
}
