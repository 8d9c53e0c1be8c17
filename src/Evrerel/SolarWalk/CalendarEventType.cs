/*
 * Describes a calendar event type loaded from server JSON, and holds two static tables: TypeByID
 * maps prefixed id strings to the EventType enum, and icons maps EventType to a Rect region. The
 * constructor maps its "_id" through TypeByID, defaulting to Custom, and IconRect maps that type
 * through icons, again defaulting to Custom. CalendarEvent looks up TypeByID with "eventType_2_"
 * prepended to its TypeID and takes Description, MediaID and IconRect from its assigned type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Класс, описывающий тип календарного события. Пример - lunar eclipse, launch событие 
	/// </summary>
	public class CalendarEventType
	{
		/// <summary>
		/// Every key begins with "eventType_2_". Lookups are exact, case-sensitive string matches,
		/// and ids not listed here map to Custom.
		/// </summary>
		public static Dictionary<string, EventType> TypeByID = new Dictionary<string, EventType>()
		{
			{ "eventType_2_0868946C-1D46-1634-8DBB-584B8F154EA3", EventType.Solstice },
			{ "eventType_2_0E0630E6-BCA3-ED56-BE88-517FC647A4A4", EventType.FullMoon },
			{ "eventType_2_DFD4CEEC-C5A2-6842-93B5-EAF1940D2178", EventType.NewMoon },
			{ "eventType_2_C2566D26-B426-013B-9CCD-BFDBA0D0DD88", EventType.LunarEclipse },
			{ "eventType_2_7D8DD845-4A09-5796-9526-ED168649BA65", EventType.SolarEclipse },
			{ "eventType_2_7A4EAC91-E739-CA38-A4A2-D61CE0C19C2F", EventType.MeteorShower },
			{ "eventType_2_9B7EF054-1CB8-E3C1-83B5-DD73100EF880", EventType.Opposition },
			{ "eventType_2_A4692B1A-9273-8F00-92E9-357521E73EDF", EventType.Equinox },
			{ "eventType_2_F64997E4-5B03-6CC2-AD10-72C7E091EDEF", EventType.ClosestApproach },
			{ "eventType_2_D6F59F02-528F-D5EC-9106-928AA714A25E", EventType.Occultation },
			{ "eventType_2_13BDE1BC-A95D-584F-8F6D-D9CC04A85D4F", EventType.AstronautBirthday },
			{ "eventType_2_A9B3084B-40D8-6B57-BD6F-976D431E26CC", EventType.AstronomerBirthday },
			{ "eventType_2_3B891697-E1BA-BA34-B195-717BC838DC2D", EventType.Perihelion },
			{ "eventType_2_42A43680-72F3-C465-8032-FC1940762696", EventType.Conjunction },
			{ "eventType_2_5728512B-FA1A-1C42-B67A-8FA95A7A46A4", EventType.Elongation },
			{ "eventType_2_8BE393D0-5CAA-3E05-9E07-E1CFF903A12C", EventType.InternationalAstronomyHolidays },
			{ "eventType_2_B935B9C8-7380-9A78-9101-3F8FDED50054", EventType.FirstQuarterMoon },
			{ "eventType_2_D78600AF-01D5-98A0-857F-8DB946BB01F4", EventType.LastQuarterMoon },
			{ "eventType_2_CCD198FB-6C58-7E42-933C-5EA2C2AB652F", EventType.MoonAtApogee },
			{ "eventType_2_0202E0DE-D779-E9FF-B817-CF997F112144", EventType.MoonAtPerigee },
			{ "eventType_2_1BAC0A50-B583-D79F-98CA-41B9584F4796", EventType.SpacecraftLaunch },
			{ "eventType_2_128A5661-4903-00D8-8BFA-441CA427BF1C", EventType.OrbitInsertion },
			{ "eventType_2_1E14F13F-AD3E-F6E5-9296-28362252414A", EventType.SpacecraftFlyby },
			{ "eventType_2_FC54E327-74ED-55FD-82DA-102D53F00502", EventType.SpacecraftLanding },
			{ "eventType_2_57CB9FF3-2584-32D4-BF9C-192D8582C3B6", EventType.SpacecraftLastContact },
			{ "eventType_2_EAD81C9E-B348-078A-B77F-891BE953AD51", EventType.SpacecraftFailure },
			{ "eventType_2_EBC86CD3-0A72-6F91-BFFD-0F87DF150110", EventType.NewInvestigationDone },
			{ "eventType_2_7BC96B9F-7A7B-39CA-965A-2223DDAFE81D", EventType.Discovery },
			{ "eventType_2_82661E99-4D8D-03F2-9C3C-0902F969F5A3", EventType.NewPhotoReleased },
			{ "eventType_2_1EEABAED-9D26-FAE4-B921-4A13812D4C92", EventType.Anniversary },
		};

		/// <summary>
		/// Each non-Custom entry is a 40-by-40 rect at offsets in steps of 40, and Custom's rect
		/// has zero size. Several types share a rect, such as the three lunar eclipse kinds. Types
		/// absent here, such as MeteorShower, AstronautBirthday and AstronomerBirthday, get
		/// Custom's zero rect through IconRect.
		/// </summary>
		public static Dictionary<EventType, Rect> icons = new Dictionary<EventType, Rect>()
		{
			{ EventType.Custom, new Rect(0, 0, 0, 0) },
			{ EventType.NewMoon, new Rect(0, 0, 40, 40) },
			{ EventType.FullMoon, new Rect(40, 0, 40, 40) },
			{ EventType.FirstQuarterMoon, new Rect(120, 0, 40, 40) },
			{ EventType.LastQuarterMoon, new Rect(80, 0, 40, 40) },
			{ EventType.LunarEclipse, new Rect(80, 40, 40, 40) },
			{ EventType.PenumbralLunarEclipse, new Rect(80, 40, 40, 40) },
			{ EventType.PartialLunarEclipse, new Rect(80, 40, 40, 40) },
			{ EventType.SolarEclipse, new Rect(120, 40, 40, 40) },
			{ EventType.HybridSolarEclipse, new Rect(120, 40, 40, 40) },
			{ EventType.AnnularSolarEclipse, new Rect(120, 40, 40, 40) },
			{ EventType.Equinox, new Rect(0f, 40, 40, 40) },
			{ EventType.Solstice, new Rect(40, 40, 40, 40) },
			{ EventType.Occultation, new Rect(0, 80, 40, 40) },
			{ EventType.Opposition, new Rect(40, 80, 40, 40) },
			{ EventType.ClosestApproach, new Rect(80, 80, 40, 40) },
			{ EventType.NewPhotoReleased, new Rect(120, 80, 40, 40) },
			{ EventType.NewInvestigationDone, new Rect(120, 80, 40, 40) },
			{ EventType.InternationalAstronomyHolidays, new Rect(120, 80, 40, 40) },
			{ EventType.SpacecraftLaunch, new Rect(40, 160, 40, 40) },
			{ EventType.SpacecraftFlyby, new Rect(80, 160, 40, 40) },
			{ EventType.OrbitInsertion, new Rect(120, 160, 40, 40) },
			{ EventType.SpacecraftLanding, new Rect(0, 200, 40, 40) },
			{ EventType.SpacecraftLastContact, new Rect(80, 200, 40, 40) },
			{ EventType.Discovery, new Rect(0, 240, 40, 40) },
			{ EventType.Perihelion, new Rect(0, 240, 40, 40) },
			{ EventType.SpacecraftFailure, new Rect(120, 200, 40, 40) },
			{ EventType.Anniversary, new Rect(120, 240, 40, 40) },
			{ EventType.Conjunction, new Rect(40, 240, 40, 40) },
			{ EventType.Elongation, new Rect(80, 240, 40, 40) },
			{ EventType.MoonAtApogee, new Rect(40, 280, 40, 40) },
			{ EventType.MoonAtPerigee, new Rect(0, 280, 40, 40) },
		};
	
		private string _typeID;
		private string _name;
		private string _description;
		private string _mediaID;
		/// <summary>
		/// Fixed at construction; it decides which icon rect IconRect returns.
		/// </summary>
		private EventType _enumedType;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="CalendarEventType"/> from <see cref="IDictionary"/>, retrieved from server
		/// </summary>
		/// <param name="djson">Djson retrieved from server</param>
		public CalendarEventType(IDictionary djson)
		{
			// communal
			_typeID = djson["_id"] as string;

			// json data
			IDictionary json = djson["data"] as IDictionary;
			_name = json["name"] as string;
			_description = json["description"] as string;
			_mediaID = json["media"] as string;
			// Looks up the raw "_id", so only ids that already carry the "eventType_2_" prefix map
			// to a known type. A null id makes ContainsKey throw.
			if (TypeByID.ContainsKey(_typeID))
			{
				_enumedType = TypeByID[_typeID];
			}
			else
			{
				_enumedType = EventType.Custom;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Name of event type
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Description of event type
		/// </summary>
		public string Description
		{
			get { return _description; }
		}

		public string ID
		{
			get { return _typeID; }
		}

		public string MediaID
		{
			get { return _mediaID; }
		}

		public Rect IconRect
		{
			get
			{
				// Falls back to Custom's zero-size rect for any type with no icon entry.
				if (icons.ContainsKey(_enumedType))
				{
					return icons[_enumedType];
				}
				else
				{
					return icons[EventType.Custom];
				}
			}
		}
		#endregion
	}
}
