using System;
using System.Collections.Generic;

public static class DictionaryExtensions {
    // The value for key, or fallback when the dictionary has none.
    public static V GetOrElse<K, V>(this IDictionary<K, V> dictionary, K key, V fallback) {
        V value;
        return dictionary.TryGetValue(key, out value) ? value : fallback;
    }
}

public static class ActionExtensions {
    // Invokes the action when it has handlers.
    public static void Raise(this Action action) {
        if (action != null)
            action();
    }
}
