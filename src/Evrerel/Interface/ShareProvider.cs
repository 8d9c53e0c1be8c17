using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface {
    /// <summary>Hooks the app sets for sharing: which cameras make the screenshot, and the link added to messages.</summary>
    public static class ShareProvider {
        public static Func<List<Camera>> GetScreenshotCamerasImpl;
        public static Func<string> GetSharingMessageLinkImpl;

        public static List<Camera> GetScreenshotCameras() {
            if (GetScreenshotCamerasImpl != null)
                return GetScreenshotCamerasImpl();
            return new List<Camera>();
        }

        public static string GetSharingMessageLink() {
            return GetSharingMessageLinkImpl != null ? GetSharingMessageLinkImpl() : string.Empty;
        }
    }
}
