/*
 * Turns novel flags set to 1 into trophy indexes. Most flags map to a single index, while the fata
 * end and bad end flags together award index 7 once all of them read as set. AwardTrophy returns
 * at once when allowTrophyAwarding is false.
 */
using System;
using UnityEngine;
using MyApplication;

public class TrophyManager {

    public static bool allowTrophyAwarding = true;

    static bool initialized = false;

    public static void NovelFlagSet(string key, int value)
    {
        
        Debug.Log("novel flag " + key + " was set to " + value);

        // Only a value of 1 counts, so clearing a flag or setting any other value awards nothing.
        if (value != 1)
            return;

        if (key == "sf.appendEND")
        {
            AwardTrophy(1);
            return;
        }

        if (key == "sf.enterArtGallery")
        {
            AwardTrophy(8);
            return;
        }

        if (key == "sf.enterConcertHall")
        {
            AwardTrophy(9);
            return;
        }

        if (key == "sf.scenariobonus")
        {
            AwardTrophy(2);
            return;
        }

        if (key == "sf.scenarioAssento")
        {
            AwardTrophy(3);
            return;
        }

        if (key == "sf.scenarioHappy")
        {
            AwardTrophy(4);
            return;
        }

        if (key == "sf.scenarioFD")
        {
            AwardTrophy(5);
            return;
        }

        if (key == "sf.fataprologue")
        {
            AwardTrophy(6);
            return;
        }

        // There is no return here, so sf.fataend awards 11 and then also falls into the completion
        // check below.
        if (key == "sf.fataend")
        {
            AwardTrophy(11);
        }

        // Any key containing "badend" triggers this check. It reads the stored flags, so it passes
        // only when sf.fataend and sf.badend1 to sf.badend7, eight flags in all, read as set. The
        // first flag that does not stops it.
        if (key == "sf.fataend" || key.Contains("badend"))
        {
            if (!UserData.Instance.GetNovelFlag("sf.fataend", true))
                return;

            for(int i = 1; i <= 7; i++)
            {
                if (!UserData.Instance.GetNovelFlag("sf.badend" + i.ToString(), true))
                    return;
            }

            AwardTrophy(7);
            return;
        }

        if (key == "sf.sstitle")
        {
            AwardTrophy(10);
            return;
        }

        if (key == "sf.mainprologue")
        {
            AwardTrophy(12);
            return;
        }

    }

    public static void CheckAllTrophyFlags()
    {

    }

    public static void AwardTrophy(int trophyIndex)
    {
        
        if (!allowTrophyAwarding)
            return;


    }


}
