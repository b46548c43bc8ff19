// Stand-in for PUN classic's room and player types (RoomInfo, Room, RoomOptions, TypedLobby, PhotonPlayer) and its state enums.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public enum ClientState { Uninitialized, PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>
/// Only three options exist here; PUN's RoomOptions also has IsVisible, IsOpen and more.
/// </summary>
public class RoomOptions
{
    public Hashtable CustomRoomProperties { get; set; }
    public string[] CustomRoomPropertiesForLobby { get; set; }
    public byte MaxPlayers { get; set; }
}

public class RoomInfo
{
    internal string roomName;
    internal Hashtable props;
    internal int playerCount;
    internal byte maxPlayers;

    internal RoomInfo(string name, Hashtable props, int playerCount, byte maxPlayers)
    {
        roomName = name;
        this.props = props ?? new Hashtable();
        this.playerCount = playerCount;
        this.maxPlayers = maxPlayers;
    }

    public Hashtable CustomProperties { get { return props; } }
    public byte MaxPlayers { get { return maxPlayers; } }
    public string name { get { return roomName; } }
    public string Name { get { return roomName; } }
    public int PlayerCount { get { return playerCount; } }

    public override string ToString()
    {
        return "Room: '" + roomName + "' " + playerCount + "/" + maxPlayers + " " + props.ToStringFull();
    }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;
    internal string[] lobbyKeys;

    internal Room(string name, Hashtable props, byte maxPlayers, string[] lobbyKeys) : base(name, props, 0, maxPlayers)
    {
        this.lobbyKeys = lobbyKeys;
    }

    /// <summary>
    /// No request reaches a server here and webForward is ignored: properties merge locally and the
    /// callback is queued through PhotonNetwork.later, while PUN sends them to the server, which
    /// can forward them to webhooks.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        if (!PhotonNetwork.expected(props, expectedValues)) return;
        Hashtable changed = PhotonNetwork.merge(props, propertiesToSet);
        if (PhotonNetwork.room == this) PhotonNetwork.later(1, () => PhotonNetwork.sendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed));
    }
}

public class PhotonPlayer : IComparable<PhotonPlayer>
{
    internal int id;
    internal string nick;
    internal readonly bool isLocal;
    internal readonly Hashtable props = new Hashtable();

    internal PhotonPlayer(bool isLocal, int id, string nick)
    {
        this.isLocal = isLocal;
        this.id = id;
        this.nick = nick ?? string.Empty;
    }

    public int ID { get { return id; } }
    public Hashtable CustomProperties { get { return props; } }
    public Hashtable customProperties { get { return props; } }

    /// <summary>
    /// As for rooms, this merges locally with no server request and ignores webForward.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;
        if (!PhotonNetwork.expected(props, expectedValues)) return;
        Hashtable changed = PhotonNetwork.merge(props, propertiesToSet);
        if (PhotonNetwork.room != null && PhotonNetwork.room.players.Contains(this))
            PhotonNetwork.later(1, () => PhotonNetwork.sendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { this, changed }));
    }

    public int CompareTo(PhotonPlayer other) { return other == null ? 1 : id.CompareTo(other.id); }

    internal static PhotonPlayer find(int id)
    {
        Room r = PhotonNetwork.room;
        if (r == null) return null;
        foreach (PhotonPlayer p in r.players) if (p.id == id) return p;
        return null;
    }

    public override string ToString()
    {
        Room r = PhotonNetwork.room;
        return "#" + id.ToString("00") + " '" + nick + "'" + (r != null && r.masterId == id ? " (master)" : "");
    }
}
