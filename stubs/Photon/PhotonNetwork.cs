// Stand-in for the Photon PUN client and its server (not PUN itself): a server on this machine,
// in the same process, with only the members the game's scripts use. Callbacks reach every live
// MonoBehaviour by name, as PUN sends them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum ConnectionState { Disconnected, Connected }

public enum PeerState { Disconnected, Authenticated }

public enum PhotonTargets { All, AllBuffered }

/// <summary>The in-process server: its listed rooms, and whether it can be reached.</summary>
public static class PhotonServer
{
    public static bool reachable = true;
    public static readonly List<Room> rooms = new List<Room>();

    public static void Reset()
    {
        reachable = true;
        rooms.Clear();
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = false;
    }
}

public class PhotonPlayer
{
    public int ID;
    public string name;

    public PhotonPlayer(int actorID, string name)
    {
        ID = actorID;
        this.name = name;
    }
}

public class RoomInfo
{
    public string name { get; private set; }
    public Hashtable customProperties { get; private set; }

    public RoomInfo(string name, Hashtable customProperties)
    {
        this.name = name;
        this.customProperties = customProperties;
    }
}

public class Room : RoomInfo
{
    public bool visible = true;
    public bool open = true;
    public int maxPlayers;
    public readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    /// <summary>RPCs sent to AllBuffered, by sender and method, that the server keeps for later players.</summary>
    public readonly List<KeyValuePair<PhotonPlayer, string>> buffered = new List<KeyValuePair<PhotonPlayer, string>>();

    public Room(string name, Hashtable customProperties) : base(name, customProperties) { }

    /// <summary>The player with the lowest ID.</summary>
    public PhotonPlayer masterClient { get { return players.OrderBy(p => p.ID).FirstOrDefault(); } }
}

public class NetworkingPeer
{
    // The server runs in this process: there is no network thread to stop.
    public void StopThread() { }
}

public static class PhotonNetwork
{
    public static int sendRateOnSerialize = 20;
    public static bool offlineMode;
    public static bool autoCleanUpPlayerObjects = true;
    public static bool isMessageQueueRunning = true;
    public static ConnectionState connectionState = ConnectionState.Disconnected;
    public static PeerState connectionStateDetailed = PeerState.Disconnected;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
    public static readonly PhotonPlayer player = new PhotonPlayer(-1, string.Empty);
    public static Room room;

    public static string playerName { get { return player.name; } set { player.name = value; } }

    public static bool isMasterClient { get { return offlineMode || (room != null && room.masterClient == player); } }

    public static PhotonPlayer[] playerList
    {
        get { return room != null ? room.players.ToArray() : offlineMode ? new[] { player } : new PhotonPlayer[0]; }
    }

    public static void ConnectUsingSettings(string gameVersion)
    {
        if (!PhotonServer.reachable)
        {
            SendMonoMessage("OnFailedToConnectToPhoton");
            return;
        }
        connectionState = ConnectionState.Connected;
        connectionStateDetailed = PeerState.Authenticated;
        SendMonoMessage("OnReceivedRoomList");
    }

    public static void Disconnect()
    {
        LeaveRoom();
        connectionState = ConnectionState.Disconnected;
        connectionStateDetailed = PeerState.Disconnected;
    }

    /// <summary>The visible rooms the server lists, once connected.</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (connectionState != ConnectionState.Connected) return new RoomInfo[0];
        return PhotonServer.rooms.Where(r => r.visible).ToArray<RoomInfo>();
    }

    public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
    {
        if (connectionState != ConnectionState.Connected || PhotonServer.rooms.Any(r => r.name == roomName))
        {
            SendMonoMessage("OnPhotonCreateRoomFailed");
            return;
        }
        Room created = new Room(roomName, customRoomProperties) { visible = isVisible, open = isOpen, maxPlayers = maxPlayers };
        PhotonServer.rooms.Add(created);
        Enter(created);
        SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
    }

    public static void JoinRoom(string roomName)
    {
        Room found = PhotonServer.rooms.FirstOrDefault(r => r.name == roomName);
        if (connectionState != ConnectionState.Connected || found == null || !found.open || (found.maxPlayers > 0 && found.players.Count >= found.maxPlayers))
        {
            SendMonoMessage("OnPhotonJoinRoomFailed");
            return;
        }
        Enter(found);
        SendMonoMessage("OnJoinedRoom");
    }

    public static void LeaveRoom()
    {
        if (room == null) return;
        room.players.Remove(player);
        if (room.players.Count == 0) PhotonServer.rooms.Remove(room);
        room = null;
    }

    // Every message is delivered at once: there is no queue and no interest group to switch.
    public static void SetSendingEnabled(byte group, bool enabled) { }

    /// <summary>Drops the room's buffered RPCs of that sender: the master client may drop anyone's, others only their own.</summary>
    public static void RemoveAllBufferedMessages(PhotonPlayer target)
    {
        if (room != null && (isMasterClient || target == player)) room.buffered.RemoveAll(b => b.Key == target);
    }

    private static void Enter(Room joined)
    {
        player.ID = joined.players.Count == 0 ? 1 : joined.players.Max(p => p.ID) + 1;
        joined.players.Add(player);
        room = joined;
    }

    internal static void SendMonoMessage(string methodName, object value = null)
    {
        foreach (GameObject go in GameObject.live.ToArray()) go.SendMessage(methodName, value);
    }
}
