/*
 * Base message whose only serialized field is the sender's peer id, read and written first by
 * subclasses.
 */
using UnityEngine.Networking;

public class MirroredMessage : MessageBase
{
    public string peerId;

    public override void Deserialize(NetworkReader reader)
    {
        peerId = reader.ReadString();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(peerId);
    }
}
