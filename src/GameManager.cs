using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using JsonFx.Json;
using System.Text;

#if UNITY_EDITOR
    using UnityEditor;
#endif


//This script acts as a link to the world so also contains public game settings/options
//By making this public, there are some things that could be accessed by hackers to alter
//the game experience
public class GameManager : Photon.MonoBehaviour
{
    public enum State { Intro, Menu, PreLobby, GameSetup, LobbySkirmish, LobbyMayhem, None }
    static public GameManager.State GameState; 
	static public int m_playerid; 
	static public ConnectionDetails connectionDetails;


	
	
	//SETTINGS CAN NOW BE CHANGED IN EDITOR, BUT IN STARTUP, LOADED FROM PLAYERPREFS
    static public Settings settings = new Settings();
    static public GameModes GameMode = GameModes.Classic;

    static public string PlatformErrorMessage = string.Empty;

	static public int   platformID			= 0;
	static public string personalIdentifier	= "defaulthash"; // random hash string
	static public string playerCountryCode	= string.Empty;
	static public bool 	internetIssues		= false;

    static public float version = 1.12f;
    //Network Testing
    static public float networkVersion      = 1.12f;
    static public string versionName = string.Empty;
    static public string specialName = string.Empty;

    #region Player Settings

	static public bool      opt_dropFX				= true;
    static public bool      opt_dropFX_Active       = false;
    static public Quality   opt_quality             = Quality.GoodComputer;
    static public string    opt_imagePath           = string.Empty;
    static public string    opt_playername          = string.Empty;
	static private bool 	opt_soundfx				= true;
	static private bool 	opt_music				= true;
    static public string    opt_levelname           = string.Empty;
    static public string    opt_levelnameMP         = string.Empty;
    static public string    opt_levelnameMH         = string.Empty;
    static public int       opt_levelNumber         = 0;
    static public int       opt_levelNumberMP       = 0;
    static public int       opt_levelNumberMH       = 0;
    static public int       opt_resolution          = 0;
    static public int       opt_resolutionWidth     = 800;
    static public int       opt_resolutionHeight    = 600;
    static public bool      opt_resolutionFS        = false;
    static public bool      opt_cameraOrth          = false;
    
    static public bool      opt_firstLevel          = true;
    static public bool      opt_firstKill           = true;
    static public bool      opt_firstMultiplier     = true;
    static public bool      opt_firstLifeLost       = true;
    static public bool      opt_firstWaveDiff       = true;
    static public bool      opt_firstPlayerSpawn    = true;
    static public bool      opt_firstPurchase       = true;

	static public Speed 	opt_mouseSpeed			= Speed.Normal;
    static public GameModes opt_gameMode            = GameModes.Classic;
    static public PlayModes opt_playMode            = PlayModes.Defense;
	static public Versus 	opt_versus				= Versus.Computer;
	static public SkinPacks opt_skinpack			= SkinPacks.BlueRed;
	static public VisualFeatures opt_visuals		= VisualFeatures.Normal;
    static public Difficulty opt_difficulty         = Difficulty.Chicken;
    static public bool opt_invertScroll             = false;
    static public bool opt_autoScore                = false;
    

    static public int       firstEnemyIndex            = -1;

    static public bool optionsReset = false;

    static public bool isIpadRetina                 = false;

    static public Texture2D opt_photo = null;

    #endregion

    static public bool SteamAvailable               = true;
    static public int disconnectTimes               = 0;
    static public int skirmishRank                  = 0;
    static public int mayhemRank                    = 0;

	static public int disconnectScore				= 0;
	static public int stat_multiplier5				= 0;
	static public int stat_multiplier10				= 0;
	static public int stat_kills					= 0;
	static public int stat_bought					= 0;
	static public int stat_earned					= 0;
	static public int lastNews						= 0;
	static public bool allLoaded					= false;

    static public bool pausing = false;

	static public int[] score = new int[2] {0, 0};
    static public int lastLevel = 0;                    //check if restarting the same level - if so keep all buildings up to first wave
    static public int highestMultiplier = 1;

    static public string testStartResources = "35";
    static public string networkPassword           = string.Empty;
   	static public bool joiningPrivateRoom = false;
	static public bool joiningPrivateRoomFailed = false;   
	static public float joiningPrivateRoomFailedTimer = 0f;

