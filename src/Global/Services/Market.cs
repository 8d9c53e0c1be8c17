using System.Collections.Generic;
using UnityEngine;

/// <summary>Opens an app's page in the platform store (a market:// link).</summary>
public static class Market {
    /// <summary>id is a bundle id (an app's page) or a publisher name (its apps); showInsideApp asks for the store sheet inside the app where the platform has one (not here).</summary>
    public static void OpenMarket(string id, bool showInsideApp = true) {
        string url = id.StartsWith("http://") || id.StartsWith("https://") || id.StartsWith("market://") ? id : id.StartsWith("com.") ? "market://details?id=" + id : "market://search?q=pub:" + id;
        Debug.Log("Market: open " + url + (showInsideApp ? " (inside app)" : ""));
        Application.OpenURL(url);
    }
}
