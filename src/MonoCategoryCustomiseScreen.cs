using UnityEngine;

/// <summary>
/// A customisation screen for one item category: a cell for every item of it.
/// </summary>
public class MonoCategoryCustomiseScreen : UI.Screen
{
    /// <summary>Set while the screen animates in or out; cells ignore presses then.</summary>
    public static bool s_isTransitioning;

    [SerializeField] private InventoryItemCellBase m_cellPrefab;
    [SerializeField] private string m_category = PlayerPawn.PLAYER_MODEL_CATEGORY;

    protected override void Start()
    {
        base.Start();

        foreach (InventoryItemAccessor accessor in InventoryItemThemeManager.Instance.GetAllAccessors())
        {
            if (accessor.category == m_category)
            {
                InventoryItemCellBase cell = Instantiate(m_cellPrefab, transform, false);
                cell.Config(InventoryItemManager.Instance.GetInventoryItemWithClientID(accessor.clientID));
            }
        }
    }
}
