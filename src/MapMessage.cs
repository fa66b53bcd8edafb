/*
 * Carries a map transform, level id and height after the sender's peer id, writing and reading
 * fields in one fixed order so both ends decode them alike.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MapMessage : MirroredMessage
{
    public Vector3 position;
    public Quaternion rotation;
    public int levelId;
    public float height;

    public override void Deserialize(NetworkReader reader)
    {
        // Reads the peer id first, matching Serialize, which writes it before the map fields.
        base.Deserialize(reader);

        position = reader.ReadVector3();
        rotation = reader.ReadQuaternion();
        levelId = reader.ReadInt32();
        height = reader.ReadSingle();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(position);
        writer.Write(rotation);
        writer.Write(levelId);
        writer.Write(height);
    }
}
