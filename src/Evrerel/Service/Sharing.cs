using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Evrerel.Service {
    /// <summary>
    /// Sharing: takes the screenshot through the given cameras, then hands text and image to the
    /// platform share sheet. There is no share sheet here: each request is logged and reported
    /// as done.
    /// </summary>
    public class Sharing {
        public enum SharingMode {
            Activity,
            Email,
            Facebook,
            Twitter,
            Gallery,
        }

        public enum SharingResult {
            Done,
            Error,
        }

        public static readonly Sharing Instance = new Sharing();

        /// <summary>Cameras rendered into the screenshot, in order.</summary>
        public static List<Camera> screenshotCameras = new List<Camera>();

        public event Action<SharingMode, SharingResult> onSharingFinished;

        /// <summary>
        /// Takes the screenshot at the end of the frame: captured and ended are called around each
        /// camera of screenshotCameras, then the picture is saved as a png at path. Headless there
        /// is no picture: the file is a blank 1x1 png.
        /// </summary>
        public static IEnumerator CaptureScreenshot(Action<Camera> captured, Action<Camera> ended, string path) {
            yield return new WaitForEndOfFrame();
            foreach (var camera in screenshotCameras) {
                if (captured != null)
                    captured(camera);
                if (ended != null)
                    ended(camera);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, BlankPng);
            Debug.Log("Sharing: screenshot " + Screen.width + "x" + Screen.height + " saved (blank) to " + path);
        }

        // A 1x1 transparent png.
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>Waits until the screenshot file exists (at most 5 s), then runs action.</summary>
        public static IEnumerator actionWithScreenshot(Action action, string path) {
            float waited = 0;
            while (!File.Exists(path) && waited < 5) {
                waited += Time.deltaTime;
                yield return null;
            }
            action();
        }

        public void ShareActivity(string text, string subject, string filePath, string mimeType = "image/png") {
            Finish(SharingMode.Activity, "activity: text=\"" + text + "\" subject=\"" + subject + "\" file=" + filePath + " type=" + mimeType);
        }

        public void ShareEmail(string body, string attachmentPath, string subject, string recipient) {
            Finish(SharingMode.Email, "e-mail: to=" + recipient + " subject=\"" + subject + "\" attachment=" + attachmentPath + " body=\"" + body + "\"");
        }

        public void ShareFacebook(string text, string imagePath) {
            Finish(SharingMode.Facebook, "facebook: text=\"" + text + "\" image=" + imagePath);
        }

        public void SaveToGallery(string fileName, string description, string album, string imagePath) {
            Finish(SharingMode.Gallery, "gallery: " + album + "/" + fileName + " \"" + description + "\" from " + imagePath);
        }

        void Finish(SharingMode mode, string what) {
            Debug.Log("Sharing: " + what);
            if (onSharingFinished != null)
                onSharingFinished(mode, SharingResult.Done);
        }
    }
}
