/// <summary>
/// An entry of the item catalogue: its inventory code, the accessor it shows as, and its group.
/// </summary>
public class InventoryItem
{
    public string code;
    public string clientID;
    public string groupId;
}
