using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Receives pushes, local notifications and home-screen shortcuts from the platform and hands
/// them on: Receive with the payload (JSON text and its dictionary), Shortcut with the type.
/// </summary>
public class NotificationScript : MonoBehaviour {
    public PushNotification pushNotification = new PushNotification();

    public event EventHandler<NotificationEventArgs> Receive;
    public event Action<string> Shortcut;

    void Awake() {
        pushNotification.Register(PWIDs.pushwooshID, PWIDs.pushwooshGCM);
    }

    /// <summary>A notification opened by the user; json is its payload.</summary>
    public void OnNotificationReceived(string json) {
        Debug.Log("NotificationScript: received " + json);
        if (Receive != null)
            Receive(this, new NotificationEventArgs(json));
    }

    public void OnShortcut(string type) {
        Debug.Log("NotificationScript: shortcut " + type);
        if (Shortcut != null)
            Shortcut(type);
    }
}

public class NotificationEventArgs : EventArgs {
    public readonly string Json;
    /// <summary>The payload parsed: a Dictionary&lt;string, object&gt;, or null when it is not a JSON object.</summary>
    public readonly object dict;

    public NotificationEventArgs(string json) {
        Json = json;
        try {
            dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        } catch (Exception) {
            dict = null;
        }
    }
}

/// <summary>One component of type T for the whole app, on an object of its own made on first use.</summary>
public static class Singleton<T> where T : MonoBehaviour {
    static T instance;

    public static T Instance {
        get {
            if (instance == null) {
                var go = new GameObject(typeof(T).Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                instance = go.AddComponent<T>();
            }
            return instance;
        }
    }
}
