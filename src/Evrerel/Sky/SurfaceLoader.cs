/*
 * Maps surface names to prefab paths under Resources and loads each prefab at most once. A single
 * lazily created instance holds the path table, a cache of loaded prefabs, and surfaceModes, which
 * lists the surface names that make up each display mode. GetSurfacePrefab fills the cache on the
 * first request for a name and returns the cached object afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Sky
{
	public class SurfaceLoader
	{
		/// <summary>
		/// Created on the first read of Instance and reused for every later read.
		/// </summary>
		private static SurfaceLoader instance;

		Dictionary<string, string> resourcePaths;
		/// <summary>
		/// Keyed like resourcePaths. A null value records a name that had no path, or whose load
		/// returned no GameObject.
		/// </summary>
		Dictionary<string, GameObject> prefabs;
		/// <summary>
		/// Each mode name maps to its surfaces, each list starting with Main; for example,
		/// AtlasMode is Main, Atlas and HD.
		/// </summary>
		public Dictionary<string, List<string>> surfaceModes { private set; get; }

		private SurfaceLoader()
		{
			resourcePaths = new Dictionary<string, string>();
			prefabs = new Dictionary<string, GameObject>();
			// These keys are the names that callers pass to GetSurfacePrefab, and any name not
			// listed here yields null.
			resourcePaths["Atlas"] = "Prefabs/Solar/Surface/AtlasSurface";
			resourcePaths["AsteroidPrefab"] = "Prefabs/Solar/Surface/AsteroidPrefabSurface";
			resourcePaths["BumpCloud"] = "Prefabs/Solar/Surface/BumpCloudsSurface";
			resourcePaths["Bump"] = "Prefabs/Solar/Surface/BumpSurface";
			resourcePaths["Comet"] = "Prefabs/Solar/Surface/CometSurface";
			resourcePaths["CometPrefab"] = "Prefabs/Solar/Surface/CometPrefabSurface";
			resourcePaths["CometPointTail"] = "Prefabs/Solar/Surface/CometPointTailSurface";
			resourcePaths["FakeLand"] = "Prefabs/Solar/Surface/FakeLandSurface";
			resourcePaths["Interior"] = "Prefabs/Solar/Surface/InteriorSurface";
			resourcePaths["Mission"] = "Prefabs/Solar/Surface/MissionSurface";
			resourcePaths["Moon"] = "Prefabs/Solar/Surface/MoonSurface";
			resourcePaths["Panorama"] = "Prefabs/Solar/Surface/PanoramaSurface";
			resourcePaths["Point"] = "Prefabs/Solar/Surface/PointSurface";
			resourcePaths["SunPoint"] = "Prefabs/Solar/Surface/SunPointSurface";
			resourcePaths["SatellitePoint"] = "Prefabs/Solar/Surface/SatellitePointSurface";
			resourcePaths["Ring"] = "Prefabs/Solar/Surface/RingSurface";
			resourcePaths["Shadow"] = "Prefabs/Solar/Surface/ShadowSurface";
			resourcePaths["Small"] = "Prefabs/Solar/Surface/SmallSurface";
			resourcePaths["Solid"] = "Prefabs/Solar/Surface/SolidSurface";
			resourcePaths["Sun"] = "Prefabs/Solar/Surface/SunSurface";
			resourcePaths["HD"] = "Prefabs/Solar/Surface/HDSurface";
			resourcePaths["Missions"] = "Prefabs/Solar/Surface/MissionsSurface";
			resourcePaths["Saturn"] = "Prefabs/Solar/Surface/SaturnSurface";
            resourcePaths["Uranus"] = "Prefabs/Solar/Surface/UranusSurface";
			resourcePaths["Flow"] = "Prefabs/Solar/Surface/FlowSurface";
			resourcePaths["Earth"] = "Prefabs/Solar/Surface/EarthSurface";
            resourcePaths["EarthLow"] = "Prefabs/Solar/Surface/EarthLowSurface";
            resourcePaths["EarthAtmosphere"] = "Prefabs/Solar/Surface/EarthAtmosphereSurface";
            resourcePaths["MarsAtmosphere"] = "Prefabs/Solar/Surface/MarsAtmosphereSurface";
            resourcePaths["NewSolid"] = "Prefabs/Solar/Surface/NewSolidSurface";
            resourcePaths["Sun2"] = "Prefabs/Solar/Surface/SunSurface2";
            resourcePaths["Corona"] = "Prefabs/Solar/Surface/CoronaSurface";
            resourcePaths["Prominences"] = "Prefabs/Solar/Surface/ProminencesSurface";
            resourcePaths["Aurora"] = "Prefabs/Solar/Surface/AuroraSurface";
			resourcePaths["BumpCloudsFlow"] = "Prefabs/Solar/Surface/BumpCloudsFlowSurface";
			resourcePaths["Venus"] = "Prefabs/Solar/Surface/VenusSurface";
			resourcePaths["Mars"] = "Prefabs/Solar/Surface/MarsSurface";
			resourcePaths["Halo"] = "Prefabs/Solar/Surface/HaloSurface";
			surfaceModes = new Dictionary<string, List<string>>();
			surfaceModes["BaseMode"] = new List<string>(new string[] { "Main" });
			surfaceModes["AtlasMode"] = new List<string>(new string[] { "Main", "Atlas", "HD" });
			surfaceModes["InteriorMode"] = new List<string>(new string[] { "Main", "Interior" });
			surfaceModes["MissionsMode"] = new List<string>(new string[] { "Main", "Missions" });
		}

		public static SurfaceLoader Instance
		{
			get
			{
				if (instance == null)
					instance = new SurfaceLoader();
				return instance;
			}
		}

		public GameObject GetSurfacePrefab(string name)
		{
			// The first request for a name decides its cache entry: Resources.Load for a known
			// key, null for any other. A failed load is cached as well and never retried. For
			// example, asking twice for an unknown "Foo" loads nothing and logs "NULL is Foo" both
			// times.
			if (!prefabs.ContainsKey(name))
			{
				if (resourcePaths.ContainsKey(name))
					prefabs[name] = Resources.Load(resourcePaths[name]) as GameObject;
				else 
					prefabs[name] = null;
			} 
			if (prefabs[name] == null)
				Debug.Log("NULL is " + name);
			return prefabs[name];
		}

	}
}
