/*
 * Adds a float size to the MirroredMessage wire format, written and read after the base fields so
 * both sides use the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

//=======================================================================
// Network Messages
//=======================================================================

public class PlankMessage : MirroredMessage {
	public float size;
	public override void Deserialize (NetworkReader reader)
	{
		base.Deserialize (reader);
		this.size = reader.ReadSingle ();
	}

	public override void Serialize (NetworkWriter writer)
	{
		base.Serialize (writer);
		writer.Write (size);

	}
}
