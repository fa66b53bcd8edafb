/// <summary>
/// A static hub of UI events. Each event has a Send method that raises it only when at least one
/// handler is subscribed, so sending with no listeners does nothing. Subscribers add handlers with
/// += and must remove them with -= themselves, because the static events hold their targets for the
/// program's lifetime. Equip and unequip pass an InventoryItemAccessor that defaults to null,
/// XPRewardEquip passes a category string, and the rest take no arguments. Handlers run
/// synchronously in subscription order, and an exception from one stops the handlers after it.
/// </summary>
public class UIEvents
{
    public delegate void ItemEquipEvent(InventoryItemAccessor itemInfo);

    public static event ItemEquipEvent ItemEquipped;
    public static void SendItemEquipped(InventoryItemAccessor itemInfo = null)
    {
        if (ItemEquipped != null)
        {
            ItemEquipped(itemInfo);
        }
    }

    public static event ItemEquipEvent ItemUnEquipped;
    public static void SendItemUnEquipped(InventoryItemAccessor itemInfo = null)
    {
        if (ItemUnEquipped != null)
        {
            ItemUnEquipped(itemInfo);
        }
    }

    public delegate void GameEvent();
    public static event GameEvent XPRewardClosed;
    public static void SendXPRewardClosed()
    {
        if (XPRewardClosed != null)
        {
            XPRewardClosed();
        }
    }

    public delegate void XPRewardEquipEvent(string category);
    public static event XPRewardEquipEvent XPRewardEquip;
    public static void SendXPRewardEquip(string category)
    {
        if (XPRewardEquip != null)
        {
            XPRewardEquip(category);
        }
    }

    public static event GameEvent XPRewardOpened;
    public static void SendXPRewardOpened()
    {
        if (XPRewardOpened != null)
        {
            XPRewardOpened();
        }
    }

    public static event GameEvent GDPRPopupDisplayed;
    public static void SendGDPRPopupDisplayed()
    {
        if (GDPRPopupDisplayed != null)
        {
            GDPRPopupDisplayed();
        }
    }

    public static event GameEvent GDPRPopupClosed;
    public static void SendGDPRPopupClosed()
    {
        if (GDPRPopupClosed != null)
        {
            GDPRPopupClosed();
        }
    }

    public static event GameEvent MissionWidgetCreated;
    public static void SendMissionWidgetCreatedEvent()
    {
        if (MissionWidgetCreated != null)
        {
            MissionWidgetCreated();
        }
    }

    public static event GameEvent PopUpOpening;
    public static void SendPopUpOpening()
    {
        if (PopUpOpening != null)
        {
            PopUpOpening();
        }
    }

    public static event GameEvent SubscriptionOpened;
    public static void SendSubscriptionOpened()
    {
        if (SubscriptionOpened != null)
        {
            SubscriptionOpened();
        }
    }

    public static event GameEvent SubscriptionClosed;
    public static void SendSubscriptionClosed()
    {
        if (SubscriptionClosed != null)
        {
            SubscriptionClosed();
        }
    }
}
