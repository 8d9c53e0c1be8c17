// Stand-in for the Flurry analytics SDK: it logs the session start and every event it is given.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FlurryAgent {
    public static readonly FlurryAgent Instance = new FlurryAgent();

    public void startSession(string apiKey) {
        Debug.Log("Flurry: session started (" + apiKey + ")");
    }

    public void endSession() {
        Debug.Log("Flurry: session ended");
    }

    public void logEvent(string eventName, Dictionary<string, string> parameters = null) {
        var line = new StringBuilder("Flurry: ").Append(eventName);
        if (parameters != null)
            foreach (var p in parameters)
                line.Append(' ').Append(p.Key).Append('=').Append(p.Value);
        Debug.Log(line.ToString());
    }
}
