/*
 * Plugs this class's path prefix methods into PathManager's hooks and switches PathManager to
 * streaming assets. Each prefix reads PathManager.UseStreamingAssets when it is called, not when
 * it is registered. With the flag true, they return an empty prefix, or "Satellites" for satellite
 * models. With the flag false, they build a folder under StoreEntry.StorageDirName.
 */
using System.IO;
using Evrerel.SolarWalk;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{

	public static class PathManagerTune
	{
		public static void Init()
		{
			// Method groups are assigned as delegates; the flag is set last, but it only matters
			// when a prefix is requested.
			PathManager.FakelandSurfacePathPrefix = FakelandSurfacePathPrefix;
			PathManager.InteriorSurfacePathPrefix = InteriorSurfacePathPrefix;
			PathManager.MissionSurfacePathPrefix  = MissionSurfacePathPrefix;
			PathManager.SatelliteModelPathPrefix  = SatelliteModelPathPrefix;
			PathManager.DSOPathPrefix 			  = DSOPathPrefix;
			PathManager.AsteroidSurfacePathPrefix =  AsteroidSurfacePathPrefix;
			PathManager.CometSurfacePathPrefix =  CometSurfacePathPrefix;
			PathManager.SmallSurfacePathPrefix =  SmallSurfacePathPrefix;
			PathManager.UseStreamingAssets = true;
		}
		
		public static string FakelandSurfacePathPrefix(SolarObject solarObject)
		{
			return PathManager.UseStreamingAssets ? string.Empty : Path.Combine(StoreEntry.StorageDirName, "PlanetsUpgrade");
		}
		
		public static string InteriorSurfacePathPrefix()
		{
			return PathManager.UseStreamingAssets ? string.Empty : Path.Combine (StoreEntry.StorageDirName, "PlanetsUpgrade");
		}
		
		public static string MissionSurfacePathPrefix(SolarObject solarObject)
		{
			// Satellite objects use the satellite model prefix instead of the planets folder.
			if (solarObject is SatelliteSolarObject)
				return SatelliteModelPathPrefix ();
			return PathManager.UseStreamingAssets ? string.Empty :  Path.Combine (StoreEntry.StorageDirName, "PlanetsUpgrade");
		}

		public static string SatelliteModelPathPrefix()
		{
			return PathManager.UseStreamingAssets ? "Satellites" : Path.Combine (StoreEntry.StorageDirName, "Satellites");
		}
		
		public static string DSOPathPrefix()
		{
			return PathManager.UseStreamingAssets ? string.Empty : Path.Combine (StoreEntry.StorageDirName, "DSO");
		}
		
		public static string AsteroidSurfacePathPrefix()
		{
			// The asteroid, comet and small-body prefixes all resolve to the same ExtSS folder.
			return PathManager.UseStreamingAssets ? string.Empty : Path.Combine (StoreEntry.StorageDirName, "ExtSS");
		}

		public static string CometSurfacePathPrefix()
		{
			return PathManager.UseStreamingAssets ? string.Empty : Path.Combine (StoreEntry.StorageDirName, "ExtSS");
		}

		public static string SmallSurfacePathPrefix()
		{
			return PathManager.UseStreamingAssets ? string.Empty : Path.Combine (StoreEntry.StorageDirName, "ExtSS");
		}
	}

}
