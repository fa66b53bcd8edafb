using System.Collections.Generic;
using Core.Utils;
using LanneVik;

/// <summary>
/// The item catalogue, one item per accessor (code and client id alike; items listed in the
/// retention unlocks form the retention giveaway group), and the player's saved quantities.
/// </summary>
public class InventoryItemManager : MonoSingleton<InventoryItemManager>
{
    private const string QUANTITY_KEY = "inventory_quantity_";

    private readonly Dictionary<string, InventoryItem> m_items = new Dictionary<string, InventoryItem>();

    protected override void Init()
    {
    }

    public InventoryItem GetInventoryItemWithClientID(string clientID)
    {
        InventoryItem item;
        if (!m_items.TryGetValue(clientID, out item))
        {
            InventoryItemAccessor accessor = InventoryItemThemeManager.Instance.GetItemInformation(clientID);
            if (accessor == null)
            {
                return null;
            }

            var settings = PlankGameSettingsManager.Instance.GetGameSettings();
            long unused = 0;
            bool retention = settings.inventorySettings.GetTimeForRetentionUnlockInventoryItem(clientID, ref unused);
            item = new InventoryItem
            {
                code = clientID,
                clientID = clientID,
                groupId = retention ? settings.customisationSettings.retentionGiveAwayGroupName : accessor.category
            };
            m_items[clientID] = item;
        }

        return item;
    }

    public int GetPlayerInventoryQuantityOfInventoryItem(InventoryItem item)
    {
        return SaveDataManager.GetInt(QUANTITY_KEY + item.code, 0);
    }

    public bool IsOwned(InventoryItemAccessor accessor)
    {
        return accessor.isDefault || GetPlayerInventoryQuantityOfInventoryItem(GetInventoryItemWithClientID(accessor.clientID)) >= 1;
    }

    /// <summary>Changes the saved quantity; MutationHistoryManager is the way in.</summary>
    public void AddToPlayerInventory(string code, int amount)
    {
        SaveDataManager.SetInt(QUANTITY_KEY + code, SaveDataManager.GetInt(QUANTITY_KEY + code, 0) + amount);
    }
}
