// Part of the stand-in for the Unity engine: the UNet networking API (UnityEngine.Networking), declared for the build; the bodies do nothing yet.
using System;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public static class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
    }

    public class NetworkReader
    {
        public string ReadString() => null;
        public int ReadInt32() => 0;
        public float ReadSingle() => 0f;
        public uint ReadPackedUInt32() => 0;
        public Vector3 ReadVector3() => default;
        public Quaternion ReadQuaternion() => default;
        public byte[] ReadBytesAndSize() => null;
    }

    public class NetworkWriter
    {
        public void Write(string value) { }
        public void Write(int value) { }
        public void Write(float value) { }
        public void Write(Vector3 value) { }
        public void Write(Quaternion value) { }
        public void WritePackedUInt32(uint value) { }
        public void WriteBytesFull(byte[] value) { }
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

    public class NetworkConnection
    {
        public int connectionId;
        public string address;

        public virtual void Disconnect() { }
    }

    public class NetworkClient
    {
        public bool isConnected => false;
        public NetworkConnection connection => null;

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { }
        public bool Send(short msgType, MessageBase msg) => false;
    }

    public static class NetworkServer
    {
        public static bool active => false;

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { }
        public static bool SendToAll(short msgType, MessageBase msg) => false;
        public static void Spawn(GameObject obj) { }
    }

    public static class NetworkTransport
    {
        public static void Init() { }
        public static void Shutdown() { }
        public static bool RemoveHost(int hostId) => false;
        public static void StopBroadcastDiscovery() { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public NetworkClient client;
        public string networkAddress = "localhost";
        public int networkPort = 7777;

        public virtual NetworkClient StartHost() => null;
        public NetworkClient StartClient() => null;
        public bool StartServer() => false;
        public void StopHost() { }
        public void StopClient() { }
        public void StopServer() { }

        public virtual void OnStartServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientNotReady(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        public int broadcastPort { get; set; } = 47777;
        public int broadcastKey { get; set; } = 2222;
        public int broadcastVersion { get; set; } = 1;
        public int broadcastSubVersion { get; set; } = 1;
        public int broadcastInterval { get; set; } = 1000;
        public string broadcastData { get; set; } = "HELLO";
        public int hostId { get; set; } = -1;
        public bool running { get; private set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }

        public bool Initialize() => false;
        public bool StartAsClient() => false;
        public bool StartAsServer() => false;
        public void StopBroadcast() { }
        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        public bool isServer => false;
        public bool isClient => false;
        public bool isLocalPlayer => false;
        public bool hasAuthority => false;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => false;
        public bool isClient => false;
        public bool isLocalPlayer => false;
        public bool hasAuthority => false;
        public NetworkConnection connectionToServer => null;
        public NetworkConnection connectionToClient => null;
    }

    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { public string hook; }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase { }
}
