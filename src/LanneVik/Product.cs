namespace LanneVik
{
    /// <summary>
    /// A store product, as purchase results report it.
    /// </summary>
    public class Product
    {
        public string id;
    }
}
