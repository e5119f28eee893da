// Stand-in for the Unity engine's legacy networking: Network, NetworkView, [RPC], RPCMode, NetworkPlayer,
// NetworkMessageInfo and their enums. A small replacement over TCP: one stream per peer carrying
// length-prefixed frames (a handshake giving the client its index, then RPCs with the method name, the
// sender's Network.time and the string arguments). A server listens on loopback only, so nothing leaves
// the machine and its address is 127.0.0.1. Background threads queue what arrives; Network.Pump
// delivers it on the main thread, once per frame before Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }

    public enum NetworkConnectionError
    {
        NoError = 0,
        ConnectionFailed = 15,
        AlreadyConnectedToServer = 16,
        TooManyConnectedPlayers = 18,
        CreateSocketOrThreadFailure = -2
    }

    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }

    public enum NetworkStateSynchronization { Off = 0 }

    public enum RPCMode { Server = 0, Others = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPCAttribute : Attribute { }

    // The server is index 0, clients 1..n; players are equal when their indices are.
    public struct NetworkPlayer : IEquatable<NetworkPlayer>
    {
        private readonly int mIndex;
        private readonly string mIp;
        private readonly int mPort;

        internal NetworkPlayer(int index, string ip, int port)
        {
            mIndex = index;
            mIp = ip;
            mPort = port;
        }

        public string ipAddress { get { return mIp ?? ""; } }
        public int port { get { return mPort; } }
        // No NAT facilitator: the external address is the address itself.
        public string externalIP { get { return ipAddress; } }
        public int externalPort { get { return mPort; } }
        public string guid { get { return mIndex.ToString(CultureInfo.InvariantCulture); } }

        public bool Equals(NetworkPlayer other) { return mIndex == other.mIndex; }
        public override bool Equals(object obj) { return obj is NetworkPlayer p && Equals(p); }
        public override int GetHashCode() { return mIndex; }
        public override string ToString() { return mIndex.ToString(CultureInfo.InvariantCulture); }
    }

    public struct NetworkMessageInfo
    {
        private readonly double mTimestamp;
        private readonly NetworkPlayer mSender;

        internal NetworkMessageInfo(double timestamp, NetworkPlayer sender)
        {
            mTimestamp = timestamp;
            mSender = sender;
        }

        public double timestamp { get { return mTimestamp; } }
        public NetworkPlayer sender { get { return mSender; } }
    }

    public class NetworkView : Behaviour
    {
        public NetworkStateSynchronization stateSynchronization { get; set; }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            // On a client, RPCMode.Others reaches only the server, which runs the method but never
            // relays it; in Unity the server also forwards such an RPC to the other clients.
            Network.SendRPC(name, mode == RPCMode.Server, null, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            // A client holds only the server as a peer, so a target that is another client matches
            // no peer and the RPC is never sent; Unity routes such an RPC through the server.
            Network.SendRPC(name, false, target, args);
        }
    }

    public static class Network
    {
        private sealed class Peer
        {
            public readonly TcpClient Client;
            public readonly NetworkStream Stream;
            public NetworkPlayer Player;

            public Peer(TcpClient client)
            {
                Client = client;
                Client.NoDelay = true;
                Stream = client.GetStream();
            }

            public void Send(byte[] frame)
            {
                lock (this)
                {
                    try { Stream.Write(frame, 0, frame.Length); }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                }
            }
        }

        private const byte FRAME_HANDSHAKE = 0;
        private const byte FRAME_RPC = 1;

        private static readonly object sLock = new object();
        // Everything opened, so Disconnect and the process exit close it all.
        private static readonly List<IDisposable> sOpen = new List<IDisposable>();
        private static readonly ConcurrentQueue<KeyValuePair<int, Action>> sQueue = new ConcurrentQueue<KeyValuePair<int, Action>>();
        // Main-thread state: the connected peers (the clients on a server, the server on a client).
        private static readonly List<Peer> sPeers = new List<Peer>();
        private static NetworkPeerType sPeerType = NetworkPeerType.Disconnected;
        private static NetworkPlayer sPlayer = new NetworkPlayer(-1, "", 0);
        // Bumped by every start and stop; queued work of an older session is dropped.
        private static volatile int sSession;
        private static int sMaxConnections;
        private static int sNextIndex;
        private static int sAccepted;

        static Network()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => CloseAll();
        }

        public static NetworkPeerType peerType { get { return sPeerType; } }

        public static NetworkPlayer player { get { return sPlayer; } }

        public static NetworkPlayer[] connections
        {
            get { return sPeers.ConvertAll(p => p.Player).ToArray(); }
        }

        // A machine-wide monotonic clock, so every process on the machine reads the same time.
        public static double time
        {
            get { return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency; }
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (sPeerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
            TcpListener listener;
            try
            {
                // useNat is ignored here, while Unity goes through its NAT facilitator when it is
                // true.
                listener = new TcpListener(IPAddress.Loopback, listenPort);
                // A port closed a moment ago (its connections still in TIME_WAIT) can be listened on again.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to initialize network interface: " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            int session = ++sSession;
            lock (sLock)
            {
                sOpen.Add(listener.Server);
                sMaxConnections = connections;
                sNextIndex = 1;
                sAccepted = 0;
            }
            sPeerType = NetworkPeerType.Server;
            sPlayer = new NetworkPlayer(0, IPAddress.Loopback.ToString(), listenPort);
            StartThread(() => AcceptLoop(listener, session));
            SendCallback("OnServerInitialized");
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            if (sPeerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
            int session = ++sSession;
            sPeerType = NetworkPeerType.Connecting;
            StartThread(() => ConnectLoop(IP, remotePort, session));
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            NetworkPeerType was = sPeerType;
            Stop();
            if (was == NetworkPeerType.Server || was == NetworkPeerType.Client)
                SendCallback("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        // Nothing is buffered, so there is nothing to remove.
        public static void RemoveRPCs(NetworkPlayer playerToRemove)
        {
        }

        internal static void Pump()
        {
            for (int n = sQueue.Count; n > 0 && sQueue.TryDequeue(out KeyValuePair<int, Action> item); n--)
                if (item.Key == sSession) item.Value();
        }

        internal static void SendRPC(string name, bool toServer, NetworkPlayer? target, object[] args)
        {
            if (sPeerType != NetworkPeerType.Server && sPeerType != NetworkPeerType.Client) return;
            // Every argument travels as its invariant-culture string, with null becoming empty,
            // and the receiving [RPC] method is handed those strings; Unity keeps each supported
            // argument's type, such as int, float, Vector3 or Quaternion.
            string[] strings = new string[args == null ? 0 : args.Length];
            for (int i = 0; i < strings.Length; i++)
                strings[i] = Convert.ToString(args[i], CultureInfo.InvariantCulture) ?? "";
            double now = time;
            bool local = target.HasValue ? target.Value.Equals(sPlayer) : toServer && sPeerType == NetworkPeerType.Server;
            if (local)
            {
                Deliver(name, strings, new NetworkMessageInfo(now, sPlayer));
                return;
            }
            byte[] frame = Frame(w =>
            {
                w.Write(FRAME_RPC);
                w.Write(name);
                w.Write(now);
                w.Write(strings.Length);
                foreach (string s in strings) w.Write(s);
            });
            foreach (Peer peer in sPeers.ToArray())
                if (!target.HasValue || peer.Player.Equals(target.Value)) peer.Send(frame);
        }

        private static void AcceptLoop(TcpListener listener, int session)
        {
            while (true)
            {
                Peer peer;
                int index;
                try { peer = new Peer(listener.AcceptTcpClient()); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                lock (sLock)
                {
                    if (session != sSession)
                    {
                        peer.Client.Close();
                        return;
                    }
                    index = sAccepted < sMaxConnections ? sNextIndex++ : -1;
                    if (index >= 0)
                    {
                        sAccepted++;
                        sOpen.Add(peer.Client);
                    }
                }
                IPEndPoint remote = (IPEndPoint)peer.Client.Client.RemoteEndPoint;
                peer.Player = new NetworkPlayer(index, remote.Address.MapToIPv4().ToString(), remote.Port);
                peer.Send(Frame(w => { w.Write(FRAME_HANDSHAKE); w.Write(index); }));
                if (index < 0)
                {
                    peer.Client.Close();
                    continue;
                }
                Post(session, () =>
                {
                    sPeers.Add(peer);
                    SendCallback("OnPlayerConnected", peer.Player);
                });
                StartThread(() =>
                {
                    ReadLoop(peer, session);
                    lock (sLock)
                    {
                        if (session == sSession) sAccepted--;
                        sOpen.Remove(peer.Client);
                    }
                    peer.Client.Close();
                    Post(session, () =>
                    {
                        if (sPeers.Remove(peer)) SendCallback("OnPlayerDisconnected", peer.Player);
                    });
                });
            }
        }

        private static void ConnectLoop(string ip, int port, int session)
        {
            TcpClient client = new TcpClient();
            lock (sLock)
            {
                if (session != sSession) return;
                sOpen.Add(client);
            }
            int index;
            Peer server;
            try
            {
                client.Connect(ip, port);
                server = new Peer(client);
                BinaryReader reader = ReadFrame(server.Stream);
                if (reader.ReadByte() != FRAME_HANDSHAKE) throw new IOException("no handshake");
                index = reader.ReadInt32();
            }
            catch (Exception)
            {
                client.Close();
                Failed(session, NetworkConnectionError.ConnectionFailed);
                return;
            }
            if (index < 0)
            {
                client.Close();
                Failed(session, NetworkConnectionError.TooManyConnectedPlayers);
                return;
            }
            IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
            IPEndPoint local = (IPEndPoint)client.Client.LocalEndPoint;
            server.Player = new NetworkPlayer(0, remote.Address.MapToIPv4().ToString(), remote.Port);
            NetworkPlayer me = new NetworkPlayer(index, local.Address.MapToIPv4().ToString(), local.Port);
            Post(session, () =>
            {
                sPeerType = NetworkPeerType.Client;
                sPlayer = me;
                sPeers.Add(server);
                SendCallback("OnConnectedToServer");
            });
            ReadLoop(server, session);
            client.Close();
            Post(session, () =>
            {
                Stop();
                SendCallback("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
            });
        }

        private static void Failed(int session, NetworkConnectionError error)
        {
            Post(session, () =>
            {
                Stop();
                SendCallback("OnFailedToConnect", error);
            });
        }

        // Queues the peer's RPCs until its stream ends.
        private static void ReadLoop(Peer peer, int session)
        {
            while (true)
            {
                BinaryReader reader;
                try { reader = ReadFrame(peer.Stream); }
                catch (IOException) { return; }
                catch (ObjectDisposedException) { return; }
                if (reader.ReadByte() != FRAME_RPC) continue;
                string name = reader.ReadString();
                double timestamp = reader.ReadDouble();
                string[] args = new string[reader.ReadInt32()];
                for (int i = 0; i < args.Length; i++) args[i] = reader.ReadString();
                NetworkMessageInfo info = new NetworkMessageInfo(timestamp, peer.Player);
                Post(session, () => Deliver(name, args, info));
            }
        }

        private static byte[] Frame(Action<BinaryWriter> write)
        {
            MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body)) write(w);
            byte[] bytes = body.ToArray();
            byte[] frame = new byte[bytes.Length + 4];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), bytes.Length);
            Buffer.BlockCopy(bytes, 0, frame, 4, bytes.Length);
            return frame;
        }

        private static BinaryReader ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            return new BinaryReader(new MemoryStream(ReadExactly(stream, BitConverter.ToInt32(head, 0))));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        private static void Post(int session, Action action)
        {
            sQueue.Enqueue(new KeyValuePair<int, Action>(session, action));
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        // Back to a clean, disconnected peer.
        private static void Stop()
        {
            sSession++;
            CloseAll();
            sPeers.Clear();
            sQueue.Clear();
            sPeerType = NetworkPeerType.Disconnected;
            sPlayer = new NetworkPlayer(-1, "", 0);
        }

        private static void CloseAll()
        {
            lock (sLock)
            {
                foreach (IDisposable d in sOpen)
                {
                    try { d.Dispose(); }
                    catch (IOException) { }
                    catch (SocketException) { }
                }
                sOpen.Clear();
            }
        }

        // An RPC goes to the [RPC] method of that name on the components beside this peer's NetworkViews.
        private static void Deliver(string name, string[] args, NetworkMessageInfo info)
        {
            // Unity runs an RPC only on the scripts beside the NetworkView whose view ID sent it;
            // here every MonoBehaviour in the scene that has any NetworkView and a matching [RPC]
            // method is called.
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (mb.GetComponent<NetworkView>() == null) continue;
                MethodInfo m = Engine.FindMessage(mb.GetType(), name);
                if (m == null || !m.IsDefined(typeof(RPCAttribute), true)) continue;
                object[] call = new object[args.Length + 1];
                args.CopyTo(call, 0);
                call[args.Length] = info;
                int count = m.GetParameters().Length;
                if (count == call.Length) Invoke(mb, m, call);
                else if (count == args.Length) Invoke(mb, m, args);
            }
        }

        // A callback goes to every active MonoBehaviour that has a method of that name.
        private static void SendCallback(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
            {
                MethodInfo m = Engine.FindMessage(mb.GetType(), name);
                if (m == null) continue;
                int count = m.GetParameters().Length;
                if (count == args.Length) Invoke(mb, m, args);
                else if (count == 0) Invoke(mb, m, null);
            }
        }

        private static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException?.ToString());
                Engine.ExceptionHandler?.Invoke(e.InnerException);
            }
        }
    }
}
