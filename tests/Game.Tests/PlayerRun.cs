using Player;
using UnityEngine;

// What the Player tests share: the boot to the title menu and steps in a row.
static class PlayerRun
{
    /// <summary>Starts the game at SplashScene and runs it until the title menu shows.</summary>
    public static GamePlayer ToTitle(GamePlayer player)
    {
        player.Start("SplashScene");
        for (int i = 0; i < 600 && Engine.ActiveScene != "TitleMenuScene"; i++) player.Frames(1);
        player.Wait(1);
        return player;
    }

    public static void Steps(GamePlayer player, params string[] steps)
    {
        foreach (var s in steps) player.Step(s);
    }

    /// <summary>The picture layer of that name on the novel scene's fore page, or null.</summary>
    public static Transform ForeLayer(string name)
    {
        return GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>().GetForePage().transform.Find(name);
    }
}
