/*
 * Carries one player id, sent as a packed unsigned integer so small ids take fewer bytes.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerIDMessage : MessageBase {
    public int playerID;

    public override void Serialize(NetworkWriter writer) {
        writer.WritePackedUInt32((uint)playerID);
    }

    public override void Deserialize(NetworkReader reader) {
        playerID = (int)reader.ReadPackedUInt32();
    }
}
