/*
 * Inventory asset that pairs a character prefab with a flyer flag and sets of turning and falling
 * sounds.
 */
using UnityEngine;
using Core.Audio;

[CreateAssetMenu(menuName = "Inventory/PlayerModel")]
public class PlayerModelAccessor : InventoryItemAccessor
{
	public PlayerModel playerModel;
	public bool isFlyer;
    public AudioClipReference[] nonVocalTurningSounds;
    public AudioClipReference[] turningSounds;
    public AudioClipReference[] fallingSounds;
}
