using System;

namespace Core.Events
{
    public class MarketEvents
    {
        /// <summary>
        /// Raised when the store's product list has been fetched.
        /// </summary>
        public static event Action ProductsFetched;
        public static void SendProductsFetched()
        {
            if (ProductsFetched != null)
            {
                ProductsFetched();
            }
        }
    }
}
