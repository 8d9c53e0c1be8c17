/*
 * Maps the device quality level to rendering features and sizes: each property compares
 * Device.Quality against fixed thresholds.
 */
using Evrerel;

public static class FeatureAvailability
{
    public static bool SupportStarTwinkle { get { return Device.Quality > 1; } }
    public static bool SupportStarTrails { get { return Device.Quality > 2; } }
    /// <summary>
    /// Quality above 5 gives 2, above 3 up to 5 gives 3, otherwise 0.
    /// </summary>
    public static int SupportInterfaceBlur { get { return Device.Quality > 5 ? 2 : Device.Quality > 3 ? 3 : 0; } }
    public static bool SupportPreloadSelectedObject { get { return true; } }
    public static int StarCoronaResolution { get { return Device.Quality > 8 ? 1024 : 256; } }
    public static int TextureMaxLod
    {
        get
        {
            // Above 7 gives 5, above 5 gives 4, otherwise 3.
            if (Device.Quality > 7)
            {
                return 5;
            }
            else if (Device.Quality > 5)
            {
                return 4;
            }
            return 3;
        }
    }

    public static bool SupportAtmosphereScatteringInPixel { get { return Device.Quality > 8; } }

    public static bool SupportHDRVisualEffects
    {
        get
        {
            // Also needs HDR support reported by CamerasEffectsManager.
            return Device.Quality > 5 && CamerasEffectsManager.HDRSupported;
        }
    }

    public static bool SupportHIEarth { get { return Device.Quality > 4; } }

    public static bool SupportShadows { get { return Device.Quality > 5; } }
}
