/*
 * Data records for missions. The base class holds the shared fields, with both id and parent
 * marked as SQLite primary keys. The subclasses add Keplerian orbital elements, a landing latitude
 * and longitude, or a pass with latitude, longitude and an orbit value. None of them has
 * behaviour.
 */
using Evrerel.Sky;
using SQLite;


namespace Evrerel
{
	namespace Sky
	{
		public class MissionObject
		{
			[PrimaryKey]
			public int    id { get; set; }
			[PrimaryKey]
			public int    parent { get; set; }

			public string name { get; set; }
			public string modelTag { get; set; }
			public int    launchSiteID { get; set; }
			public double launchTime { get; set; }
		}

		public class OrbitMissionObject : MissionObject
		{
			public double epoch { get; set; }
			public double period { get; set; }
			public double semiMajorAxis { get; set; }
			public double eccentricity { get; set; }
			public double inclination { get; set; }
			public double ascendingNode { get; set; }
			public double argOfPericenter { get; set; }
			public double meanAnomaly { get; set; }
		}

		public class LandingMissionObject : MissionObject
		{
			public double latitude { get; set; }
			public double longitude { get; set; }
		}
		
		public class PassingMissionObject : MissionObject
		{
			public double latitude { get; set; }
			public double longitude { get; set; }
			public double orbit { get; set; }
		}
	}
}
