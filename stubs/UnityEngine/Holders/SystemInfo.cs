// Stand-in for UnityEngine.SystemInfo (headless): plain fixed values for a machine with no GPU or sensors.
namespace UnityEngine {
    /// <summary>
    /// processorCount alone reads the real machine here; Unity reports all of these from the device
    /// it runs on.
    /// </summary>
    public static class SystemInfo {
        public static string operatingSystem { get { return "Headless"; } }
        public static string deviceModel { get { return "Headless"; } }
        public static int systemMemorySize { get { return 4096; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "Headless"; } }
        public static int graphicsShaderLevel { get { return 30; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static string processorType { get { return "Headless"; } }
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
    }
}
