/*
 * Holds static callbacks that other code assigns to supply path prefixes, some computed per solar
 * object, plus a switch for using streaming assets.
 */
using UnityEngine;
using System;

namespace Evrerel.Sky
{
	public class PathManager
	{
		public delegate string	GetStringForSolarObject(SolarObject solarObject);
		public delegate String	GetString();
		public static GetStringForSolarObject FakelandSurfacePathPrefix;
		public static GetStringForSolarObject MissionSurfacePathPrefix;
        public static GetString InteriorSurfacePathPrefix;
        public static GetString SatelliteModelPathPrefix;
        public static GetString DSOPathPrefix;
		public static GetString AsteroidSurfacePathPrefix;
		public static GetString CometSurfacePathPrefix;
		public static GetString SmallSurfacePathPrefix;
		static bool? _useStreamingAssets;

		public static bool UseStreamingAssets
		{
			get
			{
				if (_useStreamingAssets.HasValue)
				{
					return _useStreamingAssets.Value;
				}
				// Until a value is set, the getter recomputes this on each call and returns true
				// only in the macOS editor; once set, the stored value always wins.
				bool useCache = Application.platform == RuntimePlatform.OSXEditor;

				return useCache;
			}
			set
			{
				_useStreamingAssets = value;
			}
		}
	}
}
