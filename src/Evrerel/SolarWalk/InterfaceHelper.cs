/*
 * Static helpers for support and store links. One builds a plain-text support mail body with one
 * "Key: value" line per device, graphics, processor and sensor property, plus language lines.
 * Another produces a version string of bundle id, version and git hash. A third turns a store or
 * web path into a URL, logs it as a Flurry event, and opens it with Application.OpenURL.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk {
    public class InterfaceHelper {
        public static string GetSupportMailBody() {
            string version = GetVersionString();

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}: {1}\n", "OS", SystemInfo.operatingSystem);
            sb.AppendFormat("{0}: {1}\n", "Model", SystemInfo.deviceModel);
            sb.AppendFormat("{0}: {1}\n", "Version ", version);
            sb.AppendFormat("{0}: {1}\n", "System Memory Size", SystemInfo.systemMemorySize);
            sb.AppendFormat("{0}: {1}\n", "Graphics Memory Size", SystemInfo.graphicsMemorySize);
            sb.AppendFormat("{0}: {1}\n", "Graphics Device ID", SystemInfo.graphicsDeviceID);
            sb.AppendFormat("{0}: {1}\n", "Graphics Device Vendor ID", SystemInfo.graphicsDeviceVendorID);
            sb.AppendFormat("{0}: {1}\n", "Graphics API Version", SystemInfo.graphicsDeviceVersion);
            sb.AppendFormat("{0}: {1}\n", "Graphics ShaderLevel", SystemInfo.graphicsShaderLevel);
            sb.AppendFormat("{0}: {1}\n", "Graphics ComputeShaders", SystemInfo.supportsComputeShaders);
            sb.AppendFormat("{0}: {1}\n", "Graphics RenderTextures", SystemInfo.supportsRenderTextures);
            sb.AppendFormat("{0}: {1}\n", "ProcessorType", SystemInfo.processorType);
            sb.AppendFormat("{0}: {1}\n", "ProcessorCount", SystemInfo.processorCount);
            sb.AppendFormat("{0}: {1}\n", "Accelerometer", SystemInfo.supportsAccelerometer ? "Yes" : "No");
            sb.AppendFormat("{0}: {1}\n", "Gyroscope", SystemInfo.supportsGyroscope ? "Yes" : "No");
            sb.AppendFormat("{0}: {1}\n", "Location Service", SystemInfo.supportsLocationService ? "Yes" : "No");
            // Language lines are added only when the values are non-null, so the body may end with
            // the sensor line.
            if (Localization.activeLanguage != null) {
                sb.AppendFormat("{0}: {1}\n", "Active Language", Localization.activeLanguage);
            }
            if (Localization.systemLanguage != null) {
                sb.AppendFormat("{0}: {1}\n", "System Language", Localization.systemLanguage);
            }

            string body = sb.ToString();
            return body;
        }

        public static string GetVersionString() {
            // The three parts are joined with single spaces.
            var version = string.Format("{0} {1} {2}", Versions.BundleId, Versions.Version, Versions.GitHash);
            return version;
        }

        public static void OpenMarket(string path, bool showInsideApp) {
            // The %BUNDLE_ID% placeholder is replaced first, so a path made only of it becomes the
            // app's own id. If that id starts with "com.", it then gets a details link.
            path = path.Replace("%BUNDLE_ID%", Versions.BundleId);
            if (path.StartsWith("com.")) {
                path = "market://details?id=" + path;
            } else if (!path.StartsWith("http://") && !path.StartsWith("https://")) {
                path = "market://search?q=pub:" + path;
            }

            // The event records the final rewritten URL, not the path that was passed in.
            FlurryAgent.Instance.logEvent("Menu - Open URL", new Dictionary<string, string> { 
                { "Url", path },
            });
            Application.OpenURL(path);
        }
    }
}
