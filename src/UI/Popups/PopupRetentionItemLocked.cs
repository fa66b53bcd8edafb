/*
 * Shows a popup naming an item that is still locked: Init must run first, looking up the item's
 * theme information by client ID and showing its localised name, and the OK button closes the
 * popup with result 0.
 */
using Core.Localisation;
using Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    /// <summary>
    /// Tells the player that this giveaway item is still locked, naming it.
    /// </summary>
    public class PopupRetentionItemLocked : PopupBase
    {
        private const int BUTTON_OK = 0;

        [SerializeField]
        private Text m_itemNameText;

        private InventoryItem m_item;

        public void Init(InventoryItem item)
        {
            m_item = item;
            InventoryItemAccessor accessor = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item.clientID);
            m_itemNameText.text = TextManager.Get(accessor.localisationKey);
        }

        public void OnOkPressed()
        {
            Close(BUTTON_OK);
        }
    }
}
