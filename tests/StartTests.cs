/*
 * Boots the game through the boot scene's Awake and checks the global setup it performs. It then
 * runs frames at ten times speed until a level loads, checking that the splash stays opaque for
 * two seconds and has fully faded when the menu loads after at least three.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void Awake_sets_up_the_game_and_the_splash_fades_into_the_menu()
    {
        // Set to None first so that the following assert shows Awake changed it.
        Go.duplicatePropertyRule = DuplicatePropertyRuleType.None;
        _NetworkManager manager = Start();

        Assert.Same(manager, _NetworkManager.inst);
        Assert.Equal(DuplicatePropertyRuleType.RemoveRunningProperty, Go.duplicatePropertyRule);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(GameManager.State.Menu, GameManager.GameState);
        Assert.Equal(3, PhotonNetwork.sendRateOnSerialize);
        Assert.True(PlayerPrefs.HasKey("Settings"));
        Assert.StartsWith("WELCOME", HintManager.GetNextHint());
        Assert.Equal(1f, manager.splash.color.a);

        Time.timeScale = 10;
        do
        {
            Engine.Frame();
            if (Time.time < 2f) Assert.Equal(1f, manager.splash.color.a);
        } while (Application.loadedLevelName == null);

        Assert.Equal("__Menu", Application.loadedLevelName);
        Assert.Equal(0f, manager.splash.color.a);
        Assert.True(Time.time >= 3f);
    }
}
