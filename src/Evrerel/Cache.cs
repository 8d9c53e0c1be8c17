/*
 * Memoises the results of a compute function for a key and a stamp. Cache keeps a single slot and
 * recomputes whenever either the key or the stamp changes. CacheEx keeps one slot per key and
 * recomputes only that key's value when its stamp changes. Neither class evicts anything on its
 * own; only CacheEx.Invalidate clears.
 */
using System;
using System.Collections.Generic;

namespace Evrerel {
    // Remembers one computed value: computes again only when the key or the stamp (for instance
    // the frame number) changes.
    public class Cache<TKey, TStamp, TValue> {
        private readonly Func<TKey, TStamp, TValue> compute;
        private bool hasValue;
        private TKey lastKey;
        private TStamp lastStamp;
        private TValue value;

        public Cache(Func<TKey, TStamp, TValue> compute) {
            this.compute = compute;
        }

        public bool IsNew(TKey key, TStamp stamp) {
            // EqualityComparer.Default handles null keys and stamps. hasValue makes the first call
            // compute even when the key and stamp equal their defaults.
            return !hasValue || !EqualityComparer<TKey>.Default.Equals(key, lastKey) || !EqualityComparer<TStamp>.Default.Equals(stamp, lastStamp);
        }

        public TValue CachedData(TKey key, TStamp stamp) {
            if (IsNew(key, stamp)) {
                // Fields are updated only after compute returns, so an exception leaves the
                // previous value and key in place.
                value = compute(key, stamp);
                lastKey = key;
                lastStamp = stamp;
                hasValue = true;
            }
            return value;
        }
    }

    // Like Cache, with one value per key.
    public class CacheEx<TKey, TStamp, TValue> {
        private readonly Func<TKey, TStamp, TValue> compute;
        private readonly Dictionary<TKey, KeyValuePair<TStamp, TValue>> values = new Dictionary<TKey, KeyValuePair<TStamp, TValue>>();

        public CacheEx(Func<TKey, TStamp, TValue> compute) {
            this.compute = compute;
        }

        public TValue CachedData(TKey key, TStamp stamp) {
            KeyValuePair<TStamp, TValue> entry;
            // Example: (a, 1) computes; (a, 1) again returns the stored value; (b, 1) computes and
            // keeps a; (a, 2) recomputes and replaces a's entry. A null key makes Dictionary
            // throw.
            if (values.TryGetValue(key, out entry) && EqualityComparer<TStamp>.Default.Equals(entry.Key, stamp))
                return entry.Value;
            TValue value = compute(key, stamp);
            values[key] = new KeyValuePair<TStamp, TValue>(stamp, value);
            return value;
        }

        public void Invalidate() {
            values.Clear();
        }
    }
}
