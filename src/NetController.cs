/*
 * Runs a two-peer game link over Unity's legacy Network API: one instance starts a server or
 * connects to one, and every game message travels as a string through RPC methods on a
 * NetworkView. Outgoing calls wrap a message id and payload with EncodeMsg and route them through
 * SendMsg. Incoming ones land in MsgHandler, which drops stale messages, records sender and timing
 * in the shared NetInfos and hands the decoded table to NetDispatcher. On the server, the server's
 * own messages skip the network and go through ServerSelfMsgHandler. Unity's connection callbacks
 * create NetInfos, assign player ids and fire ClientEventManager events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof(NetworkView))]
public class NetController : MonoBehaviour
{    
    
    /// <summary>
    /// Passed to Network.InitializeServer as the connection limit, so the server accepts one remote
    /// client.
    /// </summary>
    private const int MAX_CONNETION_COUNT = 1;    
    private NetworkView mNetWorkView;
    private NetInfos mNetInfos;
    private bool mIsServer;
    /// <summary>
    /// Maps each connected NetworkPlayer to the id taken from PlayerManager.NextPlayerId; it is
    /// filled only by the server callbacks, so on a client MsgHandler falls back to
    /// PlayerManager.MyId.
    /// </summary>
    private Dictionary<NetworkPlayer, int> mNetworkPlayerRefsIdDict;
    public string ipAddr = "127.0.0.1";
    public int port = 16688;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; with DontDestroyOnLoad the same instance survives
    /// scene loads.
    /// </summary>
    public static NetController Instance;

    public NetInfos CurNetInfos {
        get {
            return this.mNetInfos;
        }
    }

    public bool IsServer {
        get {
            return this.mIsServer;
        }
    }

    void Awake ()
    {
        NetController.Instance = this;
        DontDestroyOnLoad (this.gameObject);
        this.Init ();
    }

    void OnDestroy ()
    {
        NetController.Instance = null;
    }

    private void Init ()
    {
        this.mNetWorkView = GetComponent <NetworkView> ();
        if (this.mNetWorkView == null) {
            this.mNetWorkView = gameObject.AddComponent<NetworkView> ();
        }
        // State synchronization is off, so the view carries RPCs only.
        this.mNetWorkView.stateSynchronization = NetworkStateSynchronization.Off;
        this.Reset ();
    }
    
    /// <summary>
    /// Called from Init and on disconnect; the dictionary object is kept and only cleared, while
    /// NetInfos is dropped until OnServerInitialized or OnConnectedToServer creates a new one.
    /// </summary>
    public void Reset ()
    {
        this.mNetInfos = null;
        this.mIsServer = false;
        if (this.mNetworkPlayerRefsIdDict == null) {
            this.mNetworkPlayerRefsIdDict = new Dictionary<NetworkPlayer, int> ();
        } else {
            this.mNetworkPlayerRefsIdDict.Clear ();
        }
    }

    //消息编码
    private string EncodeMsg (int msgId, object msgObj)
    {
        // A null payload becomes an empty Hashtable, so every encoded message has both a msgId and
        // a msg key; for example ConfirmPlayerId encodes msgId 1900 with msg holding playerId.
        Hashtable retObj = new Hashtable();
        retObj.Add("msgId", msgId);
        if(msgObj != null)
        {
            retObj.Add("msg",msgObj);
        }
        else
        {
            retObj.Add("msg", new Hashtable());
        }
        return MiniJSON.JsonEncode(retObj);
    }

    //发送消息
    private void SendMsg (string msg, NetUtils.MsgType msgType, NetworkPlayer targetPlayer)
    {
        if (this.mNetWorkView == null) {
            return;
        }
        
        // Each case names the RPC method the receiving peer runs; targetPlayer is read only for
        // TO_PLAYER, and callers of the other routes pass Network.player although it is ignored.
        switch (msgType) {
        case NetUtils.MsgType.TO_OTHER:
            this.mNetWorkView.RPC ("ClientMsgHandler", RPCMode.Others, msg);        
            break;
        case NetUtils.MsgType.TO_SERVER:
            this.mNetWorkView.RPC ("ServerMsgHandler", RPCMode.Server, msg);  
            break;
        case NetUtils.MsgType.TO_PLAYER:
            this.mNetWorkView.RPC ("SpecialPlayerMsgHandler", targetPlayer, msg);
            break;
        default:
            break;
        }
    }

    //处理消息
    private void MsgHandler (string msg, NetworkMessageInfo info)
    {
        double timestamp = info.timestamp;
        NetworkPlayer networkPlayer = info.sender;
        double deltaTimestamp = 0;
        int playerId = PlayerManager.MyId;
        // Only the server holds a per-sender id; otherwise the local id is used.
        if (this.mIsServer && this.mNetworkPlayerRefsIdDict.ContainsKey (networkPlayer)) {
            playerId= this.mNetworkPlayerRefsIdDict [networkPlayer];
        }

        Hashtable jsonObj = MiniJSON.JsonDecode(msg) as Hashtable;

        // Relies on mNetInfos created by OnServerInitialized or OnConnectedToServer. A sender not
        // registered there reads as 0 and UpdateNetPlayerTimestamp ignores it, so its messages are
        // never dropped.
        double lastTimestamp = this.mNetInfos.GetNetPlayerLastTimestamp (networkPlayer);
        // Drops out-of-order messages: with a stored 12.5, a message stamped 12.3 is dropped and
        // one stamped 12.8 passes with deltaTimestamp 0.3. The first message after registration
        // compares against 0, so its delta equals its own timestamp.
        if(timestamp < lastTimestamp)
        {
            Debug.Log ("Drop Msg : " + jsonObj ["msgId"]+ " ; ip : " + networkPlayer.ipAddress);
            return;
        }

        this.mNetInfos.UpdateNetPlayerTimestamp (networkPlayer,timestamp);
        deltaTimestamp = timestamp - lastTimestamp;
        // Time spent in transit: local network time minus the sender's send time.
        double transitionTime = Network.time - info.timestamp;
        // The Last fields are written before Dispatch so the handlers it reaches can read who sent
        // the message and when.
        this.mNetInfos.LastMsgSender = networkPlayer;
        this.mNetInfos.LastMsgSenderId = playerId;
        this.mNetInfos.LastMsgDeltaTime = deltaTimestamp;
        this.mNetInfos.LastMsgTransitionTime = transitionTime;
        this.mNetInfos.LastMsgTimestamp = timestamp;
        NetDispatcher.GetInstance().Dispatch(jsonObj);
    }

    //处理服务端自身消息
    private void ServerSelfMsgHandler (string msg)
    {
        // Local messages use the current time, the server's own player and zero delta and transit
        // time, and skip the stale check.
        double timestamp = Network.time;
        NetworkPlayer networkPlayer = Network.player;
        double deltaTimestamp = 0;
        int playerId = PlayerManager.MyId;
        
        Hashtable jsonObj = MiniJSON.JsonDecode(msg) as Hashtable;
        double transitionTime = 0;
        this.mNetInfos.LastMsgSender = networkPlayer;
        this.mNetInfos.LastMsgSenderId = playerId;
        this.mNetInfos.LastMsgDeltaTime = deltaTimestamp;
        this.mNetInfos.LastMsgTransitionTime = transitionTime;
        this.mNetInfos.LastMsgTimestamp = timestamp;
        NetDispatcher.GetInstance().Dispatch (jsonObj);
    }


    //发送玩家ID
    private void ConfirmPlayerId (NetworkPlayer player, int playerId)
    {
        Hashtable msg = new Hashtable ();
        msg.Add ("playerId", playerId);
        SendMsgToSpecialPlayer (NetMessage.CONFIRM_PLAYER_ID, msg, player);
    }

    //开启服务器
    public void StartServer ()
    {
        if (Network.peerType == NetworkPeerType.Disconnected) {
            Debug.Log ("Try to start server : port : " + this.port);
            // Success is reported later through OnServerInitialized.
            Network.InitializeServer (MAX_CONNETION_COUNT, this.port, false);
        }
    }

    public void BroadcastMsg (int msgId, object msgObj)
    {
        string msg = EncodeMsg (msgId, msgObj);
        // The local copy is handled first because RPCMode.Others reaches only the other peers.
        ServerSelfMsgHandler (msg);
        SendMsg (msg, NetUtils.MsgType.TO_OTHER, Network.player);
    }

    //发送消息至特定玩家
    public void SendMsgToSpecialPlayer (int msgId, object msgObj, NetworkPlayer targetPlayer)
    {
        string msg = EncodeMsg (msgId, msgObj);
        SendMsg (msg, NetUtils.MsgType.TO_PLAYER, targetPlayer);
    }

    //连接服务器
    public void ConnetToServer ()
    {
        if (Network.peerType == NetworkPeerType.Disconnected) {
            Debug.Log ("Try to connect : ip : " + this.ipAddr + " ; port : " + this.port);
            Network.Connect (this.ipAddr, this.port);
        }
    }

    //发送消息至服务器
    public void SendMsgToServer (int msgId, object msgObj)
    {
        string msg = EncodeMsg (msgId, msgObj);
        // On the server, messages addressed to the server are handled locally instead of sent.
        if (this.mIsServer) {
            ServerSelfMsgHandler (msg);
        } else {
            SendMsg (msg, NetUtils.MsgType.TO_SERVER, Network.player);
        }
    }
    
    /// <summary>
    /// All three RPC entry points share MsgHandler; their names must match the strings used in
    /// SendMsg.
    /// </summary>
    [RPC]
    private void ServerMsgHandler (string msg, NetworkMessageInfo info)
    {
        MsgHandler (msg, info);
    }

    [RPC]
    private void ClientMsgHandler (string msg, NetworkMessageInfo info)
    {
        MsgHandler (msg, info);
    }

    [RPC]
    private void SpecialPlayerMsgHandler (string msg, NetworkMessageInfo info)
    {
        MsgHandler (msg, info);
    }

    private void OnServerInitialized ()
    {
        // The server registers itself first, taking the next player id and storing it as
        // PlayerManager.MyId before the event fires.
        this.mNetInfos = new NetInfos ();
        this.mNetInfos.AddNetworkPlayer (Network.player);
        Debug.Log ("server = " + Network.player.ToString ());
        int playerId = PlayerManager.NextPlayerId;
        this.mNetworkPlayerRefsIdDict.Add (Network.player, playerId);
        PlayerManager.MyId = playerId;
        this.mIsServer = true;
        ClientEventManager.Instance.FireEvent (ClientEvent.CE_SERVER_INITIALIZED, new CE_NetworkPlayerArg (Network.player, playerId));
    }

    //监听到有用户连接上服务器
    private void OnPlayerConnected (NetworkPlayer player)
    {
        Debug.Log ("OnPlayerConnected : " + player.ipAddress + " ; player " + player.ToString ());
        // Registering the player in NetInfos starts its timestamp at 0; the dictionary Add below
        // throws if the same player is already mapped.
        this.mNetInfos.AddNetworkPlayer (player);
        
        int playerId = PlayerManager.NextPlayerId;
        this.mNetworkPlayerRefsIdDict.Add (player, playerId);
        // Only the new player is told its id.
        ConfirmPlayerId (player, playerId);
        ClientEventManager.Instance.FireEvent (ClientEvent.CE_PLAYER_CONNECTED, new CE_NetworkPlayerArg (player, playerId));
    }

    //监听到有用户断开与服务器的连接
    private void OnPlayerDisconnected (NetworkPlayer player)
    {
        Debug.Log ("OnPlayerDisconnected : " + player.ipAddress);
        this.mNetInfos.RemoveNetworkPlayer (player);

        // Clears the RPCs buffered for the departing player.
        Network.RemoveRPCs (player);
        // The event fires while the id is still mapped, then the mapping is removed.
        if (this.mNetworkPlayerRefsIdDict.ContainsKey (player)) {
            int playerId = this.mNetworkPlayerRefsIdDict [player];
            ClientEventManager.Instance.FireEvent (ClientEvent.CE_PLAYER_DISCONNECTED, new CE_NetworkPlayerArg (player, playerId));
            this.mNetworkPlayerRefsIdDict.Remove (player);
        }
    }

    //当与服务器断开连接时
    private void OnDisconnectedFromServer (NetworkDisconnection info)
    {
        this.Reset ();
    }

    //当成功连接服务器时
    private void OnConnectedToServer ()
    {
        // add networkPlayers
        this.mNetInfos = new NetInfos ();
        this.mNetInfos.AddNetworkPlayer (Network.player);
        // On a client, Network.connections[0] is the server, so NetInfos tracks this peer and the
        // server.
        this.mNetInfos.AddNetworkPlayer (Network.connections [0]);
        ClientEventManager.Instance.FireEvent (ClientEvent.CE_CONNECT_TO_SERVER, null);
    }

    //连接服务器失败
    private void OnFailedToConnect (NetworkConnectionError error)
    {
    }

    //退出程序时
    private void OnApplicationQuit ()
    {
        Debug.Log ("Quit");
        // Disconnects only when acting as client or server.
        if( Network.peerType == NetworkPeerType.Client || 
            Network.peerType == NetworkPeerType.Server )
        {
            Network.Disconnect ();   //断开连接
            Debug.Log ("Disconnect");
        }
    }
}
