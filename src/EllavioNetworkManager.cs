/*
 * Elects one device as host among peers found over local discovery, then runs the match on Unity's
 * UNET NetworkManager. Init or Restart starts discovery and two coroutines: one drops peers
 * unheard for over three seconds, the other checks every two seconds whether enough peers are
 * known and this device ranks best, and if so hosts. Each discovery packet goes through
 * ReceivedServerInfo, which refreshes the candidate table and joins the sender if it is open and
 * ranks best. Both paths stop discovery, wait half a second and start a host or client. Server
 * callbacks count players and spawn the transmitter once the room fills, and lifecycle news goes
 * out through NetworkEvents.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Collections.Generic;

public class EllavioNetworkManager : NetworkManager
{
    /// <summary>
    /// Seconds between host-election checks in the TryToBecomeHost coroutine.
    /// </summary>
    private const float BECOME_HOST_TIME = 2f;
    private const float CLEAN_CANDIDATE_LIST_TIME = 2f;
    /// <summary>
    /// A candidate whose last packet is older than this many milliseconds is removed by the sweep;
    /// with a 2 s sweep, a silent peer goes between about 3 and 5 s after its last packet.
    /// </summary>
    private const long CANDIDATE_LIFE_TIME_MS = 3000;

    /// <summary>
    /// Holds the client returned by StartHost or StartClient; null before either succeeds and after
    /// ShutDown.
    /// </summary>
    public UnityEngine.Networking.NetworkClient Client
    {
        get => m_client;
    }

    /// <summary>
    /// Used twice: the number of counted connections that fills the room, and the number of known
    /// candidates needed before this device tries to host.
    /// </summary>
    public int RequiredPlayers
    {
        get => m_requiredPlayers;
    }

    /// <summary>
    /// Set only after StartHost returns a client; cleared by a successful join or by ShutDown.
    /// </summary>
    public bool ImHost
    {
        get => m_imHost;
    }

    /// <summary>
    /// Shared by all instances; Init sets it from the authenticated player id, or from the device
    /// identifier when that id is null or empty.
    /// </summary>
    public static string PeerId
    {
        get => s_peerId;
    }

    /// <summary>
    /// While false, both election coroutines keep looping; hosting or OnClientConnect sets it, and
    /// Update clears it when the base client loses its link.
    /// </summary>
    private bool m_connected;
    /// <summary>
    /// True while the host still accepts connections, and sent to peers as "y" or "n" by
    /// GetServerData.
    /// </summary>
    private bool m_open;
    [SerializeField] private int m_requiredPlayers = 2;
    private static string s_peerId;
    /// <summary>
    /// Server-side count of accepted connections, kept in step with m_counted so refused
    /// connections are never subtracted.
    /// </summary>
    private int m_players;
    private bool m_imHost;

    /// <summary>
    /// Both discovery components get this manager in Init and have their broadcasts stopped before
    /// hosting or joining.
    /// </summary>
    [SerializeField] private EllavioNetworkDiscoveryClient m_discoveryClient;
    [SerializeField] private EllavioNetworkDiscoveryServer m_discoveryServer;

    /// <summary>
    /// Prefab that the host instantiates and spawns once the room fills.
    /// </summary>
    [SerializeField] private NetworkTransmitter m_networkTransmitterModel;

    private UnityEngine.Networking.NetworkClient m_client;

    /// <summary>
    /// Known peers keyed by PeerId, with timestamps refreshed by ReceivedServerInfo and pruned by
    /// CleanHostCandidateList; its count gates CheckForHosting.
    /// </summary>
    private Dictionary<string, ServerInfo> m_hostCandidates = new Dictionary<string, ServerInfo>();

    private NetworkMessenger m_messenger;

    /// <summary>
    /// Handle of the running election coroutine, or null when none runs, so TryToBecomeHost(bool)
    /// never starts a second one.
    /// </summary>
    private Coroutine m_tryToBecomeHost;

    /// <summary>
    /// Non-null only on a host whose room has filled; SendBytesToClients needs it.
    /// </summary>
    private NetworkTransmitter m_networkTransmitter;
    // The server connections counted in m_players; a refused one is not.
    private readonly HashSet<NetworkConnection> m_counted = new HashSet<NetworkConnection>();


    public string GetMatchingServerData()
    {
        return m_discoveryServer.broadcastData;
    }

    /// <summary>
    /// Counts live discovery candidates, not connected players.
    /// </summary>
    public string GetUserCount()
    {
        return m_hostCandidates.Count.ToString();
    }
    /// <summary>
    /// Fetches the messenger before Start so the connect callbacks can register messages through
    /// it.
    /// </summary>
    public void Awake()
    {
        m_messenger = GetComponent<NetworkMessenger>();
    }

    public void Start()
    {
        Init();
    }

    /// <summary>
    /// Must run before Restart. It initialises the transport, hands the auth version to both
    /// discovery components, and then starts the election and pruning coroutines.
    /// </summary>
    public void Init()
    {
        s_peerId = Kanga.Server.Instance.GetAuthPlayer().authPlayerId;
        if (string.IsNullOrEmpty(s_peerId))
        {
            s_peerId = SystemInfo.deviceUniqueIdentifier;
        }
        string authVersion = Kanga.Server.Instance.AuthDetails.authGameEditionVersion;

        NetworkTransport.Init();
        m_discoveryClient.Init(this, authVersion);
        m_discoveryServer.Init(this, authVersion);

        TryToBecomeHost(true);
        StartCoroutine(CleanHostCandidateList());
    }

    /// <summary>
    /// Restarts discovery and the election without reinitialising the transport;
    /// TryToBecomeHost(true) starts nothing if a search still runs, while the pruning coroutine is
    /// started on every call.
    /// </summary>
    public void Restart()
    {

        m_discoveryClient.Restart();
        m_discoveryServer.Restart();

        TryToBecomeHost(true);
        StartCoroutine(CleanHostCandidateList());
    }

    /// <summary>
    /// Counters and flags are reset before networking stops, so a disconnect raised while stopping
    /// finds m_counted empty and returns early. StopAllCoroutines ends both loops and any pending
    /// delayed host or join, so the handle must be cleared by hand.
    /// </summary>
    public void ShutDown()
    {
        m_players = 0;
        m_counted.Clear();
        m_connected = false;
        m_open = false;
        m_imHost = false;
        m_client = null;

        StopHost();
        StopClient();
        StopServer();

        StopAllCoroutines();
        m_tryToBecomeHost = null;

        m_discoveryServer.ForceStop();
        m_discoveryClient.ForceStop();

        m_hostCandidates.Clear();
    }

    /// <summary>
    /// Shuts down the transport that Init started.
    /// </summary>
    private void OnDestroy()
    {
        NetworkTransport.Shutdown();
    }

    /// <summary>
    /// Does nothing unless this device is a connected host with a spawned transmitter.
    /// </summary>
    public void SendBytesToClients(int transmissionId, byte[] data)
    {
        if(m_connected && m_imHost && m_networkTransmitter != null)
        {
            m_networkTransmitter.SendBytesToClients(transmissionId,data);
        }
    }

    /// <summary>
    /// Passing false stops a running search and clears its handle, so a later true starts it again.
    /// </summary>
    private void TryToBecomeHost(bool enabled)
    {
        if (enabled && m_tryToBecomeHost == null)
        {
            m_tryToBecomeHost = StartCoroutine(TryToBecomeHost());
        }
        else if (!enabled && m_tryToBecomeHost != null)
        {
            StopCoroutine(m_tryToBecomeHost);
            m_tryToBecomeHost = null;
        }
    }

    /// <summary>
    /// Picks the candidate with the highest DeviceGen and breaks ties with the larger PeerId by
    /// string.CompareTo. An empty table returns null, because a default ServerInfo has a null
    /// PeerId. Example: a(gen 1), b(gen 1), c(gen 0) gives b, since b sorts after a and c has a
    /// lower gen.
    /// </summary>
    private string GetBestHostCandidate()
    {

        var result = new ServerInfo();

        foreach(KeyValuePair<string,ServerInfo> entry in m_hostCandidates)
        {
            var candidate = entry.Value;
            
            // An empty result takes the first candidate seen.
            if (string.IsNullOrEmpty(result.PeerId))
            {
                result = candidate;
            }
            // We have a device at least as advanced as this
            else if (result.DeviceGen == candidate.DeviceGen)
            {
                // If we are dealing id we prioritize the bigger one
                if (result.PeerId.CompareTo(candidate.PeerId) < 0)
                {
                    result = candidate;
                }
            }
            else if(candidate.DeviceGen > result.DeviceGen)
            {
                result = candidate;
            }
        }
        
        return result.PeerId;
    }

    private void ClearAll()
    {
        m_hostCandidates.Clear();
    }

    /// <summary>
    /// True only when at least m_requiredPlayers candidates are known and this device's id ranks
    /// best. With 2 required and two gen-0 candidates, this device hosts only if its id sorts after
    /// the other's.
    /// </summary>
    private bool CheckForHosting()
    {
        if (m_hostCandidates.Count >= m_requiredPlayers)
        {
            if(GetBestHostCandidate() == s_peerId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stops any server, both broadcasts and the election before the delayed start, so no second
    /// host or join begins during the wait.
    /// </summary>
    private void BecomeHost()
    {
        StopServer();

        m_discoveryClient.StopBroadcast();
        m_discoveryServer.StopBroadcast();

        TryToBecomeHost(false);
        StartCoroutine(DelayedHost());
    }

    private IEnumerator DelayedHost()
    {
        yield return new WaitForSeconds(0.5f);

        // The flags are set before StartHost so OnServerConnect counts connections that arrive
        // while the host starts; both flags are reverted if StartHost fails.
        m_open = true;
        m_connected = true;
        m_client = StartHost();

        if (m_client != null)
        {
            // Refreshes and restarts the discovery server only once hosting has succeeded.
            m_discoveryServer.UpdateServerMessage();
            m_discoveryServer.Restart();
            m_imHost = true;

        }
        else
        {
            m_open = false;
            m_connected = false;
        }

    }

    /// <summary>
    /// Receives each discovery payload with its sender address. A known peer only gets a fresh
    /// timestamp and keeps the Address, DeviceGen and Open from its first packet. The join check
    /// still uses the newly parsed info, so a changed Open flag counts.
    /// </summary>
    public void ReceivedServerInfo(string data, string address)
    {
        var server = BuildServerInfoFromData(data);

        server.Address = address;

        // This is the same servers that we knew about, so we update the time stamp
        // Other servers will have to die if they don't respond to this
        string peerId = server.PeerId;
        if (m_hostCandidates.ContainsKey(peerId))
        {
            ServerInfo knownServer = m_hostCandidates[peerId];
            knownServer.TimeStamp = Core.Utils.Date.GetEpochTimeMills();

            // ServerInfo is a struct, so the updated copy has to be stored back.
            m_hostCandidates[peerId] = knownServer;
        }
        else
        {
            server.TimeStamp = Core.Utils.Date.GetEpochTimeMills();
            m_hostCandidates.Add(peerId, server);
        }

        TryToJoin(server);
    }

    /// <summary>
    /// Works like BecomeHost: it stops serving, broadcasting and the election, then joins after a
    /// delay.
    /// </summary>
    private void TryToJoin(ServerInfo server)
    {
        if (CheckForJoin(server))
        {
            StopServer();

            m_discoveryClient.StopBroadcast();
            m_discoveryServer.StopBroadcast();

            TryToBecomeHost(false);
            StartCoroutine(DelayedJoin(server));
        }
    }

    private IEnumerator DelayedJoin(ServerInfo server)
    {
        yield return new WaitForSeconds(0.5f);

        // Points the base manager at the sender before StartClient; m_connected is set later by
        // OnClientConnect, not here.
        networkAddress = server.Address;

        m_client = StartClient();
        if (m_client != null)
        {
            m_imHost = false;
        }

    }

    /// <summary>
    /// Joins only another peer that says it is open and that ranks best under the same order
    /// CheckForHosting uses.
    /// </summary>
    private bool CheckForJoin(ServerInfo server)
    {
        if (server.PeerId != s_peerId && server.Open)
        {
            if(GetBestHostCandidate() == server.PeerId)
            {

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the base class's client every frame while connected.
    /// </summary>
    void Update()
    {
        if (m_connected)
        {
            // Once connected, a dropped client link is reported once as a communication error, and
            // m_connected is cleared.
            if (!client.isConnected)
            {
                m_connected = false;
                NetworkEvents.SendEventCommunicationError();
            }
        }

    }

    /// <summary>
    /// Marking the link up ends both election loops at their next check.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
       
        base.OnClientConnect(conn);
        m_connected = true;

        m_messenger.RegisterClientMessages();
        NetworkEvents.SendEventPlayerConnected();
    }

    public override void OnClientNotReady(NetworkConnection conn)
    {
       
        base.OnClientNotReady(conn);
    }

    /// <summary>
    /// A client disconnect or error is reported as a communication error.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
       
        base.OnClientDisconnect(conn);
        NetworkEvents.SendEventCommunicationError();
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        NetworkEvents.SendEventCommunicationError();
        base.OnClientError(conn, errorCode);
       
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        
    }

    /// <summary>
    /// Counts a connection only while the room is open and disconnects any other. With 2 required,
    /// the first connection makes the count 1; the second makes 2, closes the room, sends
    /// GAME_READY and spawns the transmitter; a third is disconnected.
    /// </summary>
    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);

        if (m_open)
        {
            m_players++;
            m_counted.Add(conn);


            if (m_players >= m_requiredPlayers)
            {
                m_open = false;
                // GAME_READY tells every client the room is full. The transmitter is then
                // spawned once, on the connection that completes the room.
                NetworkServer.SendToAll(NetworkMessenger.GAME_READY, new EmptyMessage());

                m_networkTransmitter =  GameObject.Instantiate<NetworkTransmitter>(m_networkTransmitterModel);
                NetworkServer.Spawn(m_networkTransmitter.gameObject);

                
            }
        }
        else
        {
            conn.Disconnect();
        }
    }

    /// <summary>
    /// Only counted connections lower m_players. A drop below the requirement is reported, and the
    /// room stays closed.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
    
        base.OnServerDisconnect(conn);
        if (!m_counted.Remove(conn))
            return;
        m_players--;
       

        if (m_players < m_requiredPlayers)
        {
            // Notify someone is out
            NetworkEvents.SendEventCommunicationError();
        }
        
    }

    /// <summary>
    /// Server message handlers are registered every time a server starts, StartHost included.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        m_messenger.RegisterServerMessages();
      
    }
    
    /// <summary>
    /// Waits first, so the earliest attempt comes two seconds after start, and clears its own
    /// handle once m_connected ends the loop.
    /// </summary>
    private IEnumerator TryToBecomeHost()
    {
        while (!m_connected)
        {
            yield return new WaitForSeconds(BECOME_HOST_TIME);

            if (CheckForHosting())
            {
                BecomeHost();
            }
        }

        m_tryToBecomeHost = null;
    }

    /// <summary>
    /// Prunes first and then waits, so the first sweep runs at once. Ids are gathered before
    /// removal because a Dictionary cannot change while it is enumerated.
    /// </summary>
    private IEnumerator CleanHostCandidateList()
    {
        while (!m_connected)
        {
            var deleteList = new List<string>();

            foreach (KeyValuePair<string, ServerInfo> entry in m_hostCandidates)
            {
                var candidate = entry.Value;
                var now = Core.Utils.Date.GetEpochTimeMills();
                var lifeTime = now - candidate.TimeStamp;
                if (lifeTime > CANDIDATE_LIFE_TIME_MS)
                {
                    deleteList.Add(candidate.PeerId);
                }
            }
            foreach (var peerId in deleteList)
            {
                 m_hostCandidates.Remove(peerId);
            }

            yield return new WaitForSeconds(CLEAN_CANDIDATE_LIST_TIME);

        }
    }

    /// <summary>
    /// Builds the payload that BuildServerInfoFromData parses: an open room with peer id "p1" gives
    /// "y:p1:0::", which parses to DeviceGen 0.
    /// </summary>
    public string GetServerData()
    {
        // y/n open:PeerId
        return (m_open ? "y" : "n") + ":" + s_peerId + ":" + 0 + "::";
    }

    /// <summary>
    /// Reads fields 0 to 2 and ignores the rest. Fewer than three fields throws
    /// IndexOutOfRangeException, and a non-integer third field throws FormatException.
    /// </summary>
    private ServerInfo BuildServerInfoFromData(string data)
    {
        var items = data.Split(':');

        return new ServerInfo()
        {
            Open = items[0] == "y",
            PeerId = items[1],
            DeviceGen = Int32.Parse(items[2])
        };
    }

    /// <summary>
    /// Parsed discovery payload plus the sender address and receipt time; PeerId is also its
    /// dictionary key.
    /// </summary>
    public struct ServerInfo
    {
        public string PeerId;
        public string Address;
        public int DeviceGen;
        public bool Open;
        /// <summary>
        /// Epoch milliseconds of the last packet, compared against CANDIDATE_LIFE_TIME_MS.
        /// </summary>
        public long TimeStamp;
    }

}