    static public string testlevel = string.Empty;
    //START USER GAME PLAY OPTIONS

    #region IAP / FREE / PAID / FIRSTTIME POP UP
    static public bool show_firstLevel = false;
    static public bool show_firstKill = false;
    static public bool show_firstWaveDiff = false;
    static public bool show_firstMultiplier = false;
    static public bool show_firstLifeLost = false;
    static public bool show_firstPlayerSpawn = false;
    static public bool show_firstPurchase = false;
    static public bool show_firstInfo = false;
    static public bool show_firstMayhem = false;
    static public bool show_firstTeams = false;
    static public bool show_firstTeamBalance = false;

	static public bool 	IAP_PlayOtherTeam		= true; //Local Player as Blue
	static public bool 	IAP_GameModesPack		= false; //Skirmish Mode (was Invasio / Times Enemy)
	static public bool 	IAP_GameOptionsPack		= false; //Ability to play the original Invasio game
	static public bool 	IAP_MultiplayerPack		= false; //Allow multiplayer
	static public bool 	IAP_SkinPack			= true; //Allow other skins
	static public bool 	IAP_Visuals				= true; //Allow opp options
    #endregion

    //POSITIONS OF MENU BUTTONS THAT OPEN CURTAIN
    static public float midPosition = 0f;
    static public float boxAmount = 0f;
    static public float divAmount = 0f;
    static public float bottomAmount = 0f;
    static public float topAmount = 0f;
    static public float bottomClosed = 0f;
    static public float topClosed = 0f;
    static public float topY = 0f;
    static public float bottomY = 0f;

    static public SortedDictionary<int,ConnectionDetails> preConnectionList = new SortedDictionary<int, ConnectionDetails>();
    static public Dictionary<int,ConnectionDetails> connectionList = new Dictionary<int,ConnectionDetails>();


    #region Web Access

    private static string p_WebAuthPath = "http://www.gameserver.example/spherical/harmonics.php";

    public static string DataConnectionString() { return p_WebAuthPath;  }

    #endregion

    #region FPS Counter

    static     private float  p_updateInterval     = 0.5f;
    static     private float  p_accum              = 0.0f; // FPS accumulated over the interval
    static     private int    p_frames             = 0; // Frames drawn over the interval
    static     private float  p_timeleft           = 0.0f; // Left time for current interval

    static public int p_fps						= 0;
    static public int p_fpsAvg					= 0;
	static public int p_fpsAccum				= 0;
    static public int p_counter                 = 0;

    //===================================================================================
    public static void fpsStart()
    {
        p_timeleft = p_updateInterval;
    }

	//===================================================================================
	public static void fpsCounter()
	{
        p_timeleft -= Time.deltaTime; // Decrease right timer of the update interval
        p_accum += Time.timeScale / Time.deltaTime; // Accumulate FPS
        p_frames++; // Frame counter	
        if (p_timeleft <= 0) // Interval ended - update GUI text and start new interval
        {
            p_fps = (int)Mathf.Clamp(p_accum / p_frames,0, 600); 				
            p_timeleft = p_updateInterval; // New interval 				
            p_accum = 0; // Reset your cumulative FPS 				
            p_frames = 0; // Reset your frame count
            p_counter++;
            p_fpsAccum += p_fps;
            p_fpsAvg = p_fpsAccum / p_counter;
        }	
	}
    #endregion

