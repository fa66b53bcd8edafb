/*
 * Listens for LAN discovery broadcasts and passes each one to the network manager. Init derives
 * the broadcast key from a source string the same way the server does, so matching strings give
 * matching keys, and then starts listening. Restart stops any running listener and starts again
 * after one second. CleanUp removes the transport host.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class EllavioNetworkDiscoveryClient : NetworkDiscovery
{
    private EllavioNetworkManager m_networkManager;

    private const float RETRY_TIME = 1f;

    public void Init(EllavioNetworkManager networkManager, string keySource)
    {
        broadcastKey = Mathf.Abs(keySource.GetHashCode());
        m_networkManager = networkManager;
        StartClient();
    }

    public void Restart()
    {
        if (running)
        {
            StopBroadcast();
        }

        // The one-second delay gives the stopped broadcast time to end before Initialize runs
        // again.
        StartCoroutine(DelayedCall(RETRY_TIME, () => StartClient()));
    }

    void StartClient()
    {
        Initialize();

        if (!StartAsClient())
        {
            CleanUp();
        }
    }

    /// <summary>
    /// hostId is reset to -1, so a second call does nothing.
    /// </summary>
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

    /// <summary>
    /// Client receives server broadcast
    /// </summary>
    public override void OnReceivedBroadcast(string fromAddress, string data)
    {
        m_networkManager.ReceivedServerInfo(data, fromAddress);
    }
}
