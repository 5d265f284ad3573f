/*
 * Checks what the game keeps between starts: achievements, the hint position, the string
 * encryption, and level, placeable and wave files under Application.dataPath. Each test runs on
 * the GameTest base, and Restart followed by a fresh Load or Setup stands in for closing and
 * reopening the game, so a value seen only after it must have been written to PlayerPrefs or disk.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
    [Fact]
    public void Achievements_are_awarded_once_and_read_back_by_a_later_start()
    {
        // A second Setup must not add entries twice, which shows as the two lists keeping equal
        // counts.
        AchievementManager.Setup();
        AchievementManager.Setup();
        Assert.Equal(AchievementManager.achievements.Count, AchievementManager.achievementsSorted.Count);
        Assert.Equal(0, AchievementManager.CountAll());

        // Award is true only the first time for a known id; a repeat or an unknown id gives false.
        Assert.True(AchievementManager.Award("FIRST_GOLD"));
        Assert.False(AchievementManager.Award("FIRST_GOLD"));
        Assert.False(AchievementManager.Award("NO_SUCH_ID"));
        Assert.True(AchievementManager.Check("FIRST_GOLD") && AchievementManager.Awarded("FIRST_GOLD"));
        Assert.False(AchievementManager.Check("KILLS_00025") || AchievementManager.Awarded("NO_SUCH_ID"));
        Assert.Equal(("IRONHIDE", "KILL 25 ENEMY TROOPS"), (AchievementManager.GetName("FIRST_GOLD"), AchievementManager.GetDesc("KILLS_00025")));
        // For an unknown id both lookups fall back to the id itself.
        Assert.Equal(("NO_SUCH_ID", "NO_SUCH_ID"), (AchievementManager.GetName("NO_SUCH_ID"), AchievementManager.GetDesc("NO_SUCH_ID")));

        Restart();
        AchievementManager.Setup();
        Assert.Equal(1, AchievementManager.CountAll());
        Assert.True(AchievementManager.Awarded("FIRST_GOLD"));

        AchievementManager.ClearAll();
        Assert.Equal(0, AchievementManager.CountAll());
        // ClearAll writes the list back under "ache" in encrypted form; decrypted, it is
        // comma-separated id:value pairs, the first one now holding 0.
        Assert.Equal("BONUS_010:0,", fileIO.Decrypt(PlayerPrefs.GetString("ache")).Substring(0, 12));
    }

    [Fact]
    public void Hints_come_in_order_and_the_position_survives_a_restart()
    {
        HintManager.Load();
        Assert.StartsWith("WELCOME TO YOUR FIRST GAME.", HintManager.GetNextHint());
        Assert.StartsWith("YOU CAN ROTATE THE BOARD", HintManager.GetNextHint());

        // After three GetNextHint calls LastHint holds 3, so the counter is stored on each call
        // and a new start resumes at the third hint.
        Restart();
        HintManager.Load();
        Assert.StartsWith("DON'T WASTE", HintManager.GetNextHint());
        Assert.Equal(3, PlayerPrefs.GetInt("LastHint"));
        while (HintManager.lastHint < 11) HintManager.GetNextHint();
        // Eleven is the last position; past it an empty string comes back rather than wrapping
        // round.
        Assert.Equal(string.Empty, HintManager.GetNextHint());

        HintManager.Reset();
        Assert.Equal(0, PlayerPrefs.GetInt("LastHint"));
        Assert.StartsWith("WELCOME", HintManager.GetNextHint());
    }

    [Fact]
    public void Encryption_round_trips_and_bad_input_gives_empty()
    {
        // Non-ASCII letters check that the round trip keeps multi-byte characters intact.
        string text = "Zoë|Åsa|naïve|1|2";
        string sealedText = fileIO.Encrypt(text);
        Assert.NotEqual(text, sealedText);
        Assert.Equal(text, fileIO.Decrypt(sealedText));
        Assert.Equal(string.Empty, fileIO.Encrypt(string.Empty));
        Assert.Equal(string.Empty, fileIO.Decrypt(string.Empty));
        // Input that is not base64, or base64 too short or not in the expected form, gives an
        // empty string rather than an exception.
        Assert.Equal(string.Empty, fileIO.Decrypt("not base64!"));
        Assert.Equal(string.Empty, fileIO.Decrypt("QUJD"));
        Assert.Equal(string.Empty, fileIO.Decrypt("QUJDREVGR0hJSktMTU5PUA=="));
    }

    [Fact]
    public void A_saved_level_is_loaded_and_listed()
    {
        fileIO.SaveLevel("TestLevel", "{\"grid\":[1,2,3]}");
        // A name that already ends in .txt is not given a second extension: both files are listed
        // as one .txt name, and loading works with or without it.
        fileIO.SaveLevel("TestLevel2.txt", "second");

        Assert.Equal("{\"grid\":[1,2,3]}", fileIO.LoadLevel("TestLevel"));
        Assert.Equal("second", fileIO.LoadLevel("TestLevel2.txt"));
        Assert.Equal(string.Empty, fileIO.LoadLevel("NoSuchLevel"));
        fileIO.GetLevels();
        Assert.Contains("TestLevel.txt", fileIO.levelList.Select(f => f.Name));
        Assert.Contains("TestLevel2.txt", fileIO.levelList.Select(f => f.Name));
    }

    [Fact]
    public void Placeables_are_saved_loaded_and_deleted()
    {
        // SavePlaceable reports success, and the file on disk holds the text encrypted, as the
        // direct read and Decrypt at 719 show.
        Assert.True(fileIO.SavePlaceable("Tower", "tower data"));
        fileIO.SavePlaceable("Wall.txt", "wall data");
        Assert.Equal("tower data", fileIO.LoadPlaceable("Tower"));
        Assert.Equal("tower data", fileIO.Decrypt(File.ReadAllText(Application.dataPath + "/Resources/Placeable/Tower.txt")));

        fileIO.DeletePlaceable("Tower");
        // Deleting works with or without the extension, and loading afterwards gives an empty
        // string.
        fileIO.DeletePlaceable("Wall.txt");
        Assert.Equal(string.Empty, fileIO.LoadPlaceable("Tower"));
        Assert.Equal(string.Empty, fileIO.LoadPlaceable("Wall"));
    }

    [Fact]
    public void LoadWaves_falls_back_from_the_level_to_the_default_to_the_test_waves()
    {
        string waves = Application.dataPath + "/Resources/Waves/";
        File.WriteAllText(waves + "OwnLevel.txt", "own");
        File.WriteAllText(waves + "_Default_3.txt", "default 3");
        // The finally block removes the two written files so the Waves folder is as before for
        // other tests.
        try
        {
            Assert.Equal("own", fileIO.LoadWaves("OwnLevel", 3));
            Assert.Equal("default 3", fileIO.LoadWaves("Other", 3));
            // Lookup order: the level's own file, then _Default_ plus the number, then
            // _test_waves.txt. "Other" with 3 finds _Default_3; with 2 no default matches, so the
            // test waves come back.
            Assert.Equal(File.ReadAllText(waves + "_test_waves.txt"), fileIO.LoadWaves("Other", 2));
            Assert.Equal(2, new JsonFx.Json.JsonReader(fileIO.LoadWaves("Other", 2)).Deserialize<WaveDetails[]>().Length);

            GameManager.settings.opt_playMode = PlayModes.Mayhem;
            // In Mayhem mode the level's own file is passed over and _Mayhem_1.txt is read,
            // whatever the number.
            Assert.Equal(File.ReadAllText(waves + "_Mayhem_1.txt"), fileIO.LoadWaves("OwnLevel", 3));
        }
        finally
        {
            File.Delete(waves + "OwnLevel.txt");
            File.Delete(waves + "_Default_3.txt");
        }
    }
}
