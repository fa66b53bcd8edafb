/*
 * Runs a one-time reward box. SetBoxColour shows one box and Config stores the close callback. The
 * first box press picks a random item the player does not own, grants one of it through the
 * mutation history and shows its name and image. m_opened makes later presses do nothing, so each
 * screen grants at most one item. Equip announces the item before closing, and closing raises the
 * closed event and then calls the callback.
 */
using System;
using System.Collections.Generic;
using Core.Audio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reward box: opening it gives the player a random character they do not own yet; equipping
/// or closing ends the screen and calls back.
/// </summary>
public class XPRewardScreen : UI.Screen
{
    public enum BoxColours
    {
        YELLOW,
        PINK
    }

    /// <summary>One box per colour, in BoxColours order.</summary>
    [SerializeField] private GameObject[] m_boxes;
    [SerializeField] private Text m_itemName;
    [SerializeField] private Image m_itemImage;

    private Action m_onClose;
    private InventoryItemAccessor m_reward;
    private bool m_opened;

    public void SetBoxColour(BoxColours colour)
    {
        for (int i = 0; i < m_boxes.Length; i++)
        {
            // Only the box whose index equals the enum value stays active, so YELLOW (0) shows
            // m_boxes[0]; if the array has fewer entries than the colour's value, no box shows.
            m_boxes[i].SetActive(i == (int)colour);
        }
    }

    public void Config(Action onClose)
    {
        m_onClose = onClose;
    }

    public void OnBoxPressed()
    {
        if (m_opened)
        {
            return;
        }
        m_opened = true;

        List<InventoryItemAccessor> locked = InventoryItemThemeManager.Instance.GetAllAccessors().FindAll(a => !InventoryItemManager.Instance.IsOwned(a));
        // When everything is already owned, nothing is granted and m_reward stays null. The sound
        // and the opened event still happen, and Equip then just closes.
        if (locked.Count > 0)
        {
            // Unity's integer Random.Range leaves out its upper bound, so with 3 locked items the
            // index is 0, 1 or 2.
            m_reward = locked[UnityEngine.Random.Range(0, locked.Count)];
            MutationHistoryManager.Instance.DoInventoryTransaction(InventoryItemManager.Instance.GetInventoryItemWithClientID(m_reward.clientID).code, 1);
            m_itemName.text = Core.Localisation.TextManager.Get(m_reward.localisationKey);
            m_itemImage.sprite = m_reward.displayImage;
        }

        AudioManager.Instance.PlayOneShot(AudioClips.GIFT_BOX_OPEN, AudioChannels.CHANNEL_SFX, 1f);
        UIEvents.SendXPRewardOpened();
    }

    /// <summary>Wears the new character, then closes.</summary>
    public void OnEquipPressed()
    {
        if (m_reward != null)
        {
            AudioManager.Instance.PlayOneShot(AudioClips.AUDIO_XP_EQUIP_PRESSED, AudioChannels.CHANNEL_SFX, 1f);
            UIEvents.SendItemEquipped(m_reward);
            UIEvents.SendXPRewardEquip(m_reward.category);
        }
        OnClosePressed();
    }

    public void OnClosePressed()
    {
        UIEvents.SendXPRewardClosed();
        if (m_onClose != null)
        {
            m_onClose();
        }
    }
}
