using UnityEngine;

/// <summary>
/// The client side of an inventory item: its id, category, picture and name key.
/// </summary>
public class InventoryItemAccessor : ScriptableObject
{
    public string clientID;
    public string category;
    /// <summary>Default items count as owned without being in the inventory.</summary>
    public bool isDefault;
    public Sprite displayImage;
    public string localisationKey;
}
