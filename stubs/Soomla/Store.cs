// Stand-in for the Soomla store plug-in (namespace Soomla.Store): store assets, balances, events and a
// billing service that answers unpaid unless a test's own call sets it to pay.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		VirtualCurrency[] GetCurrencies();
		VirtualCurrencyPack[] GetCurrencyPacks();
	}

	public class VirtualItem
	{
		public string Description;
		public string ItemId;

		/// <summary>
		/// The name argument is dropped in this stub; Soomla's VirtualItem keeps it as Name.
		/// </summary>
		public VirtualItem(string name, string description, string itemId)
		{
			Description = description;
			ItemId = itemId;
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) {}
	}

	public class PurchaseType {}

	public class MarketItem
	{
		public string ProductId;
		public double Price;
		public string MarketPriceAndCurrency;
		public string MarketDescription;
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;

		public PurchaseWithMarket(string productId, double price)
		{
			MarketItem = new MarketItem { ProductId = productId, Price = price, MarketPriceAndCurrency = string.Empty, MarketDescription = string.Empty };
		}
	}

	public class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;

		public PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public int CurrencyAmount;
		public string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	/// <summary>
	/// These three classes are empty here; Soomla's classes of these names carry their own fields
	/// and constructors.
	/// </summary>
	public class VirtualGood {}

	public class NonConsumableItem {}

	public class VirtualCategory {}

	public class VirtualItemNotFoundException : Exception
	{
		public VirtualItemNotFoundException(string lookupBy, string id) : base("Virtual item not found by " + lookupBy + ": " + id) {}
	}

	public static class StoreEvents
	{
		public static Action OnSoomlaStoreInitialized = delegate {};
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate {};
		public static Action<PurchasableVirtualItem, string, string, string> OnMarketPurchase = delegate {};
	}

	public static class StoreInfo
	{
		internal static List<VirtualCurrency> Currencies = new List<VirtualCurrency>();
		internal static List<VirtualCurrencyPack> Packs = new List<VirtualCurrencyPack>();

		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
		{
			// Only currency packs are searched here; Soomla looks through every purchasable item
			// that has a market product id.
			foreach (VirtualCurrencyPack pack in Packs)
			{
				PurchaseWithMarket pwm = pack.PurchaseType as PurchaseWithMarket;
				if (pwm != null && pwm.MarketItem.ProductId == productId) return pack;
			}
			throw new VirtualItemNotFoundException("productId", productId);
		}

		internal static VirtualItem GetItemByItemId(string itemId)
		{
			foreach (VirtualCurrency currency in Currencies)
				if (currency.ItemId == itemId) return currency;
			foreach (VirtualCurrencyPack pack in Packs)
				if (pack.ItemId == itemId) return pack;
			throw new VirtualItemNotFoundException("itemId", itemId);
		}
	}

	/// <summary>
	/// The market's billing service. It answers unpaid; only a test's own call of SetPays(true)
	/// makes it pay.
	/// </summary>
	public static class Billing
	{
		static bool pays;

		public static void SetPays(bool value)
		{
			pays = value;
		}

		internal static bool Charge(MarketItem item)
		{
			Console.WriteLine("billing: " + item.ProductId + " " + (pays ? "paid" : "unpaid"));
			return pays;
		}
	}

	public static class StoreInventory
	{
		static Dictionary<string, int> balances = new Dictionary<string, int>();

		public static int GetItemBalance(string itemId)
		{
			StoreInfo.GetItemByItemId(itemId);
			int balance;
			return balances.TryGetValue(itemId, out balance) ? balance : 0;
		}

		public static void GiveItem(string itemId, int amount)
		{
			balances[itemId] = GetItemBalance(itemId) + amount;
		}

		public static void TakeItem(string itemId, int amount)
		{
			balances[itemId] = Math.Max(0, GetItemBalance(itemId) - amount);
		}

		public static void BuyItem(string itemId)
		{
			VirtualCurrencyPack pack = StoreInfo.GetItemByItemId(itemId) as VirtualCurrencyPack;
			if (pack == null) throw new VirtualItemNotFoundException("itemId", itemId);
			PurchaseWithMarket pwm = (PurchaseWithMarket)pack.PurchaseType;
			if (!Billing.Charge(pwm.MarketItem)) return;
			GiveItem(pack.CurrencyItemId, pack.CurrencyAmount);
			StoreEvents.OnMarketPurchase(pack, "token", string.Empty, "order_" + pwm.MarketItem.ProductId);
		}
	}

	public static class SoomlaStore
	{
		public static bool IabServiceRunning;

		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.Currencies = new List<VirtualCurrency>(storeAssets.GetCurrencies());
			StoreInfo.Packs = new List<VirtualCurrencyPack>(storeAssets.GetCurrencyPacks());
			StoreEvents.OnSoomlaStoreInitialized();
		}

		public static void StartIabServiceInBg()
		{
			// Only a flag is set here; Soomla starts the market billing service.
			IabServiceRunning = true;
		}

		public static void StopIabServiceInBg()
		{
			IabServiceRunning = false;
		}

		public static void RefreshMarketItemsDetails()
		{
			List<MarketItem> items = new List<MarketItem>();
			foreach (VirtualCurrencyPack pack in StoreInfo.Packs)
			{
				MarketItem item = ((PurchaseWithMarket)pack.PurchaseType).MarketItem;
				// The price text is built here from the pack's own price in dollars, and the
				// description is the pack's own; Soomla takes the localized price and description
				// that the market reports.
				item.MarketPriceAndCurrency = "$" + item.Price.ToString("0.00", CultureInfo.InvariantCulture);
				item.MarketDescription = pack.Description;
				items.Add(item);
			}
			StoreEvents.OnMarketItemsRefreshFinished(items);
		}
	}
}
