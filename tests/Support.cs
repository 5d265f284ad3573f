using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game keeps static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts as a fresh start of the program, with empty prefs.</summary>
public abstract class GameTest
{
    protected GameTest()
    {
        PlayerPrefs.DeleteAll();
        Restart();
    }

    /// <summary>A restart of the program: the prefs file stays, all else starts anew.</summary>
    protected static void Restart()
    {
        Engine.Reset();
        PhotonServer.Reset();
        Application.targetFrameRate = -1;
        Application.platform = RuntimePlatform.LinuxPlayer;
        GameManager.settings = new Settings();
        GameManager.GameState = GameManager.State.Intro;
        GameManager.preConnectionList.Clear();
        GameManager.connectionList.Clear();
        GameManager.connectionDetails = null;
        GameManager.joiningPrivateRoomFailed = false;
        GameManager.internetIssues = false;
        Static<List<string>>(typeof(HintManager), "hints").Clear();
        Static<List<string>>(typeof(AchievementManager), "achievementsSorted").Clear();
        foreach (string table in new[] { "achievements", "achievementName", "achievementDesc" })
            Static<Hashtable>(typeof(AchievementManager), table).Clear();
        typeof(AchievementManager).GetField("doneSetup", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
    }

    private static T Static<T>(System.Type type, string name)
    {
        return (T)type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
    }

    /// <summary>The boot scene's object after the engine has called its Awake.</summary>
    protected static _NetworkManager Start()
    {
        _NetworkManager manager = Scene.Build();
        manager.SendMessage("Awake");
        return manager;
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }
}
