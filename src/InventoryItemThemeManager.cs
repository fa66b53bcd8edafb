/*
 * Subscribes to UIEvents.ItemEquipped from Init until OnDestroy and saves the equipped item's
 * clientID under "equipped_item_" plus its category. GetCurrentlyEquippedItemFromCategory reads
 * that key back and resolves it against the serialized accessor list.
 */
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

/// <summary>
/// The item accessors the game knows, and the item equipped in each category (saved; before any
/// choice, the A/B group's default character).
/// </summary>
public class InventoryItemThemeManager : MonoSingleton<InventoryItemThemeManager>
{
    private const string EQUIPPED_KEY = "equipped_item_";

    [SerializeField] private List<InventoryItemAccessor> m_accessors;

    protected override void Init()
    {
        UIEvents.ItemEquipped += HandleItemEquipped;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UIEvents.ItemEquipped -= HandleItemEquipped;
    }

    private void HandleItemEquipped(InventoryItemAccessor itemInfo)
    {
        // A null item is ignored, so the saved choice stays as it was.
        if (itemInfo != null)
        {
            SaveDataManager.SetString(EQUIPPED_KEY + itemInfo.category, itemInfo.clientID);
        }
    }

    public List<InventoryItemAccessor> GetAllAccessors()
    {
        return m_accessors;
    }

    public InventoryItemAccessor GetItemInformation(string clientID)
    {
        // Returns the first accessor with a matching clientID, or null when none matches.
        return m_accessors.Find(a => a.clientID == clientID);
    }

    public InventoryItemAccessor GetCurrentlyEquippedItemFromCategory(string category)
    {
        // The default ID applies to any category with no saved choice, whatever the category.
        string id = SaveDataManager.GetString(EQUIPPED_KEY + category, ABGameSettings.Instance.GetDefaultPlayerModelID());
        return GetItemInformation(id);
    }
}
