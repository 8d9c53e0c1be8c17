using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's products and the access they give, on top of the platform billing. Access is what
/// the billing reports as purchased; Unlocker's gates ask this class.
/// </summary>
public class StoreManager {
    public const string UnlockBaseID = "SLW2_UnlockBase";
    public const string UnlockPremiumID = "SLW2_UnlockPremium";
    public const string UnlockPremiumSLW1ID = "SLW2_UnlockPremiumSLW1";
    public const string UnlockPremiumSaleID = "SLW2_UnlockPremiumSale";

    public static readonly StoreManager Instance = new StoreManager();

    /// <summary>True when the first app of the series is installed (sale price); never known here.</summary>
    public static bool HasFirstSolarInstalled = false;

    // List prices shown while the store has not reported its own.
    static readonly Dictionary<string, string> listPrices = new Dictionary<string, string> {
        { UnlockBaseID, "$1.99" },
        { UnlockPremiumID, "$4.99" },
        { UnlockPremiumSLW1ID, "$2.49" },
        { UnlockPremiumSaleID, "$2.49" },
    };

    static readonly string[] premiumIDs = { UnlockPremiumID, UnlockPremiumSLW1ID, UnlockPremiumSaleID };

    public event Action OnSubscriptionChanged;
    public event Action<string> OnProductBought;
    public event Action<string, string> OnStoreError;
    public event Action<string, string> OnSubscriptionNotificationReceived;

    StoreManager() {
        Billing.Instance.PurchaseSucceeded += id => {
            Debug.Log("StoreManager: bought " + id);
            if (OnProductBought != null)
                OnProductBought(id);
            if (OnSubscriptionChanged != null)
                OnSubscriptionChanged();
        };
        Billing.Instance.PurchaseFailed += (id, error) => {
            if (OnStoreError != null)
                OnStoreError(Localization.Localize("StoreErrorTitle", "store"), error);
        };
        Billing.Instance.RestoreFinished += () => {
            if (OnSubscriptionChanged != null)
                OnSubscriptionChanged();
        };
    }

    public bool HasPremiumAccess {
        get {
            foreach (var id in premiumIDs)
                if (Billing.Instance.isPurchased(id))
                    return true;
            return false;
        }
    }

    public bool HasBaseAccess {
        get { return HasPremiumAccess || Billing.Instance.isPurchased(UnlockBaseID); }
    }

    /// <summary>Title of the premium product owned, or null.</summary>
    public string CurrentSubscription {
        get {
            foreach (var id in premiumIDs)
                if (Billing.Instance.isPurchased(id))
                    return Localization.Localize(GetTitle(id), "store");
            return null;
        }
    }

    public string GetUnlockBaseID() { return UnlockBaseID; }
    public string GetUnlockPremiumID() { return UnlockPremiumID; }
    public string GetUnlockPremiumIDforSLW1() { return UnlockPremiumSLW1ID; }

    /// <summary>Localization key (table "store") of a product's title, or null for an unknown product.</summary>
    public string GetTitle(string productId) {
        return listPrices.ContainsKey(productId) ? productId + "_Title" : null;
    }

    /// <summary>The store's price, else the list price, else null.</summary>
    public string PriceForProduct(string productId) {
        string price = Billing.Instance.getPrice(productId);
        if (price == null)
            listPrices.TryGetValue(productId, out price);
        return price;
    }

    public void BuyProduct(string productId) {
        Debug.Log("StoreManager: buy " + productId);
        Billing.Instance.purchaseProduct(productId);
    }

    public void Restore() {
        Billing.Instance.restoreItems();
    }

    /// <summary>A pushed notice about the subscription: {"subscription": {"title": .., "text": ..}}.</summary>
    public void NotificationScript_Receive(object sender, NotificationEventArgs args) {
        var dict = args.dict as Dictionary<string, object>;
        object value;
        if (dict == null || !dict.TryGetValue("subscription", out value))
            return;
        var notice = value as Dictionary<string, object>;
        if (notice == null || OnSubscriptionNotificationReceived == null)
            return;
        object title, text;
        notice.TryGetValue("title", out title);
        notice.TryGetValue("text", out text);
        OnSubscriptionNotificationReceived(text as string, title as string);
        if (OnSubscriptionChanged != null)
            OnSubscriptionChanged();
    }
}

/// <summary>The folder (under the downloaded content) that holds what the store unlocks.</summary>
public class StoreEntry {
    public static string StorageDirName = "Store";
}

public static class StoreUtils {
    /// <summary>
    /// The discount of salePrice against basePrice as "50%", or "" when either price has no
    /// number or there is no discount. "$4.99" and "2,49 €" both read.
    /// </summary>
    public static string GetDiscountString(string basePrice, string salePrice) {
        double full, sale;
        if (!ParsePrice(basePrice, out full) || !ParsePrice(salePrice, out sale) || full <= 0 || sale >= full)
            return string.Empty;
        int percent = (int)Math.Round((1 - sale / full) * 100);
        return percent <= 0 ? string.Empty : percent + "%";
    }

    static bool ParsePrice(string price, out double value) {
        value = 0;
        if (string.IsNullOrEmpty(price))
            return false;
        var digits = new System.Text.StringBuilder();
        foreach (char c in price) {
            if (char.IsDigit(c))
                digits.Append(c);
            else if ((c == '.' || c == ',') && digits.Length > 0)
                digits.Append('.');
        }
        string s = digits.ToString().TrimEnd('.');
        return s.Length > 0 && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }
}
