using System;
using System.IO;
using Evrerel.Sky;
using UnityEngine;

namespace App.Tests {
    // What every test that starts the app's scene does first: the previous test's scene taken down
    // (it would take the taps meant for the new one), the clock of the time manager dropped, and the
    // app's own saved state, with the tutorial already seen unless the test tries a first start.
    static class AppScene {
        public static void NewScene(bool tutorialSeen = true, string folder = null) {
            foreach (GameObject root in EngineLoop.GetRootGameObjects())
                UnityEngine.Object.DestroyImmediate(root);
            TimeManager.Instance = null;
            Application.persistentDataPath = folder ?? Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
            if (tutorialSeen)
                PlayerPrefs.SetInt("ShouldShowTutorial", 0);
        }
    }
}
