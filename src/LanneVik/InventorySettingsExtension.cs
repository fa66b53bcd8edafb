/*
 * Extends InventorySettings with a lookup of an item's retention unlock time by inventory item
 * code.
 */
using static PlankServerObjects.PlankGameSettings;

namespace LanneVik
{
    public static class InventorySettingsExtension
    {
        /// <summary>
        /// Sets unlockDuration only when a match is found; otherwise the caller's value is left
        /// unchanged and false is returned.
        /// </summary>
        public static bool GetTimeForRetentionUnlockInventoryItem(this InventorySettings settings, string invCode, ref long unlockDuration)
        {
            if(settings != null && settings.retentionItemUnlocks != null)
            {
                foreach(InventorySettings.RetentionUnlockItem unlock in settings.retentionItemUnlocks)
                {
                    // With duplicate codes, the first matching entry wins.
                    if(unlock.inventoryItemCode == invCode)
                    {
                        unlockDuration = unlock.timeToUnlock;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
