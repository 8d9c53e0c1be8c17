using System;
using System.Collections;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Hands work from any thread back to the frame loop: actions run in the next Update, routines
/// are started as coroutines on the runner object. Init (on the main thread) creates the runner.
/// </summary>
public static class Dispatcher {
    static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
    static readonly ConcurrentQueue<IEnumerator> routines = new ConcurrentQueue<IEnumerator>();
    static DispatcherRunner runner;

    public static void Init() {
        if (runner != null)
            return;
        var go = new GameObject("Dispatcher");
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<DispatcherRunner>();
    }

    public static void Add(Action action) {
        if (action != null)
            actions.Enqueue(action);
    }

    public static void Add(IEnumerator routine) {
        if (routine != null)
            routines.Enqueue(routine);
    }

    /// <summary>
    /// Runs the actions queued so far (not those they queue themselves) and starts the queued
    /// routines. Called by the runner each frame; returns how many actions ran.
    /// </summary>
    public static int Update() {
        int count = actions.Count;
        int done = 0;
        Action action;
        while (done < count && actions.TryDequeue(out action)) {
            done++;
            try {
                action();
            } catch (Exception e) {
                Debug.LogError("Dispatcher: " + e);
            }
        }
        if (runner != null) {
            IEnumerator routine;
            while (routines.TryDequeue(out routine))
                runner.StartCoroutine(routine);
        }
        return done;
    }
}

public class DispatcherRunner : MonoBehaviour {
    void Update() {
        Dispatcher.Update();
    }
}
