/*
 * Advertises this device's server on the LAN. Init starts the network manager's server, sets the
 * broadcast payload from the manager's server data, and starts broadcasting. The key is derived
 * from the source string as on the client. Restart refreshes the payload, stops any running
 * broadcast and starts again after one second. CleanUp removes the transport host.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.Networking;

public class EllavioNetworkDiscoveryServer : NetworkDiscovery
{
    private const float RETRY_TIME = 1f;

    private EllavioNetworkManager m_networkManager;

    public void Init(EllavioNetworkManager networkManager, string keySource)
    {
        broadcastKey = Mathf.Abs(keySource.GetHashCode());
        m_networkManager = networkManager;
        // The server is started before reading its data, so the first payload reflects the running
        // server.
        m_networkManager.StartServer();
        UpdateServerMessage();
        StartServer();
    }

    public void Restart()
    {
        // Refreshed first so the restarted broadcast carries the current server data.
        UpdateServerMessage();

        if (running)
        {
            StopBroadcast();
        }

        StartCoroutine(DelayedCall(RETRY_TIME, () => StartServer()));
    }

    void StartServer()
    {
        Initialize();

        if (!StartAsServer())
        {
            CleanUp();
        }
    }

    public void CleanUp()
    {
        if (hostId != -1)
        {
            if (isServer)
            {
                NetworkTransport.StopBroadcastDiscovery();
            }

            NetworkTransport.RemoveHost(hostId);
            hostId = -1;
        }
    }

    public void ForceStop()
    {
        if (running)
        {
            StopBroadcast();
        }
        CleanUp();
    }

    private IEnumerator DelayedCall(float delay, Action call)
    {
        yield return new WaitForSeconds(delay);
        call();
    }

    public void UpdateServerMessage()
    {
        broadcastData = m_networkManager.GetServerData();
    }
}
