/*
 * Boots the game, reaches the novel scene and steps through scenarios with named input steps,
 * checking screen lines, the active scene and the markup in the message text. The first test goes
 * from the splash through the menus; the others reach the title with ToTitle and request a named
 * scenario directly. The font test also builds its own text objects and calls TextPut methods
 * directly, checking the markup those calls leave in a uGUI Text. Each test gives HOME a new
 * temporary directory and ends by asserting there are no engine errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MyApplication;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PlayerRun;

// New game from the main story's title: the novel scene plays the first scenario's text, a
// macro, a call, flags, a choice, an [if] on the chosen flag and a jump to another file, whose end
// goes back to the title. Choices, also after the pause menu has closed, with the keys alone.
// A macro's bare arguments at each call, brackets in a quoted value, a jump to the first line.
[Collection("Player")]
public class NovelTests
{
    [Fact]
    public void NewGamePlaysTextChoiceFlagAndJump()
    {
        // A fresh home means no read marks or saves from earlier tests are present.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "novel-" + Guid.NewGuid()));
        var player = new GamePlayer();
        player.Start("SplashScene");
        player.Wait(3);
        // Two menus are each passed with Down then Submit; the "wait" steps give the scene loads
        // time to finish.
        foreach (var step in new[] { "Down", "Submit", "wait 2", "Down", "Submit", "wait 3" }) player.Step(step);
        Assert.Equal("NovelScene", Engine.ActiveScene);
        Assert.Contains("text Text: The kettle began to hum.", player.Screen());
        Assert.Contains("text Text: Mika", player.Screen());

        var seen = new List<string>();
        // Presses Submit at most 20 times until the choice's "Stay inside" option shows. seen
        // keeps every page's lines, including those that later pages replace.
        for (int i = 0; i < 20 && !player.Screen().Contains("text Text: Stay inside"); i++)
        {
            player.Step("Submit");
            seen.AddRange(player.Screen());
        }
        // A page's lines appear joined by " / " on one screen line, so this checks that both
        // sentences were on the same page.
        Assert.Contains("text Text: The kettle began to hum. / Steam rose slowly.", seen);
        Assert.Contains("text ruby_text(Clone): small", seen);
        Assert.Contains("text Text: Hello Sora / Hello friend / Tally 7", seen);
        Assert.Contains("text Text: An aside.", seen);
        Assert.Contains("text Text: Back from the aside.", seen);
        // The flag counts shown by the scenario must each be 1 after a single pass.
        Assert.Contains("text Text: Visits: 1, seen: 1.", seen);
        Assert.Contains("text Text: Open the door", player.Screen());

        // A single Down must select Button0, the first choice, with no pointer involved.
        player.Step("Down");
        Assert.Contains("selected: Button0", player.Screen());
        player.Step("Submit");
        Assert.Contains("text Text: The door was open.", player.Screen());
        Assert.DoesNotContain("text Text: Stay inside", player.Screen());
        player.Step("Submit");
        Assert.Contains("text Text: In the second file.", player.Screen());
        Steps(player, "wait 1", "Submit", "wait 2");
        Assert.Equal("TitleMenuScene", Engine.ActiveScene);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void KeysGoOnThroughThePauseMenuAndAThreeButtonChoiceToATwoButtonOne()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "novel-" + Guid.NewGuid()));
        var player = ToTitle(new GamePlayer());
        TransitionManager.Instance.RequestNovelScene("choicetest");
        player.Wait(4);
        // Square opens the pause menu, Down moves in it and Cancel closes it; the three Downs and
        // Submit that follow must still reach the three-button choice.
        Steps(player, "Square", "Down", "Cancel", "Down", "Down", "Down", "Submit");
        Assert.Contains("text Text: Two ways.", player.Screen());
        // After a three-button choice, Down on the two-button one starts again at Button0.
        player.Step("Down");
        Assert.Contains("selected: Button0", player.Screen());
        Steps(player, "Down", "Submit");
        Assert.Contains("text Text: The end.", player.Screen());
        // At the end of the story, Square and Down still give the pause menu its focus on Item0.
        Steps(player, "Square", "Down");
        Assert.Contains("selected: Item0", player.Screen());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FontTagsNestAndCloseInTheMessageText()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "novel-" + Guid.NewGuid()));
        var player = ToTitle(new GamePlayer());
        TransitionManager.Instance.RequestNovelScene("fonttest");
        player.Wait(4);
        Assert.Contains("text Text: Once upon a red day.", player.Screen());
        // In the TextMeshPro text, each run repeats every tag still in force and closes them in
        // reverse order; italic, then colour, then size 100 build up run by run.
        Assert.Equal("<I>Once upon</I><I><color=#ff0000ff> a red</color></I><I><color=#ff0000ff><size=100> day.</size></color></I>",
            GameObject.Find("MessageWindow").transform.Find("Text").GetComponent<TextMeshProUGUI>().text);

        // A text of its own runs its first frame; the uGUI one keeps the marks and the pause set
        // with its text in one frame, and nests its tags.
        Build.Text("Other", null).gameObject.AddComponent<TextPutTMPro>();
        // A plain uGUI Text with a TextPut, set up by hand so its markup can be read directly.
        var plain = Build.Obj("Plain", null, typeof(Text), typeof(HyphenationJpn)).AddComponent<TextPut>();
        plain.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 100);
        plain.SetText("ab");
        plain.AddDelay(1);
        plain.SetColorInfo(new Color(1, 0, 0));
        plain.AddText("cd");
        player.Frames(1);
        // The colour set between AddDelay and AddText wraps only "cd", and one frame is enough to
        // apply the text, the delay and the mark together.
        Assert.Equal("ab<color=#ff0000ff>cd</color>", plain.GetComponent<Text>().text);
        // The expected time is nine put intervals plus the 1 passed to AddDelay, compared to 4
        // decimal places.
        Assert.Equal(TextPut.PUT_INTERVAL * 9 + 1, plain.GetMaxTime(), 4);
        // Clearing with an empty SetText lets the nested run start from no marks. Italic, colour
        // and size then build up, and each AddText is wrapped in every mark set so far.
        plain.SetText("");
        plain.SetItalicInfo(true);
        plain.AddText("Once upon");
        plain.SetColorInfo(new Color(1, 0, 0));
        plain.AddText(" a red");
        plain.SetSizeInfo(20);
        plain.AddText(" day.");
        player.Frames(1);
        Assert.Equal("<I>Once upon</I><I><color=#ff0000ff> a red</color></I><I><color=#ff0000ff><size=20> day.</size></color></I>",
            plain.GetComponent<Text>().text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MacroFlagsQuotedBracketsAndAJumpToTheFirstLine()
    {
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "novel-" + Guid.NewGuid()));
        var player = ToTitle(new GamePlayer());
        TransitionManager.Instance.RequestNovelScene("parsetest");
        player.Wait(4);
        // The same macro gives "Smiling." and "Frowning." from its bare arguments at two calls,
        // and a quoted value keeps its brackets as plain text.
        Assert.Contains("text Text: Smiling.", player.Screen());
        player.Step("Submit");
        Assert.Contains("text Text: Frowning.", player.Screen());
        player.Step("Submit");
        Assert.Contains("text Text: A [quoted] word", player.Screen());
        player.Step("Submit");
        // The jump to the first line brings "Smiling." back, and three more presses reach "Round
        // 2.", so the second pass keeps its own count.
        Assert.Contains("text Text: Smiling.", player.Screen());
        Steps(player, "Submit", "Submit", "Submit");
        Assert.Contains("text Text: Round 2.", player.Screen());
        Assert.Empty(Engine.Errors);
    }
}
