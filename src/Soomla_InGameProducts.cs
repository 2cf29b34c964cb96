using Soomla.Store;

/// <summary>
/// This class defines the static assets of the in-game store.
/// 
/// We have 1 currency and 4 currency packs.
/// </summary>
public class Soomla_InGameProducts : IStoreAssets {

    /** Static Final Members **/
    public const string CREDITS_CURRENCY_ITEM_ID = "credits";

    /// <summary>
    /// Each pack's market product id must match a product registered in the app store; the same id
    /// is passed to PurchaseWithMarket below.
    /// </summary>
    public const string CREDITS_PACK_1_PRODUCT_ID = "credits_pack_1_t";

    public const string CREDITS_PACK_2_PRODUCT_ID = "credits_pack_2_t";

    public const string CREDITS_PACK_3_PRODUCT_ID = "credits_pack_3_t";

    public const string CREDITS_PACK_4_PRODUCT_ID = "credits_pack_4_t";

    /** Virtual Currencies **/

    /// <summary>
    ///  The Credits currency.
    /// </summary>
    public static VirtualCurrency CREDITS_CURRENCY = new VirtualCurrency(
            "Credits",                                          // name
            "Ingame cuurency",                                     // description
            "credits"                                           // item id
    );

    /** Virtual Currency Packs **/

    /// <summary>
    ///  A small pack of `Credits` currency.
    /// </summary>
    public static VirtualCurrencyPack CREDITS_PACK_1 = new VirtualCurrencyPack(
            "Credits pack #1",                                                      // name
            "",                                                                    // description
            "CREDITS_PACK_1",                                                             // item id
            5000,                                                                        // number of currencies in the pack
            "credits",                                    // the currency associated with this pack
            new PurchaseWithMarket(CREDITS_PACK_1_PRODUCT_ID, 1)
    );

    /// <summary>
    ///  A medium pack of `Credits` currency.
    /// </summary>
    public static VirtualCurrencyPack CREDITS_PACK_2 = new VirtualCurrencyPack(
            "Credits pack #2",                                                      // name
            "",                                                                    // description
            "CREDITS_PACK_2",                                                             // item id
            10000,                                                                        // number of currencies in the pack
            "credits",                                    // the currency associated with this pack
            new PurchaseWithMarket(CREDITS_PACK_2_PRODUCT_ID, 2)
    );

    /// <summary>
    ///  A big pack of `Credits` currency.
    /// </summary>
    public static VirtualCurrencyPack CREDITS_PACK_3 = new VirtualCurrencyPack(
            "Credits pack #3",                                                      // name
            "",                                                                    // description
            "CREDITS_PACK_3",                                                             // item id
            15000,                                                                        // number of currencies in the pack
            "credits",                                    // the currency associated with this pack
            new PurchaseWithMarket(CREDITS_PACK_3_PRODUCT_ID, 3)
    );

    /// <summary>
    ///  The biggest pack of `Credits` currency.
    /// </summary>
    public static VirtualCurrencyPack CREDITS_PACK_4 = new VirtualCurrencyPack(
            "Credits pack #4",                                                      // name
            "",                                                                    // description
            "CREDITS_PACK_4",                                                             // item id
            20000,                                                                        // number of currencies in the pack
            "credits",                                    // the currency associated with this pack
            new PurchaseWithMarket(CREDITS_PACK_4_PRODUCT_ID, 4)
    );

    /// <summary>
    /// Gets the version of the store assets
    /// </summary>
    /// <returns></returns>
    public int GetVersion() {
        // Soomla compares this number with the stored one to decide whether to reload these asset
        // definitions, so raise it whenever a currency or pack changes.
        return 1;
    }

    /// <summary>
    /// Gets the definitions of the virtual currencies
    /// </summary>
    /// <returns></returns>
    public VirtualCurrency[] GetCurrencies() {
        // This item id "credits" is the same string every pack names as its currency, so renaming
        // it means changing all four packs too.
        return new VirtualCurrency[]{ 
            CREDITS_CURRENCY
        };

    }

    /// <summary>
    /// Gets the definitions of the virtual goods
    /// </summary>
    /// <returns></returns>
    public VirtualGood[] GetGoods() {
        // There are no virtual goods, only currency, so this is empty rather than null.
        return new VirtualGood[]{};
    }

    /// <summary>
    /// Gets the definitions of the virtual currency packs
    /// </summary>
    /// <returns></returns>
    public VirtualCurrencyPack[] GetCurrencyPacks() {
        // All four packs give "credits". They hold 5000, 10000, 15000 and 20000 units for a market
        // price of 1, 2, 3 and 4, so each price unit gives 5000 credits.
        return new VirtualCurrencyPack[]{ 
            CREDITS_PACK_1, 
            CREDITS_PACK_2, 
            CREDITS_PACK_3, 
            CREDITS_PACK_4 
        };

    }

    /// <summary>
    /// Gets the virtual categories that organize virtual goods
    /// </summary>
    /// <returns></returns>
    public VirtualCategory[] GetCategories() {
        // Empty because there are no goods to group.
        return new VirtualCategory[]{ };
    }

    /// <summary>
    /// Gets the definitions of the non-consumable items
    /// </summary>
    /// <returns></returns>
    public NonConsumableItem[] GetNonConsumableItems() {
        // Empty because every pack is consumable and can be bought more than once.
        return new NonConsumableItem[]{ };
    }
}
