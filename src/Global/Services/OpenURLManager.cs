using System;
using UnityEngine;

/// <summary>Launches by URL scheme: the platform hands the URL to Open, which passes it to OpenedByURL.
/// A URL that launched the app (Launch) comes before anyone listens: it is kept and handed to the
/// first listener.</summary>
public class OpenURLManager {
    public static readonly OpenURLManager Instance = new OpenURLManager();

    Action<string> openedByURL;
    string launchURL;

    public event Action<string> OpenedByURL {
        add {
            openedByURL += value;
            if (launchURL != null) {
                string url = launchURL;
                launchURL = null;
                Debug.Log("OpenURLManager: launched by " + url);
                value(url);
            }
        }
        remove { openedByURL -= value; }
    }

    public void Launch(string url) {
        launchURL = url;
    }

    public void Open(string url) {
        Debug.Log("OpenURLManager: opened by " + url);
        if (openedByURL != null)
            openedByURL(url);
    }
}
