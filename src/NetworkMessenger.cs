/*
 * Routes game messages between host and clients. The host registers server handlers that count
 * ready players and rebroadcast most other messages to every client through MirrorMessage. Each
 * client registers handlers that turn incoming messages into NetworkEvents calls, and for several
 * types it drops messages stamped with its own peer id, so a device ignores its own echoed
 * updates. SendNetworkMessage stamps MirroredMessage payloads with the local peer id and sends
 * through NetworkManager's client, so host and clients send the same way.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Core.Utils;

public class NetworkMessenger : BaseBehaviour
{
    /// <summary>
    /// Message ids shared by both sides; one id selects both the server handler and the client
    /// handler, so host and clients must agree on these values.
    /// </summary>
    public const short GAME_READY = 100;
    public const short GAME_START = 101;
    public const short GAME_FINISHED = 102;
    
    public const short PLAYER_READY = 200; 

    public const short MAP_SYNC_DONE = 300;
    public const short MAP_POSITION = 301;
    public const short SHARE_PLAYER_ID = 302;

    public const short PLANK_STARTED = 350;
    public const short PLANK_DONE = 351;

    public const short REMATCH_REQUEST = 352;

    private bool m_isHost;
    /// <summary>
    /// PLAYER_READY messages counted on the host since the last GAME_START.
    /// </summary>
    private int m_playersReady;

    private EllavioNetworkManager m_netManager;

    protected override void Awake()
    {
        // HandlePlayerReady reads RequiredPlayers from this component, so it must sit on the same
        // GameObject.
        m_netManager = GetComponent<EllavioNetworkManager>();
    }

    public void RegisterServerMessages()
    {
        m_isHost = true;

        // Only PLAYER_READY is consumed on the host; the ids below are rebroadcast to all clients,
        // including the one that sent them.
        NetworkServer.RegisterHandler(PLAYER_READY , HandlePlayerReady);

        NetworkServer.RegisterHandler(MAP_SYNC_DONE, MirrorMessage);
        NetworkServer.RegisterHandler(MAP_POSITION, MirrorMessage);
        NetworkServer.RegisterHandler(SHARE_PLAYER_ID, MirrorMessage);

        NetworkServer.RegisterHandler(PLANK_STARTED, MirrorMessage);
        NetworkServer.RegisterHandler(PLANK_DONE, MirrorMessage);
        NetworkServer.RegisterHandler(REMATCH_REQUEST, MirrorMessage);
    }

    public void RegisterClientMessages()
    {
        // Needs NetworkManager.singleton.client to exist already, since handlers are registered on
        // it directly.
        NetworkClient client = NetworkManager.singleton.client;
        client.RegisterHandler(MsgType.Disconnect, HandleDisconnection);
        client.RegisterHandler(GAME_READY, HandleGameReady);
        client.RegisterHandler(GAME_START, HandleGameStart);
        client.RegisterHandler(MAP_POSITION, HandleMapPosition);
        client.RegisterHandler(SHARE_PLAYER_ID, HandlePlayerIdShared);
        client.RegisterHandler(MAP_SYNC_DONE, HandleMapSync);
        client.RegisterHandler(PLANK_STARTED, HandlePlankStarted);
        client.RegisterHandler(PLANK_DONE, HandlePlankDone);
        client.RegisterHandler(GAME_FINISHED, HandleGameFinished);
        client.RegisterHandler(REMATCH_REQUEST, HandleRematchRequested);
    }

    /// <summary>
    /// Sends a message.
    /// If server, will route from host to all clients.
    /// If client, will route from client to host/server.
    /// </summary>
    public static void SendNetworkMessage(short messageId, MessageBase message = null)
    {
        // Without a NetworkManager the message is dropped without any error.
        if(NetworkManager.singleton != null)
        {
            if(message == null)
            {
                // Ids such as PLAYER_READY carry no payload, so an EmptyMessage is sent in place
                // of null.
                message = new EmptyMessage();
            }
            if(message is MirroredMessage)
            {
                MirroredMessage mirroredMessage = (MirroredMessage)message;
                // Stamping the local peer id lets receivers drop their own echo when the host
                // mirrors the message back to every client.
                mirroredMessage.peerId = EllavioNetworkManager.PeerId;
            }
            NetworkClient client = NetworkManager.singleton.client;
            client.Send(messageId, message);
        }
    }

    private void HandleGameReady(NetworkMessage message)
    {
        NetworkEvents.SendEventGameReady();
    }

    private void HandleGameStart(NetworkMessage message)
    {
        NetworkEvents.SendEventGameStart();
    }

    private void HandlePlayerIdShared(NetworkMessage message)
    {
        // Only the peer id is read, so subclass payloads sent under this id still decode here.
        MirroredMessage netMessage = message.ReadMessage<MirroredMessage>();

        //This message is from a different device than the receiver
        if(netMessage.peerId != EllavioNetworkManager.PeerId)
        {
            NetworkEvents.SendEventSharePlayerId(netMessage.peerId);
        }
    }

    private void HandleMapPosition(NetworkMessage message)
    {
        MapMessage update = message.ReadMessage<MapMessage>();

        //This message is from a different device than the receiver
        if(update.peerId != EllavioNetworkManager.PeerId)
        {
            // Passes the whole MapMessage on, so listeners get position, rotation, levelId and
            // height.
            NetworkEvents.SendEventMapTransform(update);
        }
    }

    private void HandleMapSync(NetworkMessage message)
    {
        NetworkEvents.SendEventMapSyncDone();
    }
    
    private void HandlePlankStarted(NetworkMessage message)
    {
        PlankMessage plankMessage = message.ReadMessage<PlankMessage>();
        // An empty peer id is ignored here too, unlike HandleMapPosition and HandlePlayerIdShared,
        // which only compare ids.
        if(!string.IsNullOrEmpty(plankMessage.peerId) &&
            plankMessage.peerId != EllavioNetworkManager.PeerId)
        {
            NetworkEvents.SendEventPlankStarted();
        }
    }

    private void HandleRematchRequested(NetworkMessage message)
    {
        MirroredMessage netMessage = message.ReadMessage<MirroredMessage>();
        if(!string.IsNullOrEmpty(netMessage.peerId) &&
            netMessage.peerId != EllavioNetworkManager.PeerId)
        {
            NetworkEvents.SendEventRematchRequested();
        }
    }

    private void HandlePlankDone(NetworkMessage message)
    {
        PlankMessage plankMessage = message.ReadMessage<PlankMessage>();
        if(!string.IsNullOrEmpty(plankMessage.peerId) &&
            plankMessage.peerId != EllavioNetworkManager.PeerId)
        {
            NetworkEvents.SendEventPlankDone(plankMessage.size);
        }
    }

    private void HandleGameFinished(NetworkMessage message)
    {
        // GAME_FINISHED is not registered in RegisterServerMessages, so this class does not mirror
        // it.
        PlayerIDMessage msg = message.ReadMessage<PlayerIDMessage>();
        NetworkEvents.SendEventGameOver(msg.playerID);
    }

    private void HandlePlayerReady(NetworkMessage message)
    {
        // Counts messages, not distinct players: two PLAYER_READY messages from one connection
        // count twice.
        m_playersReady++;

        // If all players are ready, notify all players to start game
        if (m_playersReady >= m_netManager.RequiredPlayers)
        {
            NetworkServer.SendToAll(GAME_START, new EmptyMessage());
            m_playersReady = 0;
        }
    }
    
    private void MirrorMessage(NetworkMessage message)
    {
        // Stays null for MAP_SYNC_DONE and any unlisted id, which are rebroadcast as an
        // EmptyMessage without their payload.
        MirroredMessage netMessage = null;
        switch(message.msgType)
        {
            case PLANK_STARTED:
            case PLANK_DONE:
            // Reading the concrete type keeps subclass fields such as the plank size or map
            // transform in the rebroadcast; reading only MirroredMessage would drop them.
            netMessage = message.ReadMessage<PlankMessage>();
            break;
            case REMATCH_REQUEST:
            netMessage = message.ReadMessage<MirroredMessage>();
            break;
            case MAP_POSITION:
            netMessage = message.ReadMessage<MapMessage>();
            break;
            case SHARE_PLAYER_ID:
            netMessage = message.ReadMessage<MirroredMessage>();
            break;
        }
        if(netMessage == null)
        {
            NetworkServer.SendToAll(message.msgType, new EmptyMessage());
        }
        else
        {
            // Reaches the sender as well, which is why client handlers compare peer ids.
            NetworkServer.SendToAll(message.msgType, netMessage);
        }
    }

    private void HandleDisconnection(NetworkMessage message)
    {
    }
}