    #region System Details
    //===================================================================================
    public static string GetOSVersion()
    {
        return SystemInfo.operatingSystem;
    }

    
    //===================================================================================
    public static bool CanIAP()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer) { return true; }
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            string[] winSplit = SystemInfo.operatingSystem.Split(' ');
            string[] winVer = winSplit[winSplit.Length - 1].Split('.');
            if ( Convert.ToInt32(winVer[1])>= 7 || Convert.ToInt32(winVer[0])>10) { return true; }
            else { return false; }
        }

        return false;
    }

    #endregion

    #region Game Settings
    //===================================================================================
    public static void ResetGameSettings()
    {
        for (int x = 0; x < score.Length; x++) { score[x] = 0; }
        GameManager.pausing = false;
        Time.timeScale = 1f;
        //Alert to fire off scene change (in GUIHandler) based on GameState
        GameState = GameManager.State.Intro;
    }

    //===================================================================================
    public static bool canSFX()
    {
        return GameManager.settings.opt_soundfx;
    }

    //===================================================================================
    public static bool canMUSIC()
    {
        return GameManager.settings.opt_music;
    }

    //===================================================================================
    public static void SetSFX(bool state)
    {
        GameManager.settings.opt_soundfx = state;
    }

    //===================================================================================
    public static void SetMUSIC(bool state)
    {
        GameManager.settings.opt_music = state;
    }

	#endregion

    #region Load and Save

	//===================================================================================
	public static bool LoadSettings()
	{
        if (SystemInfo.graphicsDeviceName.ToUpper().Contains("GMA") &&
            SystemInfo.graphicsDeviceName.Contains("9") &&
            SystemInfo.graphicsDeviceVendor.ToLower().Contains("intel"))
        {
            PlatformErrorMessage = "SORRY THERE IS A PROBLEM\nTHIS GAME DOES NOT SUPPORT INTEL GMA 9XX SERIES GRAPHICS CARDS";
        }

        //Default Platform
        platformID                         = 2;

        #region Switch over from gamesettings -> settings

        //Check to see if old player prefs still exist
        if (!PlayerPrefs.HasKey("GameSettingsSwapped"))
        {
            LoadStats();
		    lastNews = PlayerPrefs.GetInt("LastNews", 0);
            
            string[] gameSettings       = null;

		    #if UNITY_EDITOR
		    bool useFile                = false;
		    #else
                bool useFile                = false;
		    #endif

            if(!useFile) { gameSettings	= fileIO.Decrypt(PlayerPrefs.GetString("GameSettings", string.Empty)).Split('|'); }

            if (gameSettings.Length == 29)
            {
                #region Success load of preferences

                personalIdentifier                  = gameSettings[0];

                playerCountryCode                   = gameSettings[1];

                opt_music                           = (Convert.ToInt32(gameSettings[2]) == 0) ? false : true;

                opt_soundfx                         = (Convert.ToInt32(gameSettings[3]) == 0) ? false : true;

				opt_playername                      = gameSettings[4];

                opt_levelname                       = gameSettings[5];
                opt_levelnameMP                     = gameSettings[6];
                opt_levelnameMH                     = gameSettings[7];
                opt_levelNumber                     = Convert.ToInt32(gameSettings[8]);
                opt_levelNumberMP                   = Convert.ToInt32(gameSettings[9]);
                opt_levelNumberMH                   = Convert.ToInt32(gameSettings[10]);

				opt_quality							= (Quality)Convert.ToInt32(gameSettings[11]);
                opt_difficulty                      = (Difficulty)Convert.ToInt32(gameSettings[12]);

                opt_playMode                       = (PlayModes)Convert.ToInt32(gameSettings[13]);
                opt_versus                          = (Versus)Convert.ToInt32(gameSettings[14]);
                opt_skinpack                        = (SkinPacks)Convert.ToInt32(gameSettings[15]);
				opt_visuals							= (VisualFeatures)Convert.ToInt32(gameSettings[16]);

                opt_resolution                      = Convert.ToInt32(gameSettings[17]);
                opt_resolutionWidth                 = Convert.ToInt32(gameSettings[18]);
                opt_resolutionHeight                = Convert.ToInt32(gameSettings[19]);
                opt_resolutionFS                    = (Convert.ToInt32(gameSettings[20]) == 0) ? false : true;

				opt_gameMode						= (GameModes)Convert.ToInt32(gameSettings[21]);
                opt_cameraOrth                      = (gameSettings[22] == "1");
                firstEnemyIndex                     = Convert.ToInt32(gameSettings[23]);

                opt_imagePath                       = gameSettings[24];

                opt_mouseSpeed                      = (Speed)Convert.ToInt32(gameSettings[25]);
                opt_invertScroll                    = (gameSettings[26] == "1");
                opt_autoScore                       = (gameSettings[27] == "1");
                opt_dropFX                          = (gameSettings[28] == "1");

                #endregion
            }
            else
            {
                #region Failed Load - So Create Default

                PlayerPrefs.DeleteKey("GameSettings");
                D.Log("Corrupt or missing game settings file, creating defaults...");
                personalIdentifier = "*";
                playerCountryCode = "*";
				opt_playername                      = string.Empty;
                opt_difficulty                      = Difficulty.Chicken;
                opt_quality                         = Quality.GoodComputer;
                opt_levelname                       = string.Empty;
                opt_levelnameMP                     = string.Empty;
                opt_levelnameMH                     = string.Empty;
                opt_levelNumber                     = 0;
                opt_levelNumberMP                   = 0;
                opt_levelNumberMH                   = 0;
				opt_music							= true;
				opt_soundfx							= true;
				opt_versus							= Versus.Computer;
				opt_skinpack						= SkinPacks.BlueRed;
				opt_visuals							= VisualFeatures.Normal;

                opt_playMode                       = PlayModes.Defense;
				opt_gameMode						= GameModes.Classic;

                opt_resolution                      = 0;
                opt_resolutionWidth                 = 800;
                opt_resolutionHeight                = 600;
                opt_resolutionFS                    = false;
                opt_cameraOrth                      = false;
                opt_invertScroll                    = false;
                opt_autoScore                       = false;
                opt_dropFX                          = true;
                firstEnemyIndex                     = -1;

                opt_imagePath                       = string.Empty;

                opt_mouseSpeed                      = Speed.Normal;
                optionsReset                        = true;
                #endregion
            }

            if (!useFile) { gameSettings = fileIO.Decrypt(PlayerPrefs.GetString("FirstTimeSettings", string.Empty)).Split('|'); }

            if (gameSettings.Length == 7)
            {
                #region Successfully loaded
                opt_firstLevel                      = gameSettings[0] == "1";
                opt_firstKill                       = gameSettings[1] == "1";
                opt_firstMultiplier                 = gameSettings[2] == "1";
                opt_firstLifeLost                   = gameSettings[3] == "1";
                opt_firstPlayerSpawn                = gameSettings[4] == "1";
                opt_firstPurchase                   = gameSettings[5] == "1";
                opt_firstWaveDiff                   = gameSettings[6] == "1";
                #endregion
            }
            else
            {
                #region Failed Load - So Create Default
                opt_firstLevel                      = true;
                opt_firstKill                       = true;
                opt_firstMultiplier                 = true;
                opt_firstLifeLost                   = true;
                opt_firstPlayerSpawn                = true;
                opt_firstPurchase                   = true;
                opt_firstWaveDiff                   = true;
                #endregion
            }
        
            personalIdentifier						= SystemInfo.deviceUniqueIdentifier;

			QualitySettings.SetQualityLevel((int)opt_quality, false);
		    
			firstEnemyIndex = -1;

            //Add to ensure resolutions not too small
            if (opt_resolutionWidth < 1024 || opt_resolutionHeight < 640)
            {
                #region Error Check Resolution

                if (GameManager.settings.opt_set60hz)
                {
                    Screen.SetResolution(1024, 640, opt_resolutionFS, 60);
                }
                else
                {
                    Screen.SetResolution(1024, 640, opt_resolutionFS);
                }

                #endregion
            }
            else
            {
                #region No Error
                if (GameManager.settings.opt_set60hz)
                {
                    Screen.SetResolution(opt_resolutionWidth, opt_resolutionHeight, opt_resolutionFS, 60);
                }
                else
                {
                    Screen.SetResolution(opt_resolutionWidth, opt_resolutionHeight, opt_resolutionFS);
                }
                #endregion
            }

            D.Log("Copying over old GameSettings to NEW Settings system");
            GameManager.settings.lastNews = lastNews;
            GameManager.settings.opt_autoScore = opt_autoScore;
            GameManager.settings.opt_cameraOrth = opt_cameraOrth;
            GameManager.settings.opt_difficulty = opt_difficulty;
            GameManager.settings.opt_dropFX = opt_dropFX;
            GameManager.settings.opt_firstKill = opt_firstKill;
            GameManager.settings.opt_firstLevel = opt_firstLevel;
            GameManager.settings.opt_firstLifeLost = opt_firstLifeLost;
            GameManager.settings.opt_firstMultiplier = opt_firstMultiplier;
            GameManager.settings.opt_firstPlayerSpawn = opt_firstPlayerSpawn;
            GameManager.settings.opt_firstPurchase = opt_firstPurchase;
            GameManager.settings.opt_firstWaveDiff = opt_firstWaveDiff;
            GameManager.settings.opt_gameMode = opt_gameMode;
            GameManager.settings.opt_imagePath = opt_imagePath;
            GameManager.settings.opt_invertScroll = opt_invertScroll;
            GameManager.settings.opt_levelname = opt_levelname;
            GameManager.settings.opt_levelnameMH = opt_levelnameMH;
            GameManager.settings.opt_levelnameMP = opt_levelnameMP;
            GameManager.settings.opt_levelNumber = opt_levelNumber;
            GameManager.settings.opt_levelNumberMH = opt_levelNumberMH;
            GameManager.settings.opt_levelNumberMP = opt_levelNumberMP;
            GameManager.settings.opt_mouseSpeed = opt_mouseSpeed;
            GameManager.settings.opt_music = opt_music;
            GameManager.settings.opt_playername = opt_playername;
            GameManager.settings.opt_playMode = opt_playMode;
            GameManager.settings.opt_quality = opt_quality;
            GameManager.settings.opt_resolution = opt_resolution;
            GameManager.settings.opt_resolutionFS = opt_resolutionFS;
            GameManager.settings.opt_resolutionHeight = opt_resolutionHeight;
            GameManager.settings.opt_resolutionWidth = opt_resolutionWidth;
            GameManager.settings.opt_skinpack = opt_skinpack;
            GameManager.settings.opt_soundfx = opt_soundfx;
            GameManager.settings.opt_versus = opt_versus;
            GameManager.settings.opt_visuals = opt_visuals;
            GameManager.settings.stat_bought = stat_bought;
            GameManager.settings.stat_earned = stat_earned;
            GameManager.settings.stat_kills = stat_kills;
            GameManager.settings.stat_multiplier10 = stat_multiplier10;
            GameManager.settings.stat_multiplier5 = stat_multiplier5;
            GameManager.settings.playerCountryCode = playerCountryCode;
            GameManager.settings.opt_numNetworkPlayers = 4;
            GameManager.settings.opt_networkFillAI = true;

            SaveSettings();

            Debug.Log("Deleting old GameSettings File");
            PlayerPrefs.SetInt("GameSettingsSwapped", 0);
            PlayerPrefs.Save();
        }
        else
        {
            //Read direct from new settings (save to this, not gamesettings anymore)
            D.Log("No Old Settings Found, Loading New Settings! - Congrats!");
            string settingData = string.Empty;
            #if UNITY_EDITOR
                Boolean useFile = false;
            #else
                Boolean useFile = false;
            #endif
            if(!useFile) { settingData = fileIO.Decrypt(PlayerPrefs.GetString("Settings", string.Empty)); }

            //Wasn't loading and reading old settings fully so added sanity check
            if(settingData.Contains("opt_playername"))
            {
                settings = new JsonReader(settingData).Deserialize<Settings>();
                D.Log("New Settings Loaded");
            }
            else
            {
                settingData = fileIO.Decrypt(PlayerPrefs.GetString("Settings", string.Empty));
                if(settingData.Contains("opt_playername"))
                {
                    settings = new JsonReader(settingData).Deserialize<Settings>();
                }
                else
                {
                    Debug.Log("New Settings Data Corrupt, Resetting!");
                }
            }

            personalIdentifier = SystemInfo.deviceUniqueIdentifier;

            QualitySettings.SetQualityLevel((int)settings.opt_quality, false);
		    
		    firstEnemyIndex = -1;

            //Add to ensure resolutions not too small
            if (settings.opt_resolutionWidth < 1024 || settings.opt_resolutionHeight < 640  || Screen.width < 1024 || Screen.height < 640)
            {
                #region Error Check Resolution

                if (GameManager.settings.opt_set60hz)
                {
                    Screen.SetResolution(1024, 640, settings.opt_resolutionFS, 60);
                }
                else
                {
                    Screen.SetResolution(1024, 640, settings.opt_resolutionFS);
                }

                #endregion
            }
            else
            {
                #region No Error

                if (GameManager.settings.opt_set60hz)
                {
                    Screen.SetResolution(settings.opt_resolutionWidth, settings.opt_resolutionHeight, settings.opt_resolutionFS, 60);
                }
                else
                {
                    Screen.SetResolution(settings.opt_resolutionWidth, settings.opt_resolutionHeight, settings.opt_resolutionFS);
                }

                #endregion
            }
        }

        #endregion

        if (settings.opt_teams) { settings.opt_numMayhemWaves = Mathf.Clamp(settings.opt_numMayhemWaves, 0, 1); }
        else { settings.opt_numMayhemWaves = Mathf.Clamp(settings.opt_numMayhemWaves, 0, 4); }

        settings.opt_numSkirmishWaves = Mathf.Clamp(settings.opt_numSkirmishWaves, 0, 4);

		return true;
	}

    public static void SaveSettings()
	{
        //Save to New Settings JSON
        var sb = new StringBuilder();
		new JsonWriter(sb).Write(settings);
		string settingData = fileIO.Encrypt(sb.ToString());
		PlayerPrefs.SetString("Settings", settingData);
		PlayerPrefs.Save();
	}
    
	//===================================================================================
	public static bool LoadStats()
	{
		string[] gameStats = null;

		#if UNITY_EDITOR
		    bool useFile = false;
		#else
		    bool useFile = false;
		#endif

        if(!useFile)
		{
			gameStats		= fileIO.Decrypt(PlayerPrefs.GetString("GameStats", string.Empty)).Split('|');
		}
		
		if (gameStats.Length == 5)
		{							
			stat_multiplier5				= Convert.ToInt32(gameStats[0]);
			stat_multiplier10				= Convert.ToInt32(gameStats[1]);
			stat_kills						= Convert.ToInt32(gameStats[2]);
			stat_bought						= Convert.ToInt32(gameStats[3]);
			stat_earned						= Convert.ToInt32(gameStats[4]);
		} 
		else
		{
            #region Load Failed
			PlayerPrefs.DeleteKey("GameStats");
            D.Log("Corrupt or missing game stats file, creating defaults...");

            stat_multiplier5            	= 0;
			stat_multiplier10				= 0;
			stat_kills						= 0;
			stat_bought						= 0;
			stat_earned						= 0;
            #endregion
		}
		
		return true;
	}

    #endregion

    #region Game Name Check

    static List<string> BadWords = new List<string>();
    static void LoadBadWords()
    {
        BadWords.Add("CUNT");
        BadWords.Add("FUCK");
        BadWords.Add("SHIT");
        BadWords.Add("ARSE");
        BadWords.Add("DICK");
        BadWords.Add("ANONYMOUS");
    }

    //Really crude but only way with PC version as no filtering or profanity double crude since xbox version
    static public bool CheckName()
    {
        if (settings.opt_playername == string.Empty) { return false; }
        if (BadWords.Count == 0) { LoadBadWords(); }
        if (BadWords.Contains(settings.opt_playername.ToUpper())) { return false; }
        bool returnVal = true;
        foreach (string swear in BadWords)
        {
            if (settings.opt_playername.ToUpper().EndsWith(swear)) { returnVal = false; }
            if (settings.opt_playername.ToUpper().StartsWith(swear)) { returnVal = false; }
        }
        return returnVal;
    }
    #endregion
}

public class NewsItem
{
    public string newsDate;
    //1-VERSION, 2-DISCOUNT (Send Currency format per platform, 3-Lose, 4-Action
    public string newsItem;
    public int newsLength                   = 0;
    public int newsID                       = 0;     		//Different for discount, alert and version
}

public class WaveDetails
{
    public int waveNumber;
    public float waveCountdown;
    public float waveSpawnTime;
    public int waveDifficulty;
    public List<WaveAgents> waveAgents;
}

public class WaveAgents
{
    public int spawner;
    public int[] agents;
}

public class Placement
{
    public string name;
    public int id;
    public Vector3 pos;             //vector3
    public int cellid = 0;          //ref grid cell
    public float[] distance;        //distances
    public float[] height;          //heights
}

public class ChatItem
{
    public PhotonPlayer playerID;
    public string name;
    public int rows;
    public string message;
    public Color color;
}
