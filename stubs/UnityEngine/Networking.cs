// Part of the stand-in for the Unity engine: UNet (UnityEngine.Networking), doing its work for real over loopback sockets.
// This device is EngineHost.NetworkAddress (127.0.0.x). Discovery sends UDP datagrams to each address 127.0.0.1 ..
// 127.0.0.N (N = EngineHost.BroadcastAddressCount, plus this device's own address) on broadcastPort, so a device hears
// its own broadcast as well as the others'. The game connection is TCP, each message framed as [int32 payload length]
// [int16 msgType][payload], little-endian. Background threads only read sockets; what they read is queued and handled
// on the main thread in the frame loop (NetworkLoop.Update), where every callback and handler runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Carries UNet-style game traffic and discovery between devices: NetworkManager starts a
    /// NetworkServer, a NetworkClient, or both linked in-process, and registers its virtual
    /// callbacks as their Connect and Disconnect handlers. Reader threads post accepted sockets,
    /// received frames and lost links to NetworkLoop, whose Update runs them and the due discovery
    /// broadcasts on the main thread. NetworkConnection frames each send and reads frames until the
    /// socket fails, then handles one Disconnect. NetworkServer.Spawn records the object and sends
    /// its prefab name and pose to every remote connection, and sends the same to connections
    /// accepted later; NetworkClient then instantiates the matching prefab from
    /// NetworkManager.spawnPrefabs. NetworkTransport.Shutdown closes discovery hosts, clients and
    /// the server without callbacks.
    /// </summary>
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public static class MsgType
    {
        public const short ObjectSpawn = 3;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Highest = 47;
    }

    // The engine's side: network input queued for the main thread, addresses, framing and dispatch.
    internal static class NetworkLoop
    {
        static readonly ConcurrentQueue<Action> s_inbox = new ConcurrentQueue<Action>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        internal static readonly byte[] s_empty = new byte[0];

        internal static long Now => s_clock.ElapsedMilliseconds;
        internal static void Post(Action action) => s_inbox.Enqueue(action);
        internal static void Run(string name, ThreadStart body) => new Thread(body) { IsBackground = true, Name = name }.Start();

        // Each frame, from the player loop: the due discovery broadcasts, then what arrived since the last frame.
        internal static void Update()
        {
            NetworkDiscovery.SendDue();
            for (int n = s_inbox.Count; n > 0 && s_inbox.TryDequeue(out Action action); n--) Engine.Guard(null, action);
        }

        // EngineHost.ResetScene: every socket closed, queued input and registrations dropped.
        internal static void Reset()
        {
            NetworkTransport.Shutdown();
            while (s_inbox.TryDequeue(out _)) { }
            NetworkServer.s_handlers.Clear();
            NetworkManager.singleton = null;
        }

        internal static IPAddress LocalAddress => Parse(EngineHost.NetworkAddress) ?? IPAddress.Loopback;

        // An IPv4 loopback address from "localhost", "127.0.0.x" or UNet's "::ffff:127.0.0.x"; null for anything else.
        internal static IPAddress Parse(string address)
        {
            if (address == "localhost") return IPAddress.Loopback;
            if (!IPAddress.TryParse(address ?? "", out IPAddress ip)) return null;
            if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
            return ip.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(ip) ? ip : null;
        }

        // Addresses as UNet reported them on a dual-stack device.
        internal static string Format(EndPoint endPoint) => "::ffff:" + ((IPEndPoint)endPoint).Address.MapToIPv4();

        internal static byte[] Serialize(MessageBase message)
        {
            var writer = new NetworkWriter();
            message?.Serialize(writer);
            return writer.ToArray();
        }

        internal static void Dispatch(Dictionary<short, NetworkMessageDelegate> handlers, NetworkConnection conn, short msgType, byte[] payload)
        {
            if (handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
                handler(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(payload) });
            else if (msgType > MsgType.Highest)
                Debug.LogWarning("Unknown message ID " + msgType + " connId:" + conn.connectionId);
        }
    }

    public class NetworkWriter
    {
        readonly MemoryStream m_stream = new MemoryStream();
        readonly BinaryWriter m_writer;

        public NetworkWriter() { m_writer = new BinaryWriter(m_stream); }
        public byte[] ToArray() { m_writer.Flush(); return m_stream.ToArray(); }

        /// <summary>
        /// The length goes first as a packed uint here, where Unity's NetworkWriter writes a
        /// two-byte length, so strings are not laid out as on Unity's wire.
        /// </summary>
        public void Write(string value) => WriteBytesFull(Encoding.UTF8.GetBytes(value ?? ""));
        public void Write(int value) => m_writer.Write(value);
        public void Write(float value) => m_writer.Write(value);
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }

        // 7 bits a byte, low bits first; a set top bit means another byte follows.
        public void WritePackedUInt32(uint value)
        {
            // A plain 7-bit varint here; Unity's WritePackedUInt32 uses a different
            // variable-length encoding, so the same value can differ in size and bytes from
            // Unity's.
            for (; value >= 0x80; value >>= 7) m_writer.Write((byte)(value | 0x80));
            m_writer.Write((byte)value);
        }

        // The length (packed) then the bytes.
        public void WriteBytesFull(byte[] buffer)
        {
            WritePackedUInt32((uint)(buffer?.Length ?? 0));
            if (buffer != null) m_writer.Write(buffer);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader m_reader;

        public NetworkReader(byte[] buffer) { m_reader = new BinaryReader(new MemoryStream(buffer ?? NetworkLoop.s_empty)); }

        public string ReadString() => Encoding.UTF8.GetString(ReadBytesAndSize());
        public int ReadInt32() => m_reader.ReadInt32();
        public float ReadSingle() => m_reader.ReadSingle();
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                byte b = m_reader.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
            throw new IOException("Bad packed uint");
        }

        public byte[] ReadBytesAndSize()
        {
            int count = (int)ReadPackedUInt32();
            byte[] bytes = m_reader.ReadBytes(count);
            return bytes.Length == count ? bytes : throw new EndOfStreamException();
        }
    }

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var message = new TMsg();
            message.Deserialize(reader);
            return message;
        }
    }

    // One end of a link: a TCP socket, or (the host and its own client) one of an in-process pair, each delivering
    // through the queue to its owner's handler.
    public class NetworkConnection
    {
        public int connectionId;
        public string address;

        internal bool m_open = true;
        internal Socket m_socket;
        internal NetworkConnection m_peer;
        internal Action<NetworkConnection, short, byte[]> m_handle;


        public virtual bool Send(short msgType, MessageBase msg) => SendBytes(msgType, NetworkLoop.Serialize(msg));

        // Closes the link: the other side handles a Disconnect, this side none.
        public virtual void Disconnect() => Close();

        internal bool SendBytes(short msgType, byte[] payload)
        {
            if (!m_open) return false;
            NetworkConnection peer = m_peer;
            if (peer != null) { NetworkLoop.Post(() => { if (peer.m_open) peer.m_handle(peer, msgType, payload); }); return true; }
            var frame = new byte[6 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            BitConverter.GetBytes(msgType).CopyTo(frame, 4);
            payload.CopyTo(frame, 6);
            try
            {
                for (int sent = 0; sent < frame.Length;) sent += m_socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                return true;
            }
            catch (Exception) { return false; } // the reading thread reports the lost link
        }

        internal void Close()
        {
            if (!m_open) return;
            m_open = false;
            try { m_socket?.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            m_socket?.Close();
            if (m_peer != null) NetworkLoop.Post(m_peer.Lost);
        }

        // The other side closed or dropped the link.
        internal void Lost()
        {
            if (!m_open) return;
            Close();
            m_handle(this, MsgType.Disconnect, NetworkLoop.s_empty);
        }

        internal void StartReading()
        {
            Socket socket = m_socket;
            NetworkLoop.Run("UNet read", () =>
            {
                try
                {
                    var reader = new BinaryReader(new NetworkStream(socket));
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        short msgType = reader.ReadInt16();
                        byte[] payload = reader.ReadBytes(Math.Max(0, length));
                        if (payload.Length != length) break;
                        NetworkLoop.Post(() => { if (m_open) m_handle(this, msgType, payload); });
                    }
                }
                catch (Exception) { }
                NetworkLoop.Post(Lost);
            });
        }
    }

    public class NetworkClient
    {
        internal static readonly List<NetworkClient> s_clients = new List<NetworkClient>();

        readonly Dictionary<short, NetworkMessageDelegate> m_handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly List<GameObject> m_spawned = new List<GameObject>();
        NetworkConnection m_connection;
        Socket m_connecting;

        public bool isConnected => m_connection != null && m_connection.m_open;

        // One handler an id: a later registration replaces the earlier, the manager's own Connect/Disconnect ones included.
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_handlers[msgType] = handler;

        public bool Send(short msgType, MessageBase msg) => isConnected && m_connection.SendBytes(msgType, NetworkLoop.Serialize(msg));

        // Connects from this device's address in the background; Connect (or, when refused, Disconnect) is handled later.
        public void Connect(string serverIp, int serverPort)
        {
            IPAddress ip = NetworkLoop.Parse(serverIp);
            var socket = m_connecting = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s_clients.Add(this);
            NetworkLoop.Run("UNet connect", () =>
            {
                string error = null;
                try { socket.Bind(new IPEndPoint(NetworkLoop.LocalAddress, 0)); socket.Connect(ip ?? throw new ArgumentException("not a loopback address"), serverPort); }
                catch (Exception e) { error = e.Message; }
                NetworkLoop.Post(() => Connected(socket, error, serverIp + ":" + serverPort));
            });
        }

        void Connected(Socket socket, string error, string server)
        {
            if (m_connecting != socket) { socket.Close(); return; }
            m_connecting = null;
            m_connection = new NetworkConnection { connectionId = 1, address = server, m_socket = socket, m_handle = Handle };
            if (error != null) { Debug.LogWarning("NetworkClient could not connect to " + server + ": " + error); m_connection.Lost(); return; }
            m_connection.address = NetworkLoop.Format(socket.RemoteEndPoint);
            m_connection.StartReading();
            Handle(m_connection, MsgType.Connect, NetworkLoop.s_empty);
        }

        // The host's own client, linked in-process to the server.
        internal void ConnectLocal(NetworkConnection toServer)
        {
            toServer.m_handle = Handle;
            m_connection = toServer;
            s_clients.Add(this);
            NetworkLoop.Post(() => { if (toServer.m_open) Handle(toServer, MsgType.Connect, NetworkLoop.s_empty); });
        }

        // Closes the link (no callback on this side) and destroys the objects the server spawned here.
        public void Disconnect()
        {
            s_clients.Remove(this);
            m_connecting?.Close();
            m_connecting = null;
            m_connection?.Close();
            foreach (GameObject go in m_spawned) Object.Destroy(go);
            m_spawned.Clear();
        }

        void Handle(NetworkConnection conn, short msgType, byte[] payload)
        {
            if (msgType == MsgType.ObjectSpawn) Spawned(new NetworkReader(payload));
            else NetworkLoop.Dispatch(m_handlers, conn, msgType, payload);
        }

        // Instantiates the prefab of the spawned object's name from NetworkManager.spawnPrefabs, where the server has it.
        void Spawned(NetworkReader reader)
        {
            string prefabName = reader.ReadString();
            Vector3 position = reader.ReadVector3();
            Quaternion rotation = reader.ReadQuaternion();
            GameObject prefab = NetworkManager.singleton == null ? null : NetworkManager.singleton.spawnPrefabs.Find(p => p != null && p.name == prefabName);
            if (prefab == null) { Debug.LogError("Failed to spawn server object: no prefab '" + prefabName + "' in NetworkManager.spawnPrefabs"); return; }
            GameObject go = Object.Instantiate(prefab, position, rotation);
            NetworkIdentity.Of(go).m_isClient = true;
            m_spawned.Add(go);
        }
    }

    public static class NetworkServer
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> s_handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly List<NetworkConnection> s_connections = new List<NetworkConnection>();
        static readonly List<GameObject> s_spawned = new List<GameObject>();
        static Socket s_listener;
        static NetworkConnection s_local;
        static int s_nextConnectionId;

        public static bool active { get; private set; }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => s_handlers[msgType] = handler;

        // To every connection, the host's own client included.
        public static bool SendToAll(short msgType, MessageBase msg)
        {
            byte[] payload = NetworkLoop.Serialize(msg);
            bool ok = true;
            foreach (NetworkConnection conn in s_connections.ToArray()) ok &= conn.SendBytes(msgType, payload);
            return ok;
        }

        // Remote clients (and those connecting later) instantiate the prefab of the object's name, "(Clone)" removed.
        public static void Spawn(GameObject obj)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active."); return; }
            NetworkIdentity identity = NetworkIdentity.Of(obj);
            identity.m_isClient = s_local != null && s_local.m_open;
            s_spawned.Add(obj);
            foreach (NetworkConnection conn in s_connections.ToArray()) SendSpawn(conn, obj);
        }

        static void SendSpawn(NetworkConnection conn, GameObject obj)
        {
            if (obj == null || conn.m_peer != null) return;
            string prefabName = obj.name;
            while (prefabName.EndsWith("(Clone)", StringComparison.Ordinal)) prefabName = prefabName.Substring(0, prefabName.Length - 7).TrimEnd();
            var writer = new NetworkWriter();
            writer.Write(prefabName);
            writer.Write(obj.transform.position);
            writer.Write(obj.transform.rotation);
            conn.SendBytes(MsgType.ObjectSpawn, writer.ToArray());
        }

        // Listens on this device's address (EngineHost.NetworkAddress).
        internal static bool Listen(int port)
        {
            Shutdown();
            var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try { listener.Bind(new IPEndPoint(NetworkLoop.LocalAddress, port)); listener.Listen(8); }
            catch (SocketException e) { listener.Close(); Debug.LogError("NetworkServer could not listen on " + NetworkLoop.LocalAddress + ":" + port + ": " + e.Message); return false; }
            s_listener = listener;
            active = true;
            NetworkLoop.Run("UNet accept", () =>
            {
                try
                {
                    while (true)
                        if (listener.Poll(200000, SelectMode.SelectRead)) { Socket socket = listener.Accept(); NetworkLoop.Post(() => Accepted(listener, socket)); }
                }
                catch (Exception) { } // closed
            });
            return true;
        }

        static void Accepted(Socket listener, Socket socket)
        {
            if (s_listener != listener) { socket.Close(); return; }
            var conn = new NetworkConnection { connectionId = ++s_nextConnectionId, address = NetworkLoop.Format(socket.RemoteEndPoint), m_socket = socket, m_handle = Handle };
            s_connections.Add(conn);
            foreach (GameObject obj in s_spawned) SendSpawn(conn, obj);
            conn.StartReading();
            Handle(conn, MsgType.Connect, NetworkLoop.s_empty);
        }

        // The host's own client: connection 0 here, whose Connect is handled on the next frame, before the client's.
        internal static void ConnectLocalClient(NetworkClient client)
        {
            NetworkConnection local = s_local = new NetworkConnection { connectionId = 0, address = "localClient", m_handle = Handle };
            local.m_peer = new NetworkConnection { connectionId = 0, address = "localServer", m_peer = local };
            s_connections.Add(local);
            NetworkLoop.Post(() => { if (local.m_open) Handle(local, MsgType.Connect, NetworkLoop.s_empty); });
            client.ConnectLocal(local.m_peer);
        }

        static void Handle(NetworkConnection conn, short msgType, byte[] payload)
        {
            if (msgType == MsgType.Disconnect) s_connections.Remove(conn);
            NetworkLoop.Dispatch(s_handlers, conn, msgType, payload);
        }

        // Closes the listener and every connection (no callbacks on this side) and destroys the spawned objects.
        internal static void Shutdown()
        {
            active = false;
            s_listener?.Close();
            s_listener = null;
            foreach (NetworkConnection conn in s_connections.ToArray()) conn.Close();
            s_connections.Clear();
            s_local = null;
            foreach (GameObject obj in s_spawned) Object.Destroy(obj);
            s_spawned.Clear();
        }
    }

    public static class NetworkTransport
    {
        static readonly Dictionary<int, Action> s_hosts = new Dictionary<int, Action>();
        static int s_nextHostId;

        /// <summary>
        /// Does nothing here; in Unity, Init sets up the transport layer before any host is added.
        /// </summary>
        public static void Init() { }

        // Every socket closes, without callbacks: discovery hosts, clients and the server.
        public static void Shutdown()
        {
            foreach (int hostId in new List<int>(s_hosts.Keys)) RemoveHost(hostId);
            foreach (NetworkClient client in NetworkClient.s_clients.ToArray()) client.Disconnect();
            NetworkServer.Shutdown();
        }

        internal static int AddHost(Action close) { s_hosts[s_nextHostId] = close; return s_nextHostId++; }

        public static bool RemoveHost(int hostId)
        {
            if (!s_hosts.TryGetValue(hostId, out Action close)) return false;
            s_hosts.Remove(hostId);
            close();
            return true;
        }

        public static void StopBroadcastDiscovery() => NetworkDiscovery.StopSending();
    }

    public class NetworkManager : MonoBehaviour
    {
        // Set when a manager wakes in the scene (whatever Awake a subclass declares) and when one starts.
        public static NetworkManager singleton;

        public NetworkClient client;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        // The prefabs NetworkServer.Spawn can name: a client instantiates the one of the spawned object's name.
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        internal override void EngineAwake() { if (singleton == null) singleton = this; base.EngineAwake(); }

        // Listens on this device's address (EngineHost.NetworkAddress) at networkPort.
        public bool StartServer()
        {
            singleton = this;
            if (!NetworkServer.Listen(networkPort)) return false;
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            OnStartServer();
            return true;
        }

        // The server and a local client linked to it in-process; null when the server cannot listen.
        public virtual NetworkClient StartHost() => StartServer() ? NewClient(c => NetworkServer.ConnectLocalClient(c)) : null;

        // Connects over TCP to networkAddress:networkPort.
        public NetworkClient StartClient()
        {
            singleton = this;
            return NewClient(c => c.Connect(networkAddress, networkPort));
        }

        NetworkClient NewClient(Action<NetworkClient> connect)
        {
            client = new NetworkClient();
            client.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
            client.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            connect(client);
            return client;
        }

        public void StopHost() { StopClient(); StopServer(); }

        public void StopClient()
        {
            if (client == null) return;
            OnStopClient();
            client.Disconnect();
            client = null;
        }

        public void StopServer() => NetworkServer.Shutdown();

        public virtual void OnStartServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        /// <summary>
        /// Empty here; Unity's default destroys the players of the disconnected connection.
        /// </summary>
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        /// <summary>
        /// Empty here; Unity's default marks the client ready and, with autoCreatePlayer set, adds
        /// a player.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientNotReady(NetworkConnection conn) { }
        /// <summary>
        /// Empty here; Unity's default stops the client.
        /// </summary>
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        static readonly List<NetworkDiscovery> s_broadcasting = new List<NetworkDiscovery>();

        public int broadcastPort { get; set; } = 47777;
        public int broadcastKey { get; set; } = 2222;
        public int broadcastVersion { get; set; } = 1;
        public int broadcastSubVersion { get; set; } = 1;
        public int broadcastInterval { get; set; } = 1000;
        public string broadcastData { get; set; } = "HELLO";
        public int hostId { get; set; } = -1;
        public bool running { get; private set; }
        public bool isServer { get; private set; }

        [NonSerialized] Socket m_socket;
        [NonSerialized] byte[] m_datagram;
        [NonSerialized] long m_nextSend;

        /// <summary>
        /// Always true here and opens nothing; Unity's Initialize prepares the broadcast payload
        /// and returns false when broadcastData is too long.
        /// </summary>
        public bool Initialize() => true;

        // Sends broadcastData as it is now, at once and then every broadcastInterval milliseconds of real time.
        public bool StartAsServer()
        {
            if (!Open(0)) return false;
            var writer = new NetworkWriter();
            writer.Write(broadcastKey);
            writer.Write(broadcastVersion);
            writer.Write(broadcastSubVersion);
            writer.Write(broadcastData);
            m_datagram = writer.ToArray();
            isServer = true;
            m_nextSend = NetworkLoop.Now;
            s_broadcasting.Add(this);
            SendDue();
            return true;
        }

        // Listens on this device's address at broadcastPort; datagrams of another key or version are ignored.
        public bool StartAsClient()
        {
            if (!Open(broadcastPort)) return false;
            Socket socket = m_socket;
            NetworkLoop.Run("UNet discovery", () =>
            {
                var buffer = new byte[2048];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] datagram;
                    try { datagram = new byte[socket.ReceiveFrom(buffer, ref from)]; }
                    catch (Exception) { if (m_socket == socket) continue; return; } // closed
                    Array.Copy(buffer, datagram, datagram.Length);
                    try
                    {
                        var reader = new NetworkReader(datagram);
                        if (reader.ReadInt32() != broadcastKey || reader.ReadInt32() != broadcastVersion || reader.ReadInt32() != broadcastSubVersion) continue;
                        string data = reader.ReadString(), address = NetworkLoop.Format(from);
                        NetworkLoop.Post(() => { if (m_socket == socket && !m_destroyed) OnReceivedBroadcast(address, data); });
                    }
                    catch (Exception) { } // not a discovery datagram
                }
            });
            return true;
        }

        bool Open(int port)
        {
            if (running) { Debug.LogWarning("NetworkDiscovery already started"); return false; }
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try { socket.Bind(new IPEndPoint(NetworkLoop.LocalAddress, port)); }
            catch (SocketException e) { socket.Close(); Debug.LogError("NetworkDiscovery could not bind " + NetworkLoop.LocalAddress + ":" + port + ": " + e.Message); return false; }
            m_socket = socket;
            running = true;
            hostId = NetworkTransport.AddHost(Close);
            return true;
        }

        // Stops and closes this discovery's host; hostId is -1 afterwards.
        public void StopBroadcast() { if (!NetworkTransport.RemoveHost(hostId)) Close(); }

        void Close()
        {
            Socket socket = m_socket;
            m_socket = null;
            socket?.Close();
            s_broadcasting.Remove(this);
            hostId = -1;
            running = isServer = false;
        }

        internal override void EngineDestroy() { if (running) StopBroadcast(); base.EngineDestroy(); }

        internal static void StopSending() => s_broadcasting.Clear();

        internal static void SendDue()
        {
            foreach (NetworkDiscovery d in s_broadcasting.ToArray())
            {
                if (NetworkLoop.Now < d.m_nextSend) continue;
                d.m_nextSend = NetworkLoop.Now + Math.Max(1, d.broadcastInterval);
                var targets = new List<IPAddress> { NetworkLoop.LocalAddress };
                for (int i = 1; i <= Math.Min(254, EngineHost.BroadcastAddressCount); i++)
                {
                    var target = new IPAddress(new byte[] { 127, 0, 0, (byte)i });
                    if (!targets.Contains(target)) targets.Add(target);
                }
                foreach (IPAddress target in targets)
                    try { d.m_socket.SendTo(d.m_datagram, new IPEndPoint(target, d.broadcastPort)); }
                    catch (SocketException) { } // nobody there
            }
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal bool m_isClient;

        public bool isClient => m_isClient;

        internal static NetworkIdentity Of(GameObject go) => go.GetComponent<NetworkIdentity>() ?? go.AddComponent<NetworkIdentity>();
    }

    // isClient follows the object's NetworkIdentity, set where NetworkServer.Spawn and the client's spawn made it.
    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity Identity => GetComponent<NetworkIdentity>();

        public bool isClient => Identity?.isClient ?? false;
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase { }
}
