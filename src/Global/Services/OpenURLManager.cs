using System;
using UnityEngine;

/// <summary>Launches by URL scheme: the platform hands the URL to Open, which passes it to OpenedByURL.</summary>
public class OpenURLManager {
    public static readonly OpenURLManager Instance = new OpenURLManager();

    public event Action<string> OpenedByURL;

    public void Open(string url) {
        Debug.Log("OpenURLManager: opened by " + url);
        if (OpenedByURL != null)
            OpenedByURL(url);
    }
}
