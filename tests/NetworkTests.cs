using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests : GameTest
{
    private readonly _NetworkManager manager;

    public NetworkTests()
    {
        manager = Start();
        // Frame multiplies deltaTime by timeScale, so WaitForSeconds delays pass twenty times
        // sooner and Until's limit of 100 game seconds is about 5 real seconds.
        Time.timeScale = 20;
        GameManager.settings.opt_playername = "ZED";
        GameManager.settings.playerCountryCode = "GB";
        GameManager.settings.opt_levelnameMP = "Arena";
        GameManager.settings.opt_levelnameMH = "Chaos";
        GameManager.settings.opt_colorMan1 = 3;
        GameManager.settings.opt_numSkirmishWaves = 1;
        GameManager.settings.opt_numMayhemWaves = 1;
    }

    /// <summary>
    /// Runs frames until the condition holds or game time reaches 100, then asserts it, so a
    /// timeout fails the test instead of hanging.
    /// </summary>
    private static void Until(Func<bool> done)
    {
        while (!done() && Time.time < 100) Engine.Frame();
        Assert.True(done());
    }

    private void Host(PlayModes mode, bool teams = false)
    {
        GameManager.settings.opt_playMode = mode;
        GameManager.settings.opt_teams = teams;
        manager.CreateNewGame();
        // The own player must be listed, and the 99 value in positionAllocations must be gone in
        // Mayhem but present in other modes.
        Until(() => GameManager.preConnectionList.Count == 1 && !manager.positionAllocations.Contains(99) == (mode == PlayModes.Mayhem));
    }

    private static Room Listed(string name, string type)
    {
        // Stands in for a room made by another host: properties are strings, and the host player
        // has ID 1 with a name packing '|'-separated fields.
        Room room = new Room(name, new Hashtable { { "type", type }, { "numPlayers", "4" }, { "fillAI", "0" }, { "teams", "1" } });
        room.players.Add(new PhotonPlayer(1, "HOST|h1|FR|0|5|1"));
        PhotonServer.rooms.Add(room);
        return room;
    }

    [Fact]
    public void Hosting_a_skirmish_game_opens_its_lobby_with_the_own_player()
    {
        Host(PlayModes.Skirmish);

        // The room name is a comma-joined record ending in a mode tag; the Mayhem host at 820 adds
        // YES for teams and ends in @@M.
        Assert.Equal("Arena,ZED,GB,2,1," + GameManager.personalIdentifier + ",,@@S,@S", PhotonNetwork.room.name);
        Hashtable props = PhotonNetwork.room.customProperties;
        // Values are compared as objects: skirmish stores numPlayers as the string "2" while
        // Mayhem stores the int 4.
        Assert.Equal(("skirmish", "2", "0", "0", "30"), (props["type"], props["numPlayers"], props["fillAI"], props["teams"], props["waves"]));
        Assert.Equal(GameManager.State.LobbySkirmish, GameManager.GameState);
        Assert.Equal(Versus.Human, GameManager.settings.opt_versus);
        // CreateRoom enters an empty room, so the host gets ID 1, the lowest, and is master.
        Assert.True(PhotonNetwork.isMasterClient);
        ConnectionDetails own = GameManager.preConnectionList[0];
        Assert.Equal(("ZED", "GB", 3, PhotonNetwork.player), (own.pName, own.pCountry, own.pColorIndex, own.pNetworkPlayerID));
        Assert.Same(manager.platforms[2], own.pPlatform);
        Assert.Same(manager.emptyFlag, own.pFlag);
        // Swatch 3 with alpha .9, the same rule checked for every player at 936.
        Assert.Equal(new Color(1, 1, 0, .9f), own.pUIColour);
    }

    [Fact]
    public void Hosting_a_mayhem_game_greets_in_chat_and_shares_out_positions()
    {
        Host(PlayModes.Mayhem, teams: true);

        Assert.Equal("Chaos,ZED,GB,2,1,YES," + GameManager.personalIdentifier + ",,@@M", PhotonNetwork.room.name);
        Hashtable props = PhotonNetwork.room.customProperties;
        Assert.Equal(("mayhem", 4, "1", "1", "30"), (props["type"], props["numPlayers"], props["fillAI"], props["teams"], props["waves"]));
        Assert.Equal(GameManager.State.LobbyMayhem, GameManager.GameState);
        Assert.Equal("ZED JUST JOINED THE GAME.", manager.chatList.Single().message);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, manager.positionAllocations.OrderBy(p => p));
    }

    [Fact]
    public void An_unreachable_server_goes_back_to_the_menu()
    {
        // The failure is reported at once, yet the state stays PreLobby until frames have run, so
        // the return to the menu is delayed.
        PhotonServer.reachable = false;
        GameManager.settings.opt_playMode = PlayModes.Skirmish;
        manager.CreateNewGame();
        Assert.Equal(GameManager.State.PreLobby, GameManager.GameState);
        Until(() => GameManager.GameState == GameManager.State.Menu);
        Assert.True(GameManager.internetIssues);
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void Joining_a_listed_room_opens_its_lobby_and_an_unknown_room_fails()
    {
        // Connecting first is needed: JoinRoom fails whenever the connection state is not
        // Connected.
        PhotonNetwork.ConnectUsingSettings("1.12");
        Listed("Chaos,HOST,FR,0,1,YES,h1,,@@M", "mayhem");

        manager.JoinGame("Nowhere,@@S", "NOBODY");
        Assert.True(GameManager.joiningPrivateRoomFailed);
        Assert.Equal(3f, GameManager.joiningPrivateRoomFailedTimer);

        // The listed host holds ID 1, so the joiner gets 2 and is not master; the room's "1" and
        // "4" properties set teams and player count.
        manager.JoinGame("Chaos,HOST,FR,0,1,YES,h1,,@@M", "HOST");
        Assert.Equal(GameManager.State.LobbyMayhem, GameManager.GameState);
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.Equal(("HOST", true, 4), (manager.nameOfHost, GameManager.settings.opt_teams, GameManager.settings.opt_numNetworkPlayers));
        Until(() => GameManager.preConnectionList.ContainsKey(1));
        Assert.Equal("ZED", GameManager.preConnectionList[1].pName);
    }

    [Fact]
    public void Room_lists_are_split_into_skirmish_and_mayhem()
    {
        Listed("Arena,HOST,FR,0,1,h1,,@@S,@S", "skirmish");
        // Listed before connecting, since connecting sends OnReceivedRoomList and the manager
        // sorts the rooms then.
        PhotonNetwork.ConnectUsingSettings("1.12");
        Assert.Equal("Arena,HOST,FR,0,1,h1,,@@S,@S", manager.roomListSkirmish.Single().name);
        Assert.Empty(manager.roomListMayhem);

        Listed("Chaos,HOST2,FR,0,1,-,h2,,@@M", "mayhem");
        // A hidden room is left out by GetRoomList and so reaches neither list.
        Listed("Hidden,@@M", "mayhem").visible = false;
        manager.SendMessage("OnReceivedRoomListUpdate");
        Assert.Single(manager.roomListSkirmish);
        Assert.Equal("Chaos,HOST2,FR,0,1,-,h2,,@@M", manager.roomListMayhem.Single().name);
    }

    [Fact]
    public void Lobby_players_are_added_and_changed()
    {
        Host(PlayModes.Skirmish);
        // An AllBuffered RPC runs AddPlayer on the manager's object at once and records it in the
        // room's buffer under the local player.
        manager.photonView.RPC("AddPlayer", PhotonTargets.AllBuffered, new PhotonPlayer(2, "ANN|a1|SE|9|42|2"));
        manager.photonView.RPC("AddPlayer", PhotonTargets.AllBuffered, new PhotonPlayer(3, "short"));
        Until(() => GameManager.preConnectionList.Count == 3);

        ConnectionDetails ann = GameManager.preConnectionList[1], anon = GameManager.preConnectionList[2];
        Assert.Equal(("ANN", "SE", 3, 2, 1), (ann.pName, ann.pCountry, ann.pColorIndex, ann.pStyle, ann.pPlayerID));
        Assert.Same(manager.emptyFlag, ann.pPlatform);
        // A name with no '|' fields gives the defaults Anonymous, N/A and *.
        Assert.Equal(("Anonymous", "N/A", "*", 3), (anon.pName, anon.pDeviceID, anon.pCountry, anon.pColorIndex));

        manager.ChangeTeam(1, 1);
        // An unknown key adds no entry.
        manager.ChangeTeam(7, 1);
        Assert.Equal(1, ann.pTeam);
        Assert.False(GameManager.preConnectionList.ContainsKey(7));
        manager.ChangeAI(false);
        Assert.False(GameManager.settings.opt_networkFillAI);
    }

    [Fact]
    public void Players_leaving_the_mayhem_lobby_are_removed_and_arrivals_play_the_sound()
    {
        Host(PlayModes.Mayhem);
        PhotonPlayer ann = new PhotonPlayer(2, "ANN|a1|SE|0|4|0");
        manager.photonView.RPC("AddPlayer", PhotonTargets.AllBuffered, ann);
        Until(() => GameManager.preConnectionList.Count == 2);
        // RPC records the local player as sender, so ANN's buffered entry is added by hand to
        // check that her leaving drops only hers.
        PhotonNetwork.room.buffered.Add(new KeyValuePair<PhotonPlayer, string>(ann, "AddPlayer"));

        manager.SendMessage("OnPhotonPlayerConnected", ann);
        Assert.True(manager.audio.isPlaying);
        manager.SendMessage("OnPhotonPlayerDisconnected", ann);
        Assert.Equal(new[] { 0 }, GameManager.preConnectionList.Keys);
        Assert.DoesNotContain(PhotonNetwork.room.buffered, b => b.Key == ann);
        Assert.Contains(PhotonNetwork.room.buffered, b => b.Key == PhotonNetwork.player);
    }

    [Fact]
    public void Chat_items_count_their_rows_and_take_the_player_colour()
    {
        manager.AddChatItem(PhotonNetwork.player, "ZED", new string('x', 80), 1);
        manager.AddChatItem(PhotonNetwork.player, "ZED", "hi\nthere\n" + new string('y', 70), 42);

        // The last argument picks the colour: 1 gives the red swatch, 42 lies past the ten
        // swatches and gives white.
        Assert.Equal((2, new Color(1, 0, 0)), (manager.chatList[0].rows, manager.chatList[0].color));
        Assert.Equal((4, Color.white), (manager.chatList[1].rows, manager.chatList[1].color));
        Assert.Equal(2 + 2 + 2 + 4, manager.messageLength);
        Assert.Equal(1, manager.CountChars("hi"));
    }

    [Fact]
    public void Alone_online_a_mayhem_match_goes_offline_fills_AI_and_a_rematch_keeps_the_players()
    {
        Host(PlayModes.Mayhem);
        // Alone in the room, loading the level turns on offline mode; the wait is for the _Level_
        // prefixed name and the message queue running again.
        manager.LoadNetworkLevel("Chaos", false);
        Until(() => Application.loadedLevelName == "_Level_Chaos" && PhotonNetwork.isMessageQueueRunning);

        Assert.True(PhotonNetwork.offlineMode);
        Assert.Empty(GameManager.preConnectionList);
        ConnectionDetails[] players = GameManager.connectionList.Values.ToArray();
        // Three named AI fill up to four players, each with its own colour and, without teams, its
        // own team.
        Assert.Equal(new[] { "ZED", "LINUS [AI]", "PILAT [AI]", "NUMBO [AI]" }, players.Select(p => p.pName));
        Assert.Equal(4, players.Select(p => p.pColorIndex).Distinct().Count());
        Assert.Equal(new[] { 0, 1, 2, 3 }, players.Select(p => p.pTeam));
        Assert.All(players, p => Assert.Equal((10, manager.unitColorSwatches[p.pColorIndex].r, .9f), (p.pLives, p.pUIColour.r, p.pUIColour.a)));
        Assert.All(players, p => Assert.Null(p.pPlayerMaterial));
        Assert.Same(players[0], GameManager.connectionDetails);
        Assert.Equal(GameManager.State.None, GameManager.GameState);

        players[1].pScore = 99;
        players[2].pLives = 0;
        // Clearing the level name makes the next Until wait for the rematch load rather than pass
        // on the old one.
        Application.loadedLevelName = null;
        manager.LoadNetworkLevel("_Level_Chaos", true);
        Until(() => Application.loadedLevelName == "_Level_Chaos");
        Assert.Equal(players, GameManager.connectionList.Values);
        // A rematch keeps the same player objects but resets score to 0 and lives to 10.
        Assert.All(players, p => Assert.Equal((0, 10), (p.pScore, p.pLives)));
    }

    [Fact]
    public void Team_mayhem_balances_the_AI_and_colours_by_team()
    {
        Host(PlayModes.Mayhem, teams: true);
        manager.LoadNetworkLevel("Chaos", false);
        Until(() => Application.loadedLevelName == "_Level_Chaos");

        ConnectionDetails[] players = GameManager.connectionList.Values.ToArray();
        Assert.Equal(new[] { 0, 1, 1, 0 }, players.Select(p => p.pTeam));
        // Colour follows team: team 1 takes swatch 1, team 0 takes 0 and then 8, replacing the own
        // choice of 3.
        Assert.Equal(new[] { 0, 1, 1, 8 }, players.Select(p => p.pColorIndex));
    }

    /// <summary>
    /// SendMessage binds non-public methods too, so these private handlers receive the calls.
    /// </summary>
    private class Receiver : UnityEngine.MonoBehaviour
    {
        public readonly List<object> got = new List<object>();
        private void SetCurrentTargetNetwork(int target) { got.Add(target); }
        private void ActivateAIBrain() { got.Add("brain"); }
    }

    [Fact]
    public void Team_targets_reach_the_base_and_a_new_master_wakes_the_AI()
    {
        Receiver bases = new GameObject("Base").AddComponent<Receiver>();
        Receiver level = new GameObject("Level").AddComponent<Receiver>();
        // Player 0's base transform is where SendTeamTarget delivers the new target.
        GameManager.connectionList[0] = new ConnectionDetails { pBaseTransform = bases.transform };

        manager.SendTeamTarget(0, 2, 1);
        // A player key with no entry is ignored, so only one target reaches the base.
        manager.SendTeamTarget(5, 2, 1);
        Assert.Equal(2, GameManager.connectionList[0].pCurrentTarget);
        Assert.Equal(new object[] { 2 }, bases.got);

        // With no level object set and no room or offline mode, the switch wakes nothing; with
        // both set at 983 and 984, the AI brain is woken.
        manager.SendMessage("OnMasterClientSwitched", PhotonNetwork.player);
        Assert.Empty(level.got);
        manager.gameLevel = level.gameObject;
        PhotonNetwork.offlineMode = true;
        manager.SendMessage("OnMasterClientSwitched", PhotonNetwork.player);
        Assert.Equal(new object[] { "brain" }, level.got);
    }
}
