using System;

namespace Evrerel.Sky {
    /// <summary>
    /// In-app purchase gates, wired to the store: premium opens everything, base opens the
    /// calendar beyond the free part. Locked content checks these and opens the store.
    /// </summary>
    public static class Unlocker {
        public static Func<bool> PremiumAccessEnabled = () => StoreManager.Instance.HasPremiumAccess;
        public static Func<bool> BaseAccessEnabled = () => StoreManager.Instance.HasBaseAccess;
        public static Func<bool> SatellitesUnlocked = () => PremiumAccessEnabled == null || PremiumAccessEnabled();
    }
}
