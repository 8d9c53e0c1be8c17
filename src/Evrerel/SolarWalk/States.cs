/*
 * Holds the app's user settings as static fields initialised to their defaults, with Load reading
 * them from PlayerPrefs and Save writing them back under fixed key strings. Booleans are stored as
 * the integers 1 and 0. AllowExitToHome lives only in memory.
 */
using UnityEngine;

namespace Evrerel.SolarWalk
{
    public class States
    {
        public static float magnitude = 0.5f;
        public static bool isOrreryMode;
        public static bool isSounds = true;
        public static bool isMusic = true;
        public static bool isPlanetSounds = true;
        public static bool isImperial;
        public static bool isFahrenheit;
        public static bool isOrbits = true;
        public static bool isArtificialObjects = true;
        public static bool isCaptions = true;
        public static bool shouldShowTutorial = true;
        public static bool isStarsSelectable = true;
        public static bool isCalendarNotificationOn = true;
        public static bool isVisualEffects = true;

        /// <summary>
        /// Not written by Save or read by Load, so it starts false on each launch.
        /// </summary>
        public static bool AllowExitToHome
        {
            get
            {
                return allowExitToHome;
            }
            set
            {
                if (value == allowExitToHome)
                {
                    return;
                }

                allowExitToHome = value;
            }
        }

        /// <summary>
        /// Renaming any key string makes the value saved under the old name unreadable, so Load
        /// falls back to the default.
        /// </summary>
        private static string magnitudeKey = "Magnitude";
        private static string isOrreryModeKey = "OrreryMode";
        private static string isSoundsKey = "Sounds";
        private static string isMusicKey = "Music";
        private static string isPlanetSoundsKey = "PlanetSounds";
        private static string isImperialKey = "Imperial";
        private static string isFahrenheitKey = "Fahrenheit";
        private static string isOrbitsKey = "Orbits";
        private static string isArtificialObjectsKey = "ArtificialObjects";
        private static string isCaptionsKey = "Captions";
        private static string shouldShowTutorialKey = "ShouldShowTutorial";

        private static string isStarsSelectableKey = "StarsSelectable";
        private static string isCalendarNotificationOnKey = "CalendarNotificationOn";
        private static string isVisualEffectsKey = "VisualEffects";

        private static bool allowExitToHome;

        private static bool LoadBool(string key, bool defaultValue)
        {
            // The default applies only when the key is absent; any stored integer other than 1
            // reads as false.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
        }

        private static void SaveBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static void Load()
        {
            // Load's defaults match the field initialisers, so a fresh install gives the same
            // values whether or not Load has run.
            magnitude = PlayerPrefs.GetFloat(magnitudeKey, 0.5f);
            isOrreryMode = LoadBool(isOrreryModeKey, false);
            isSounds = LoadBool(isSoundsKey, true);
            isMusic = LoadBool(isMusicKey, true);
            isPlanetSounds = LoadBool(isPlanetSoundsKey, true);
            isImperial = LoadBool(isImperialKey, false);
            isFahrenheit = LoadBool(isFahrenheitKey, false);
            isOrbits = LoadBool(isOrbitsKey, true);
            isArtificialObjects = LoadBool(isArtificialObjectsKey, true);
            isCaptions = LoadBool(isCaptionsKey, true);
            shouldShowTutorial = LoadBool(shouldShowTutorialKey, true);
            isStarsSelectable = LoadBool(isStarsSelectableKey, true);
            isCalendarNotificationOn = LoadBool(isCalendarNotificationOnKey, true);
            // Visual effects are forced off on devices without HDR visual-effect support, and the
            // next Save then stores false, replacing the saved choice.
            isVisualEffects = LoadBool(isVisualEffectsKey, true) && FeatureAvailability.SupportHDRVisualEffects;
        }

        public static void Save()
        {
            // Each Save writes every setting, including ones unchanged since Load.
            PlayerPrefs.SetFloat(magnitudeKey, magnitude);
            SaveBool(isOrreryModeKey, isOrreryMode);
            SaveBool(isSoundsKey, isSounds);
            SaveBool(isMusicKey, isMusic);
            SaveBool(isPlanetSoundsKey, isPlanetSounds);
            SaveBool(isImperialKey, isImperial);
            SaveBool(isFahrenheitKey, isFahrenheit);
            SaveBool(isOrbitsKey, isOrbits);
            SaveBool(isArtificialObjectsKey, isArtificialObjects);
            SaveBool(isCaptionsKey, isCaptions);
            SaveBool(shouldShowTutorialKey, shouldShowTutorial);
            SaveBool(isStarsSelectableKey, isStarsSelectable);
            SaveBool(isCalendarNotificationOnKey, isCalendarNotificationOn);
            SaveBool(isVisualEffectsKey, isVisualEffects);
        }
    }
}
