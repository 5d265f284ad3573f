/*
 * Checks how GameManager loads, migrates, checks and saves player settings through PlayerPrefs,
 * along with a few helpers around it. Each test starts from empty prefs and fresh static state.
 * LoadAgain stands for a later program start, where the prefs kept by Restart are read back by
 * LoadSettings. Stored strings go through fileIO.Encrypt first, and the asserts compare the
 * settings object, engine state such as Screen and QualitySettings, and which prefs keys exist
 * afterwards.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>
    /// Order matters here: Restart replaces GameManager.settings with a new Settings first, so any
    /// value asserted afterwards can only have come back from the prefs.
    /// </summary>
    private static void LoadAgain()
    {
        Restart();
        GameManager.LoadSettings();
    }

    [Fact]
    public void First_start_moves_the_legacy_prefs_into_the_new_settings()
    {
        // The legacy record is a pipe-separated list, and the asserts below pick fields out of it,
        // such as ZED as name, GB as country and 1280 by 800 as resolution.
        PlayerPrefs.SetString("GameSettings", fileIO.Encrypt("id|GB|0|1|ZED|l1|l2|l3|1|2|3|2|0|2|1|0|0|4|1280|800|1|0|1|5|img|0|1|0|1"));
        PlayerPrefs.SetString("FirstTimeSettings", fileIO.Encrypt("0|1|0|1|0|1|0"));
        PlayerPrefs.SetString("GameStats", fileIO.Encrypt("1|2|3|4|5"));
        // LastNews is a plain int pref, not encrypted, and is expected to end up in
        // settings.lastNews as 7.
        PlayerPrefs.SetInt("LastNews", 7);

        GameManager.LoadSettings();

        Settings s = GameManager.settings;
        Assert.Equal(("ZED", "GB", "l2", 3, PlayModes.Mayhem, Versus.Human), (s.opt_playername, s.playerCountryCode, s.opt_levelnameMP, s.opt_levelNumberMH, s.opt_playMode, s.opt_versus));
        Assert.Equal((false, true, 1280, 800, true, "img"), (s.opt_music, s.opt_soundfx, s.opt_resolutionWidth, s.opt_resolutionHeight, s.opt_resolutionFS, s.opt_imagePath));
        Assert.Equal((false, true, false, true), (s.opt_firstLevel, s.opt_firstKill, s.opt_firstMultiplier, s.opt_firstLifeLost));
        Assert.Equal((1, 5, 7, 4, true), (s.stat_multiplier5, s.stat_earned, s.lastNews, s.opt_numNetworkPlayers, s.opt_networkFillAI));
        // LoadSettings also applies the migrated values to the engine, giving quality level 2 and
        // a 1280 by 800 screen.
        Assert.Equal((2, 1280, 800), (QualitySettings.GetQualityLevel(), Screen.width, Screen.height));
        // After migration the swapped marker exists and the same values are stored again as JSON
        // under Settings.
        Assert.True(PlayerPrefs.HasKey("GameSettingsSwapped"));
        Assert.Contains("\"opt_playername\":\"ZED\"", fileIO.Decrypt(PlayerPrefs.GetString("Settings")));
    }

    [Fact]
    public void Corrupt_legacy_prefs_give_the_defaults()
    {
        // This value is not passed through Encrypt, and the stats record has two fields rather
        // than the five used elsewhere.
        PlayerPrefs.SetString("GameSettings", "not|a|save");
        PlayerPrefs.SetString("GameStats", fileIO.Encrypt("1|2"));

        GameManager.LoadSettings();

        // A failed migration deletes both legacy keys, sets optionsReset and falls back to
        // defaults: empty name, * as country, music and the first-level hint on, no kills and a
        // 1024 by 640 screen.
        Assert.False(PlayerPrefs.HasKey("GameSettings"));
        Assert.False(PlayerPrefs.HasKey("GameStats"));
        Assert.True(GameManager.optionsReset);
        Assert.Equal((string.Empty, "*", true, true, 0), (GameManager.settings.opt_playername, GameManager.settings.playerCountryCode, GameManager.settings.opt_music, GameManager.settings.opt_firstLevel, GameManager.settings.stat_kills));
        Assert.Equal((1024, 640), (Screen.width, Screen.height));
        Assert.True(PlayerPrefs.HasKey("Settings"));
    }

    [Fact]
    public void A_later_start_reads_back_what_was_saved()
    {
        GameManager.LoadSettings();
        GameManager.settings.opt_playername = "ZED";
        GameManager.settings.opt_resolutionWidth = 1600;
        GameManager.settings.opt_resolutionHeight = 900;
        // Quality is an enum cast from 4, and the reloaded engine quality level must match that
        // number.
        GameManager.settings.opt_quality = (Quality)4;
        GameManager.SaveSettings();

        LoadAgain();

        Assert.Equal("ZED", GameManager.settings.opt_playername);
        Assert.Equal((1600, 900, 4), (Screen.width, Screen.height, QualitySettings.GetQualityLevel()));
    }

    [Fact]
    public void Corrupt_settings_leave_the_defaults()
    {
        // With the marker set and stored JSON that has none of the known fields, the name set in
        // memory is expected to survive LoadSettings unchanged.
        PlayerPrefs.SetInt("GameSettingsSwapped", 0);
        PlayerPrefs.SetString("Settings", fileIO.Encrypt("{\"broken\":1}"));
        GameManager.settings.opt_playername = "ZED";

        GameManager.LoadSettings();

        Assert.Equal("ZED", GameManager.settings.opt_playername);
    }

    [Fact]
    public void Wave_counts_are_clamped_and_a_small_resolution_is_raised()
    {
        GameManager.LoadSettings();
        // With teams on, loading forces Mayhem waves to 1 and caps Skirmish waves at 4, so 3
        // becomes 1 and 9 becomes 4.
        GameManager.settings.opt_teams = true;
        GameManager.settings.opt_numMayhemWaves = 3;
        GameManager.settings.opt_numSkirmishWaves = 9;
        GameManager.settings.opt_resolutionWidth = 1920;
        // A height of 600 counts as too small, and both dimensions are then replaced by the 1024
        // by 640 default, including the 1920 width.
        GameManager.settings.opt_resolutionHeight = 600;
        GameManager.SaveSettings();
        LoadAgain();
        Assert.Equal((1, 4), (GameManager.settings.opt_numMayhemWaves, GameManager.settings.opt_numSkirmishWaves));
        Assert.Equal((1024, 640), (Screen.width, Screen.height));

        // Without teams the Mayhem cap is 4, so 9 is read back as 4.
        GameManager.settings.opt_teams = false;
        GameManager.settings.opt_numMayhemWaves = 9;
        GameManager.SaveSettings();
        LoadAgain();
        Assert.Equal(4, GameManager.settings.opt_numMayhemWaves);
    }

    [Fact]
    public void LoadStats_reads_five_numbers()
    {
        // LoadStats fills GameManager's own static counters in the order multiplier5,
        // multiplier10, kills, bought, earned, which are separate from the settings object.
        PlayerPrefs.SetString("GameStats", fileIO.Encrypt("1|2|3|4|5"));
        GameManager.LoadStats();
        Assert.Equal((1, 2, 3, 4, 5), (GameManager.stat_multiplier5, GameManager.stat_multiplier10, GameManager.stat_kills, GameManager.stat_bought, GameManager.stat_earned));
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("anonymous", false)]
    [InlineData("ShitHead", false)]
    [InlineData("BigDick", false)]
    [InlineData("Scunthorpe", true)]
    public void CheckName_refuses_empty_and_listed_words(string name, bool allowed)
    {
        // Empty, anonymous and the listed words are expected to return false, while Scunthorpe is
        // expected to return true.
        GameManager.settings.opt_playername = name;
        Assert.Equal(allowed, GameManager.CheckName());
    }

    [Fact]
    public void Sound_and_music_switches_are_kept_by_SaveSettings()
    {
        GameManager.LoadSettings();
        // The switches take effect at once through canSFX and canMUSIC, and SaveSettings must
        // store them so that both stay off after a restart.
        GameManager.SetSFX(false);
        GameManager.SetMUSIC(false);
        Assert.False(GameManager.canSFX() || GameManager.canMUSIC());
        GameManager.SaveSettings();

        LoadAgain();

        Assert.False(GameManager.canSFX());
        Assert.False(GameManager.canMUSIC());
        GameManager.SetMUSIC(true);
        Assert.True(GameManager.canMUSIC());
    }

    [Fact]
    public void ResetGameSettings_starts_a_new_game()
    {
        // Puts the game into a mid-play state that ResetGameSettings must undo: a score, a pause
        // and a stopped clock.
        GameManager.score[1] = 50;
        GameManager.pausing = true;
        Time.timeScale = 0;

        GameManager.ResetGameSettings();

        // Both score slots return to zero, the pause is lifted, time runs at normal speed and the
        // state goes back to Intro.
        Assert.Equal(new[] { 0, 0 }, GameManager.score);
        Assert.False(GameManager.pausing);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GameManager.State.Intro, GameManager.GameState);
    }

    [Fact]
    public void FpsCounter_measures_frames_over_each_interval()
    {
        Application.targetFrameRate = 60;
        // A time scale of 10 shortens the wait in game time, and since p_counter changes only when
        // an interval ends, the loop stops once the first measurement is made.
        Time.timeScale = 10;
        GameManager.fpsStart();
        int counter = GameManager.p_counter;
        while (GameManager.p_counter == counter) { Engine.Frame(); GameManager.fpsCounter(); }

        // The range is wide around the 60-frame target, and after a single interval the average
        // equals that one reading.
        Assert.InRange(GameManager.p_fps, 10, 70);
        Assert.Equal(GameManager.p_fps, GameManager.p_fpsAvg);
    }

    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, "iPhone OS 6.0", true)]
    [InlineData(RuntimePlatform.OSXPlayer, "Mac OS X 10.7.5", true)]
    [InlineData(RuntimePlatform.OSXEditor, "Mac OS X 10.6.8", false)]
    [InlineData(RuntimePlatform.OSXPlayer, "Mac OS X 11.2", true)]
    [InlineData(RuntimePlatform.WindowsPlayer, "Windows 7 6.1", false)]
    public void CanIAP_by_platform_and_OS_version(RuntimePlatform platform, string os, bool expected)
    {
        // GetOSVersion returns the operatingSystem string as set. CanIAP is true on iPhone and in
        // the macOS player at 10.7.5 or 11.2, and false in the macOS editor and on Windows.
        SystemInfo.operatingSystem = os;
        Application.platform = platform;
        Assert.Equal(os, GameManager.GetOSVersion());
        Assert.Equal(expected, GameManager.CanIAP());
    }
}
