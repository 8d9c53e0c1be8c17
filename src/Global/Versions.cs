using UnityEngine;

// Build information of the app.
public static class Versions {
    private const string LastVersionKey = "LastLaunchedVersion";
    private static bool? isNewVersionLaunch;

    public static string Version = "2.0.0";
    public static string GitHash = "";

    public static string BundleId {
        get { return Application.bundleIdentifier; }
    }

    // True for the whole first run after an install or an update.
    public static bool IsNewVersionLaunch {
        get {
            if (!isNewVersionLaunch.HasValue) {
                isNewVersionLaunch = PlayerPrefs.GetString(LastVersionKey, "") != Version;
                PlayerPrefs.SetString(LastVersionKey, Version);
            }
            return isNewVersionLaunch.Value;
        }
    }
}
