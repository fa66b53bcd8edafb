using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A customisation screen cell showing one inventory item's picture.
/// </summary>
public class InventoryItemCellBase : MonoBehaviour
{
    [SerializeField] protected Image m_image;

    protected InventoryItem m_item;

    public virtual void Config(InventoryItem item, bool watchVideoToEquip = false)
    {
        m_item = item;
        m_image.sprite = InventoryItemThemeManager.Instance.GetItemInformation(item.clientID).displayImage;
    }

    /// <summary>The press hook for subclasses; the base cell has nothing to do.</summary>
    protected virtual void OnCellPressed()
    {
    }
}
