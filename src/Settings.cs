/*
 * Holds the player's name, options, first-time flags, online lobby choices and running stats as
 * plain public fields with starting values. Only fields are used, so the whole object round-trips
 * through a serializer that includes fields, as the JsonFx reader and writer here do by setting
 * IncludeFields.
 */
using System;

/// <summary>
/// The player's settings, options and stats, kept as JSON under "Settings" by GameManager.
/// Defaults are those of the matching GameManager statics.
/// </summary>
[Serializable]
public class Settings
{
    public string playerCountryCode = string.Empty;
    public int lastNews = 0;

    public string opt_playername = string.Empty;
    public bool opt_soundfx = true;
    public bool opt_music = true;
    public bool opt_set60hz = false;
    /// <summary>
    /// With the serializer options in use and no enum converter, these enum fields are written as
    /// their numbers, so reordering an enum's members changes what a saved value reads back as.
    /// </summary>
    public Quality opt_quality = Quality.GoodComputer;
    public Difficulty opt_difficulty = Difficulty.Chicken;
    public GameModes opt_gameMode = GameModes.Classic;
    public PlayModes opt_playMode = PlayModes.Defense;
    public Versus opt_versus = Versus.Computer;
    public SkinPacks opt_skinpack = SkinPacks.BlueRed;
    public VisualFeatures opt_visuals = VisualFeatures.Normal;
    public Speed opt_mouseSpeed = Speed.Normal;
    public string opt_imagePath = string.Empty;
    public string opt_levelname = string.Empty;
    public string opt_levelnameMP = string.Empty;
    public string opt_levelnameMH = string.Empty;
    public int opt_levelNumber = 0;
    public int opt_levelNumberMP = 0;
    public int opt_levelNumberMH = 0;
    public int opt_resolution = 0;
    public int opt_resolutionWidth = 800;
    public int opt_resolutionHeight = 600;
    public bool opt_resolutionFS = false;
    public bool opt_cameraOrth = false;
    public bool opt_invertScroll = false;
    public bool opt_autoScore = false;
    public bool opt_dropFX = true;

    public bool opt_firstLevel = true;
    public bool opt_firstKill = true;
    public bool opt_firstMultiplier = true;
    public bool opt_firstLifeLost = true;
    public bool opt_firstWaveDiff = true;
    public bool opt_firstPlayerSpawn = true;
    public bool opt_firstPurchase = true;

    /// <summary>
    /// The Mayhem lobby reports this default of 4 as its numPlayers, and a joined room's numPlayers
    /// value is copied back here.
    /// </summary>
    public int opt_numNetworkPlayers = 4;
    public bool opt_networkFillAI = true;
    public bool opt_teams = false;
    public int opt_numMayhemWaves = 0;
    public int opt_numSkirmishWaves = 0;
    /// <summary>
    /// An index into the boot object's ten unitColorSwatches; the network tests set 3 and the own
    /// lobby entry takes the yellow swatch.
    /// </summary>
    public int opt_colorMan1 = 0;
    public int opt_textureMan1 = 0;

    public int stat_multiplier5 = 0;
    public int stat_multiplier10 = 0;
    public int stat_kills = 0;
    public int stat_bought = 0;
    public int stat_earned = 0;
}
