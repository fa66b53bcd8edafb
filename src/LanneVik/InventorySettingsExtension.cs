using static PlankServerObjects.PlankGameSettings;

namespace LanneVik
{
    public static class InventorySettingsExtension
    {
        /// <summary>
        /// Returns true with the first matching entry's time in unlockDuration; on no match, or
        /// null settings or list, returns false and leaves unlockDuration unchanged.
        /// </summary>
        public static bool GetTimeForRetentionUnlockInventoryItem(this InventorySettings obj, string invCode, ref long unlockDuration)
        {
            if(obj != null && obj.retentionItemUnlocks != null)
            {
                foreach(InventorySettings.RetentionUnlockItem it in obj.retentionItemUnlocks)
                {
                    // String equality is ordinal and case-sensitive, so codes must match exactly.
                    if(it.inventoryItemCode == invCode)
                    {
                        unlockDuration = it.timeToUnlock;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
