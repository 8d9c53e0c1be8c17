using System.Globalization;
using UnityEngine;

namespace Evrerel {
    // What the device can do and how it is set up.
    public static class Device {
        // Quality tier, 1 (weakest) to 8, chosen from the memory the device has; the feature
        // switches compare against it.
        public static int Quality {
            get {
                int memory = SystemInfo.systemMemorySize;
                if (memory <= 0)
                    return 8;
                return Mathf.Clamp(memory / 512, 1, 8);
            }
        }

        public static string Model {
            get { return SystemInfo.deviceModel; }
        }

        public static bool Is12HourFormat {
            get { return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("h"); }
        }

        public static bool IsPortrait {
            get { return Screen.height > Screen.width; }
        }

        public static string GetDeviceDescription() {
            return string.Format("{0}, {1}, {2}x{3}", SystemInfo.deviceModel, SystemInfo.operatingSystem, Screen.width, Screen.height);
        }
    }

    // Log lines for the platform's console.
    public static class NativeLog {
        public static void Log(string message) {
            Debug.Log(message);
        }
    }
}
