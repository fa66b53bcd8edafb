/*
 * SendBytesToClients starts a coroutine that cuts the array into 1024-byte fragments and
 * broadcasts each one as message 400. Every fragment carries the transmission id and the total
 * length. On a client, HandleFragment (registered in Start) appends the fragment to a buffer for
 * that id and finishes once the buffer reaches the total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends a byte array from the host to the clients in fragments, one a frame, and raises its
/// events on both sides: fragment and completion sent on the host, received on the clients.
/// </summary>
public class NetworkTransmitter : NetworkBehaviour
{
    public const short FRAGMENT_MESSAGE = 400;
    private const int FRAGMENT_SIZE = 1024;

    public delegate void TransmissionEvent(int transmissionId, byte[] data);

    public static event TransmissionEvent OnDataCompletelySent;
    public static event TransmissionEvent OnDataFragmentSent;
    public static event TransmissionEvent OnDataFragmentReceived;
    public static event TransmissionEvent OnDataCompletelyReceived;

    /// <summary>
    /// Client-side buffers keyed by transmission id; an entry exists only while its transmission is
    /// incomplete.
    /// </summary>
    private readonly Dictionary<int, List<byte>> m_received = new Dictionary<int, List<byte>>();

    private class FragmentMessage : MessageBase
    {
        public int transmissionId;
        public int totalLength;
        public byte[] data;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(transmissionId);
            writer.Write(totalLength);
            // WriteBytesFull and ReadBytesAndSize both use a length prefix, so the reader knows
            // how many bytes follow.
            writer.WriteBytesFull(data);
        }

        public override void Deserialize(NetworkReader reader)
        {
            transmissionId = reader.ReadInt32();
            totalLength = reader.ReadInt32();
            data = reader.ReadBytesAndSize();
        }
    }

    private void Start()
    {
        if (isClient)
            NetworkManager.singleton.client.RegisterHandler(FRAGMENT_MESSAGE, HandleFragment);
    }

    public void SendBytesToClients(int transmissionId, byte[] data)
    {
        StartCoroutine(SendBytes(transmissionId, data));
    }

    private IEnumerator SendBytes(int transmissionId, byte[] data)
    {
        // 2500 bytes go out as 1024, 1024 and 452 bytes over three frames; an empty array sends
        // nothing and reports completion straight away.
        for (int offset = 0; offset < data.Length; offset += FRAGMENT_SIZE)
        {
            var fragment = new byte[Math.Min(FRAGMENT_SIZE, data.Length - offset)];
            Array.Copy(data, offset, fragment, 0, fragment.Length);
            NetworkServer.SendToAll(FRAGMENT_MESSAGE, new FragmentMessage { transmissionId = transmissionId, totalLength = data.Length, data = fragment });
            OnDataFragmentSent?.Invoke(transmissionId, fragment);
            yield return null;
        }

        // Means every fragment was passed to SendToAll, not that clients have received them.
        OnDataCompletelySent?.Invoke(transmissionId, data);
    }

    private void HandleFragment(NetworkMessage netMsg)
    {
        var message = netMsg.ReadMessage<FragmentMessage>();
        List<byte> buffer;
        if (!m_received.TryGetValue(message.transmissionId, out buffer))
            m_received[message.transmissionId] = buffer = new List<byte>();
        buffer.AddRange(message.data);
        OnDataFragmentReceived?.Invoke(message.transmissionId, message.data);

        // Completes on the fragment that brings the buffer to totalLength, as 1024+1024+452
        // reaches 2500 on the third; a zero-length transmission sends no fragment, so clients
        // never complete it.
        if (buffer.Count >= message.totalLength)
        {
            // Removed before the event is raised, so the same id can start a fresh buffer later.
            m_received.Remove(message.transmissionId);
            OnDataCompletelyReceived?.Invoke(message.transmissionId, buffer.ToArray());
        }
    }
}
