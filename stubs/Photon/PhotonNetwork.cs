// Stand-in for PUN classic's PhotonNetwork: a room service for the one local client, pumped each frame by a hidden DontDestroyOnLoad behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    static ConnectionState state = ConnectionState.Disconnected;
    static ClientState detailed = ClientState.PeerCreated;
    static bool inLobby, busy;
    static Room currentRoom;
    static PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
    static readonly List<RoomInfo> lobbyRooms = new List<RoomInfo>();
    static readonly List<GameObject> instantiated = new List<GameObject>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static int frame, lastSubId, lastSceneId;
    static PhotonPump pump;
    internal static bool instantiating;

    public static HashSet<GameObject> SendMonoMessageTargets { get; set; }
    /// <summary>
    /// sendRate and sendRateOnSerialize are only stored here and nothing reads them. PUN paces its
    /// outgoing updates and its OnPhotonSerializeView calls by them.
    /// </summary>
    public static int sendRate { get; set; } = 20;
    public static int sendRateOnSerialize { get; set; } = 10;

    public static bool connected { get { return state == ConnectionState.Connected; } }
    public static ConnectionState connectionState { get { return state; } }
    public static ClientState connectionStateDetailed { get { return detailed; } }
    public static bool inRoom { get { return currentRoom != null; } }
    public static Room room { get { return currentRoom; } }
    public static PhotonPlayer player { get { return localPlayer; } }
    public static bool isMasterClient { get { return currentRoom != null && currentRoom.masterId == localPlayer.id; } }
    public static string playerName { get { return localPlayer.nick; } set { localPlayer.nick = value ?? string.Empty; } }
    /// <summary>
    /// This is local time since startup in this stub, not the server time that PUN keeps in sync
    /// across clients, so values from different clients do not line up.
    /// </summary>
    public static double time { get { return Time.realtimeSinceStartup; } }

    public static PhotonPlayer[] playerList
    {
        get { return currentRoom != null ? currentRoom.players.ToArray() : new PhotonPlayer[] { localPlayer }; }
    }

    public static PhotonPlayer[] otherPlayers
    {
        get
        {
            List<PhotonPlayer> r = new List<PhotonPlayer>();
            if (currentRoom != null) foreach (PhotonPlayer p in currentRoom.players) if (p != localPlayer) r.Add(p);
            return r.ToArray();
        }
    }

    // All players of the application: the local client plus those in the listed rooms.
    public static int countOfPlayers
    {
        get
        {
            if (!connected) return 0;
            int n = 1;
            foreach (RoomInfo r in lobbyRooms) n += r.PlayerCount;
            return n;
        }
    }

    public static RoomInfo[] GetRoomList() { return inLobby ? lobbyRooms.ToArray() : new RoomInfo[0]; }

    // Host API: list a room in the lobby (its properties as the lobby shows them).
    public static void addLobbyRoom(string name, Hashtable props, int playerCount, int maxPlayers)
    {
        lobbyRooms.RemoveAll(r => r.Name == name);
        lobbyRooms.Add(new RoomInfo(name, props, playerCount, (byte)maxPlayers));
        if (inLobby) later(1, () => { if (inLobby) sendMonoMessage("OnReceivedRoomListUpdate"); });
    }

    // Host API: forget every room, player and view (a fresh world for tests).
    public static void reset()
    {
        PhotonPump p = pump;
        pump = null;
        state = ConnectionState.Disconnected;
        detailed = ClientState.PeerCreated;
        inLobby = busy = instantiating = false;
        currentRoom = null;
        localPlayer = new PhotonPlayer(true, -1, localPlayer.nick);
        lobbyRooms.Clear();
        instantiated.Clear();
        views.Clear();
        pending.Clear();
        frame = lastSubId = lastSceneId = 0;
        SendMonoMessageTargets = null;
        if (p != null) UnityEngine.Object.Destroy(p.gameObject);
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != ConnectionState.Disconnected)
        {
            Debug.Log("Warning: ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + detailed);
            return false;
        }
        // No server is contacted and gameVersion is ignored. The connection completes two pump
        // frames later, and the lobby is joined in that same step.
        ensurePump();
        state = ConnectionState.Connecting;
        detailed = ClientState.ConnectingToMasterserver;
        later(2, () =>
        {
            if (state != ConnectionState.Connecting) return;
            state = ConnectionState.Connected;
            detailed = ClientState.ConnectedToMaster;
            sendMonoMessage("OnConnectedToPhoton");
            joinLobby();
        });
        return true;
    }

    public static void Disconnect()
    {
        if (state == ConnectionState.Disconnected || state == ConnectionState.Disconnecting) return;
        ensurePump();
        state = ConnectionState.Disconnecting;
        detailed = ClientState.Disconnecting;
        later(1, () =>
        {
            if (currentRoom != null) leftRoomCleanup();
            inLobby = busy = false;
            state = ConnectionState.Disconnected;
            detailed = ClientState.Disconnected;
            sendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!readyForRoomOp("CreateRoom")) return false;
        // typedLobby is ignored. The name-clash check below looks only at rooms listed through
        // addLobbyRoom.
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        RoomOptions o = roomOptions ?? new RoomOptions();
        Hashtable props = new Hashtable();
        if (o.CustomRoomProperties != null) merge(props, o.CustomRoomProperties);
        startRoomOp();
        later(1, () =>
        {
            busy = false;
            if (state != ConnectionState.Connected) return;
            if (lobbyRooms.Exists(r => r.Name == name))
            {
                backToLobby();
                sendMonoMessage("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            enterRoom(new Room(name, props, o.MaxPlayers, o.CustomRoomPropertiesForLobby), 1);
            sendMonoMessage("OnCreatedRoom");
            sendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    // Joins a listed room. Its other players live elsewhere, so the local client is alone in it and acts as its master.
    public static bool JoinRoom(string roomName)
    {
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?"); return false; }
        if (!readyForRoomOp("JoinRoom")) return false;
        startRoomOp();
        later(1, () =>
        {
            busy = false;
            if (state != ConnectionState.Connected) return;
            RoomInfo info = lobbyRooms.Find(r => r.Name == roomName);
            if (info == null || (info.MaxPlayers > 0 && info.PlayerCount >= info.MaxPlayers))
            {
                backToLobby();
                sendMonoMessage("OnPhotonJoinRoomFailed", info == null
                    ? new object[] { (short)32758, "Game does not exist" }
                    : new object[] { (short)32765, "Game full" });
                return;
            }
            Hashtable props = new Hashtable();
            merge(props, info.CustomProperties);
            enterRoom(new Room(info.Name, props, info.MaxPlayers, null), info.PlayerCount + 1);
            if (info.PlayerCount > 0) currentRoom.masterId = 1; // a room others are in keeps its host (actor 1) as master
            sendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (currentRoom == null)
        {
            Debug.Log("Warning: PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + detailed);
            return false;
        }
        if (detailed == ClientState.Leaving) return true;
        ensurePump();
        detailed = ClientState.Leaving;
        // becomeInactive is ignored. The room is left one pump frame later without any server
        // round trip.
        later(1, () =>
        {
            if (currentRoom == null) return;
            leftRoomCleanup();
            detailed = ClientState.ConnectedToMaster;
            sendMonoMessage("OnLeftRoom");
            if (state == ConnectionState.Connected) later(1, () => { if (state == ConnectionState.Connected && currentRoom == null && !busy && !inLobby) joinLobby(); });
        });
        return true;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return instantiate(prefabName, position, rotation, group, null);
    }

    // Host API: a remote player joins the current room with the properties its client sets, and (given a prefab)
    // instantiates its player object, as its PhotonNetwork.Instantiate arrives here.
    public static PhotonPlayer addRemotePlayer(string nick, Hashtable props, string prefabName, Vector3 position, Quaternion rotation)
    {
        if (currentRoom == null) { Debug.LogError("addRemotePlayer: not in a room"); return null; }
        int id = 1;
        foreach (PhotonPlayer p in currentRoom.players) id = Math.Max(id, p.id + 1);
        PhotonPlayer remote = new PhotonPlayer(false, id, nick);
        if (props != null) merge(remote.props, props);
        currentRoom.players.Add(remote);
        currentRoom.playerCount = currentRoom.players.Count;
        sendMonoMessage("OnPhotonPlayerConnected", remote);
        if (prefabName != null) instantiate(prefabName, position, rotation, 0, null, remote);
        return remote;
    }

    internal static GameObject instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data, PhotonPlayer owner = null)
    {
        owner = owner ?? localPlayer;
        if (currentRoom == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + detailed);
            return null;
        }
        GameObject prefab;
        // Prefabs are looked up by name in EngineHost.prefabs, not loaded from a Resources folder
        // as PUN does, even though the error text below still mentions Resources.
        if (prefabName == null || !EngineHost.prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        GameObject go;
        instantiating = true;
        try { go = UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally { instantiating = false; }
        PhotonView[] pvs = go.GetComponentsInChildren<PhotonView>(true);
        // A prefab without any PhotonView gets one added here. PUN refuses to instantiate such a
        // prefab and logs an error instead.
        if (pvs.Length == 0) pvs = new PhotonView[] { go.AddComponent<PhotonView>() };
        foreach (PhotonView v in pvs) v.setup(allocateViewId(owner.id), owner.id, data, group);
        instantiated.Add(go);
        PhotonMessageInfo info = new PhotonMessageInfo(owner, time, pvs[0]);
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            if (mb != null) PhotonCall.message(mb, "OnPhotonInstantiate", true, info);
        return go;
    }

    // ---- plumbing ----

    internal static void later(int frames, Action a)
    {
        ensurePump();
        pending.Add(new KeyValuePair<int, Action>(frame + Math.Max(1, frames), a));
    }

    static void ensurePump()
    {
        if (pump != null) return;
        GameObject go = new GameObject("PhotonMono");
        UnityEngine.Object.DontDestroyOnLoad(go);
        pump = go.AddComponent<PhotonPump>();
    }

    internal static void pumpDestroyed(PhotonPump p) { if (pump == p) reset(); }

    internal static void pumpUpdate()
    {
        frame++;
        List<Action> due = new List<Action>();
        for (int i = 0; i < pending.Count; i++)
            if (pending[i].Key <= frame) { due.Add(pending[i].Value); pending.RemoveAt(i); i--; }
        foreach (Action a in due)
        {
            try { a(); }
            catch (Exception e) { PhotonCall.log(e, "PhotonNetwork"); }
        }
        // Owned views are serialized on every pump frame while in a room, not at the
        // sendRateOnSerialize pace that PUN uses.
        if (currentRoom != null) serializeOwnedViews();
    }

    static void serializeOwnedViews()
    {
        foreach (PhotonView v in new List<PhotonView>(views.Values))
        {
            if (v == null || !v.gameObject.activeInHierarchy || !v.isMine) continue;
            // The written stream is discarded, so nothing reaches other players. Every component
            // on the view's object that has OnPhotonSerializeView is called, not only the view's
            // observed components as in PUN.
            PhotonStream stream = new PhotonStream(true, null);
            PhotonMessageInfo info = new PhotonMessageInfo(localPlayer, time, v);
            foreach (MonoBehaviour mb in v.GetComponents<MonoBehaviour>())
                if (mb != null) PhotonCall.serialize(mb, stream, info);
        }
    }

    static bool readyForRoomOp(string op)
    {
        if (state == ConnectionState.Connected && currentRoom == null && !busy) return true;
        Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static void startRoomOp()
    {
        busy = true;
        inLobby = false;
        detailed = ClientState.Joining;
    }

    static void backToLobby()
    {
        inLobby = true;
        detailed = ClientState.JoinedLobby;
    }

    static void joinLobby()
    {
        backToLobby();
        sendMonoMessage("OnJoinedLobby");
        sendMonoMessage("OnReceivedRoomListUpdate");
    }

    static void enterRoom(Room r, int actorNr)
    {
        localPlayer.id = actorNr;
        r.players.Add(localPlayer);
        r.playerCount = r.players.Count;
        r.masterId = actorNr;
        currentRoom = r;
        lastSubId = 0;
        inLobby = false;
        detailed = ClientState.Joined;
    }

    // PUN removes what PhotonNetwork.Instantiate made when the client leaves its room.
    static void leftRoomCleanup()
    {
        foreach (GameObject go in instantiated) if (go != null) UnityEngine.Object.Destroy(go);
        instantiated.Clear();
        currentRoom.players.Remove(localPlayer);
        currentRoom.playerCount = currentRoom.players.Count;
        currentRoom = null;
        localPlayer.id = -1;
    }

    internal static bool expected(Hashtable current, Hashtable expectedValues)
    {
        if (expectedValues == null) return true;
        foreach (KeyValuePair<object, object> kv in expectedValues)
            if (!Equals(current[kv.Key], kv.Value)) return false;
        return true;
    }

    // Merges the string keys; a null value removes the key. Returns what was set.
    internal static Hashtable merge(Hashtable target, Hashtable add)
    {
        Hashtable changed = new Hashtable();
        foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(add))
        {
            if (!(kv.Key is string)) continue;
            changed[kv.Key] = kv.Value;
            if (kv.Value == null) target.Remove(kv.Key);
            else target[kv.Key] = kv.Value;
        }
        return changed;
    }

    internal static void sendMonoMessage(string method) { dispatch(method, false, null); }

    internal static void sendMonoMessage(string method, object arg) { dispatch(method, true, arg); }

    static void dispatch(string method, bool hasArg, object arg)
    {
        List<MonoBehaviour> targets = new List<MonoBehaviour>();
        if (SendMonoMessageTargets != null)
        {
            foreach (GameObject go in new List<GameObject>(SendMonoMessageTargets))
                if (go != null && go.activeInHierarchy) targets.AddRange(go.GetComponents<MonoBehaviour>());
        }
        else targets.AddRange(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>());
        foreach (MonoBehaviour mb in targets)
            if (mb != null) PhotonCall.message(mb, method, hasArg, arg);
    }

    internal static void rpc(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
    {
        if (currentRoom == null)
        {
            Debug.Log("Warning: RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        // Only targets that include this client run the method, and they run it at once, the
        // ViaServer targets too. Nothing reaches other players, so Others does nothing, and so
        // does MasterClient while another player is master.
        bool local = target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.AllViaServer
            || target == PhotonTargets.AllBufferedViaServer || (target == PhotonTargets.MasterClient && isMasterClient);
        if (!local) return;
        PhotonCall.rpc(view, methodName, parameters ?? new object[0], new PhotonMessageInfo(localPlayer, time, view));
    }

    internal static int allocateViewId() { return allocateViewId(localPlayer.id); }

    static int allocateViewId(int ownerId)
    {
        int owner = Math.Max(ownerId, 1);
        int sub = ownerId == localPlayer.id ? lastSubId : 0;
        for (int i = 0; i < 999; i++)
        {
            sub = sub % 999 + 1;
            if (ownerId == localPlayer.id) lastSubId = sub;
            int id = owner * 1000 + sub;
            if (findView(id) == null) return id;
        }
        Debug.LogError("AllocateViewID() failed. User " + owner + " is out of subIds, as all viewIDs are used.");
        return 0;
    }

    internal static int allocateSceneViewId()
    {
        for (int i = 0; i < 999; i++)
        {
            lastSceneId = lastSceneId % 999 + 1;
            PhotonView v;
            if (!views.TryGetValue(lastSceneId, out v) || v == null) return lastSceneId;
        }
        return 0;
    }

    internal static void registerView(PhotonView v) { if (v.rawId != 0) views[v.rawId] = v; }

    internal static void unregisterView(PhotonView v)
    {
        foreach (KeyValuePair<int, PhotonView> kv in views)
            if (ReferenceEquals(kv.Value, v)) { views.Remove(kv.Key); return; }
    }

    internal static PhotonView findView(int id)
    {
        PhotonView v;
        if (views.TryGetValue(id, out v))
        {
            if (v != null) return v;
            views.Remove(id);
        }
        return null;
    }
}

// The hidden behaviour that runs PhotonNetwork's pending work each frame.
internal class PhotonPump : MonoBehaviour
{
    void Update() { PhotonNetwork.pumpUpdate(); }

    void OnDestroy() { PhotonNetwork.pumpDestroyed(this); }
}

// Finds and calls PUN callbacks and [PunRPC] methods by name, as PUN does with reflection.
internal static class PhotonCall
{
    static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> cache = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

    static List<MethodInfo> methods(Type t, string name)
    {
        Dictionary<string, List<MethodInfo>> byName;
        if (!cache.TryGetValue(t, out byName)) cache[t] = byName = new Dictionary<string, List<MethodInfo>>();
        List<MethodInfo> list;
        if (byName.TryGetValue(name, out list)) return list;
        list = new List<MethodInfo>();
        HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
        for (Type c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
            foreach (MethodInfo m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && seen.Add(m.GetBaseDefinition())) list.Add(m);
        byName[name] = list;
        return list;
    }

    static bool fits(ParameterInfo p, object arg)
    {
        Type pt = p.ParameterType;
        if (arg == null) return !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null;
        return pt.IsInstanceOfType(arg);
    }

    // A callback as Unity's SendMessage delivers it: a method taking the argument, or one taking none.
    internal static void message(MonoBehaviour mb, string name, bool hasArg, object arg)
    {
        List<MethodInfo> ms = methods(mb.GetType(), name);
        if (ms.Count == 0) return;
        MethodInfo pick = null;
        foreach (MethodInfo m in ms)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (hasArg && ps.Length == 1 && fits(ps[0], arg)) { pick = m; break; }
            if (ps.Length == 0 && pick == null) pick = m;
        }
        if (pick == null) return;
        invoke(mb, pick, pick.GetParameters().Length == 1 ? new object[] { arg } : null, false);
    }

    internal static void serialize(MonoBehaviour mb, PhotonStream stream, PhotonMessageInfo info)
    {
        foreach (MethodInfo m in methods(mb.GetType(), "OnPhotonSerializeView"))
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 2 && ps[0].ParameterType == typeof(PhotonStream) && ps[1].ParameterType == typeof(PhotonMessageInfo))
            {
                invoke(mb, m, new object[] { stream, info }, false);
                return;
            }
        }
    }

    // Calls the [PunRPC] method of that name on each component of the view's GameObject whose parameters fit.
    internal static void rpc(PhotonView view, string name, object[] args, PhotonMessageInfo info)
    {
        int found = 0;
        foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            foreach (MethodInfo m in methods(mb.GetType(), name))
            {
                if (!m.IsDefined(typeof(PunRPC), true)) continue;
                ParameterInfo[] ps = m.GetParameters();
                object[] call = null;
                if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo))
                {
                    call = new object[ps.Length];
                    Array.Copy(args, call, args.Length);
                    call[args.Length] = info;
                }
                else if (ps.Length == args.Length) call = (object[])args.Clone();
                if (call == null) continue;
                bool ok = true;
                for (int i = 0; i < args.Length && ok; i++) ok = fits(ps[i], args[i]);
                if (!ok) continue;
                found++;
                invoke(mb, m, call, true);
                break;
            }
        }
        if (found == 0)
        {
            string types = string.Empty;
            foreach (object a in args) types += (types.Length > 0 ? ", " : string.Empty) + (a == null ? "null" : a.GetType().Name);
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + name + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + types);
        }
    }

    static void invoke(MonoBehaviour mb, MethodInfo m, object[] args, bool rethrow)
    {
        object result;
        try { result = m.Invoke(mb, args); }
        catch (TargetInvocationException e)
        {
            if (rethrow) ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            log(e.InnerException, mb.GetType().Name + "." + m.Name);
            return;
        }
        IEnumerator routine = result as IEnumerator;
        if (routine != null) mb.StartCoroutine(routine);
    }

    internal static void log(Exception e, string where)
    {
        Debug.LogError("Exception: " + e.GetType().FullName + ": " + e.Message + " at " + where);
    }
}
