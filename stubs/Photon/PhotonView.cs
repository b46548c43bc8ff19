// Stand-in for PUN classic's PhotonView, Photon.MonoBehaviour, [PunRPC], PhotonMessageInfo and PhotonStream.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    readonly PhotonPlayer senderPlayer;
    readonly double sentTime;
    internal readonly PhotonView view;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        senderPlayer = sender;
        sentTime = timestamp;
        this.view = view;
    }

    /// <summary>
    /// Only the sender is exposed here; PUN's PhotonMessageInfo also gives the timestamp and the
    /// photonView.
    /// </summary>
    public PhotonPlayer sender { get { return senderPlayer; } }

    public override string ToString()
    {
        return "[PhotonMessageInfo: Sender='" + senderPlayer + "' Senttime=" + sentTime + "]";
    }
}

public class PhotonStream
{
    readonly bool writing;
    readonly List<object> data = new List<object>();
    int readIndex;

    internal PhotonStream(bool write, object[] incoming)
    {
        writing = write;
        if (incoming != null) data.AddRange(incoming);
    }

    public bool isWriting { get { return writing; } }

    public void SendNext(object obj)
    {
        if (!writing) { Debug.LogError("Error: you cannot write/send to a stream that's not in writing mode."); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (writing) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        return readIndex < data.Count ? data[readIndex++] : null;
    }

    internal object[] ToArray() { return data.ToArray(); }
}

public class PhotonView : Photon.MonoBehaviour
{
    int id;
    int ownerIdField;
    object[] data;
    internal byte group;

    public int viewID
    {
        get
        {
            // In this stub, a view still at id 0 gets a scene id the first time it is read, while
            // PUN's viewID getter only returns the stored id.
            if (id == 0) { id = PhotonNetwork.allocateSceneViewId(); PhotonNetwork.registerView(this); }
            return id;
        }
    }

    internal int rawId { get { return id; } }

    public int ownerId { get { return ownerIdField; } }

    public PhotonPlayer owner { get { return PhotonPlayer.find(ownerIdField); } }

    // PUN: mine when the local player owns it, or when its owner is absent (scene object) and we are master.
    public bool isMine
    {
        get
        {
            PhotonPlayer me = PhotonNetwork.player;
            if (ownerIdField != 0 && ownerIdField == me.ID && PhotonNetwork.inRoom) return true;
            bool ownerActive = ownerIdField != 0 && PhotonPlayer.find(ownerIdField) != null;
            return !ownerActive && PhotonNetwork.isMasterClient;
        }
    }

    public object[] instantiationData { get { return data; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.rpc(this, methodName, target, parameters);
    }

    /// <summary>
    /// Only the local owner field changes here; PUN also sends the transfer to the other clients in
    /// the room.
    /// </summary>
    public void TransferOwnership(int newOwnerId) { ownerIdField = newOwnerId; }

    public static PhotonView Find(int viewID) { return PhotonNetwork.findView(viewID); }

    internal void setup(int viewId, int owner, object[] instantiationData, byte group)
    {
        PhotonNetwork.unregisterView(this);
        id = viewId;
        ownerIdField = owner;
        data = instantiationData;
        this.group = group;
        PhotonNetwork.registerView(this);
    }

    void Awake()
    {
        // Scene views get their id here; views made by PhotonNetwork.Instantiate get theirs right after.
        if (id == 0 && !PhotonNetwork.instantiating) { id = PhotonNetwork.allocateSceneViewId(); PhotonNetwork.registerView(this); }
    }

    void OnDestroy() { PhotonNetwork.unregisterView(this); }
}
