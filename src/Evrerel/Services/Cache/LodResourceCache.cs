namespace Evrerel.Services.Cache {
    /// <summary>
    /// Shared LOD resources kept between scenes. The loaders here load each resource themselves and
    /// put nothing in it, so there is nothing to dispose of.
    /// </summary>
    public static class LodResourceCache {
        public static void RemoveAndDisposeUnusedPersistentResources() {
        }
    }
}
