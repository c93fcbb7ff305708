/*
 * Defines the app's enums for cart actions, cart item types, delivery frequency, payment edit
 * scope and tabs.
 */
namespace EldeVia.Models
{
    public enum CartItemAction
    {
        Add,
        Update,
        Remove,
        Increase,
        Decrease,
        Unkown
    }
    
    public enum CartItemType
    {
        NextDelivery,
        StandingOrder,
        PreOrder
    }

    public enum Frequency
    {
        ThisOrderOnly,
        EveryWeek,
        EveryOtherWeek
    }

    public enum PaymentInfoEdit 
    {
        full,
        address,
        none
    }

    public enum PRINORATabs
    {
        CurrentTab = -1,
        HomeTab = 0,
        ShopTab = 1,
        /// <summary>
        /// AlertTab and SalesTab both equal 2, so they compare equal, and the name shown for 2 is
        /// only one of them.
        /// </summary>
        AlertTab = 2,
        SalesTab = 2,
        CartTab = 3,
        MoreTab = 4
    }
}
