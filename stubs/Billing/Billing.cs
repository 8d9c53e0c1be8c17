// Stand-in for the platform billing plugin (in-app purchases): it logs what it is asked and answers
// unpaid. Nothing here records a purchase except RecordPurchase, which only tests can reach.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Billing {
    public static readonly Billing Instance = new Billing();

    readonly HashSet<string> purchased = new HashSet<string>();

    public event Action<string> PurchaseSucceeded;
    public event Action<string, string> PurchaseFailed;
    public event Action RestoreFinished;

    public void purchaseProduct(string productId) {
        Debug.Log("Billing: purchase asked for " + productId + " (no store here)");
        if (PurchaseFailed != null)
            PurchaseFailed(productId, "The store is not available.");
    }

    public void restoreItems() {
        Debug.Log("Billing: restore asked (no store here, nothing to restore)");
        if (RestoreFinished != null)
            RestoreFinished();
    }

    public bool isPurchased(string productId) {
        lock (purchased)
            return purchased.Contains(productId);
    }

    /// <summary>The store's price of a product; the stand-in knows none.</summary>
    public string getPrice(string productId) {
        return null;
    }

    /// <summary>For tests only: records a purchase as the store would report it.</summary>
    internal void RecordPurchase(string productId) {
        lock (purchased)
            purchased.Add(productId);
        if (PurchaseSucceeded != null)
            PurchaseSucceeded(productId);
    }

    /// <summary>For tests only: forgets recorded purchases.</summary>
    internal void ClearPurchases() {
        lock (purchased)
            purchased.Clear();
    }
}
