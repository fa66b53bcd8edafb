/*
 * An inventory cell for a player model. Config first decides whether the item is unlocked, meaning
 * it is owned at least once or is the default model. It then lets the base class set up the cell,
 * and afterwards shows either the normal image or a locked image. For unowned items in the
 * retention giveaway group, it shows a silhouette and a free marker instead. A press, unless the
 * customise screen is mid-transition, selects the item, equips it if unlocked, and opens a
 * locked-item popup for unowned giveaway items.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrario.Market;
using LanneVik;
using Core.Utils;
using Core.Audio;
using UI.Popups;

public class PlankInventoryItemCell : InventoryItemCellBase
{
    private PlayerModelAccessor m_accessor;

    [SerializeField] private Image m_lockedImage;
    [SerializeField] private Image m_freeCellSilouhetteImage;
    [SerializeField] private GameObject m_freeForRetentionObject;

    private bool m_unlocked;
    private InventoryItem m_invItem;

    public override void Config(InventoryItem item, bool watchVideoToEquip = false)
    {
        m_invItem = item;
        // The as-cast gives null when the item information is not a PlayerModelAccessor.
        m_accessor = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item.clientID) as PlayerModelAccessor;

        m_unlocked = MonoSingleton<InventoryItemManager>.Instance.GetPlayerInventoryQuantityOfInventoryItem(item) >= 1;

        // Cleared on every Config call, so a marker set by an earlier call does not stay visible.
        m_freeForRetentionObject.SetActive(false);
        if (!m_unlocked && m_accessor.isDefault)
        {
            m_unlocked = true;
        }

        // Base Config runs after m_unlocked is decided but before the images are set, so the code
        // below overrides what the base sets up.
        base.Config(item, watchVideoToEquip);

        m_lockedImage.sprite = m_accessor.displayImage;
        m_image.gameObject.SetActive(m_unlocked);
        m_lockedImage.gameObject.SetActive(!m_unlocked);

        // The silhouette uses the same display image and starts hidden. Only the giveaway branch
        // below shows it.
        m_freeCellSilouhetteImage.sprite = m_accessor.displayImage;
        m_freeCellSilouhetteImage.gameObject.SetActive(false);


        if (!m_unlocked)
        {
            PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();

            if (item.groupId == settings.customisationSettings.retentionGiveAwayGroupName && MonoSingleton<InventoryItemManager>.Instance.GetPlayerInventoryQuantityOfInventoryItem(item) == 0)
            {
                m_freeForRetentionObject.SetActive(true);

                m_lockedImage.gameObject.SetActive(false);
                m_freeCellSilouhetteImage.gameObject.SetActive(true);
            }
        }

    }
    
    public void OnPressed()
    {
        if (!MonoCategoryCustomiseScreen.s_isTransitioning)
        {
            OnCellPressed();
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.INVENTORY_ITEM_SELECTED, AudioChannels.CHANNEL_SFX, 1f);
            // The second argument is true when the item is locked.
            GameEvents.SendSelectedItemEvent(m_accessor, !m_unlocked);

            if (m_unlocked)
            {
                UIEvents.SendItemEquipped(m_accessor);
            }

            PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();

            // Default giveaway items also reach this popup, because the check looks at quantity,
            // not m_unlocked.
            if (m_invItem.groupId == settings.customisationSettings.retentionGiveAwayGroupName && MonoSingleton<InventoryItemManager>.Instance.GetPlayerInventoryQuantityOfInventoryItem(m_invItem) == 0)
            {
                PopupBase.ShowPopup<PopupRetentionItemLocked>("Prefabs/Popups/RetentionItemLockedPopup", null).Init(m_invItem);
            }
        }
    }
}
