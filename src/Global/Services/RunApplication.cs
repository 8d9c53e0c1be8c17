using UnityEngine;

/// <summary>Counts the app's launches (kept in PlayerPrefs "RunCount").</summary>
public static class RunApplication {
    const string CountKey = "RunCount";

    public static int Count {
        get { return PlayerPrefs.GetInt(CountKey, 0); }
    }

    /// <summary>Called once a launch.</summary>
    public static void Step() {
        PlayerPrefs.SetInt(CountKey, Count + 1);
        Debug.Log("RunApplication: launch " + Count);
    }
}
