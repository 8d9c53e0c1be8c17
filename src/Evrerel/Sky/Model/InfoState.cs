namespace Evrerel.Sky {
    // The state of the info mode (the object's details shown with the rest of the sky faded) and of
    // the flight between objects.
    public static class InfoState {
        public static SkyObject skyObject;
        public static SkyObject prevSkyObject;
        public static bool isInfoMode;
        // 1 for the normal sky, going to 0 while the info panel is shown.
        public static float infoFade = 1.0f;
        public static bool IsAnimating;
        // 0..1 progress of the flight to skyObject.
        public static float FlyProgress = 1.0f;
        // Pixels kept around the object in info mode.
        public static double InfoScreenGap = 40;
    }
}
