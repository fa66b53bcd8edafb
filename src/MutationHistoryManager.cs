using Core.Utils;

/// <summary>
/// Applies inventory transactions to the player's inventory.
/// </summary>
public class MutationHistoryManager : MonoSingleton<MutationHistoryManager>
{
    protected override void Init()
    {
    }

    public void DoInventoryTransaction(string code, int amount)
    {
        InventoryItemManager.Instance.AddToPlayerInventory(code, amount);
    }
}
