/*
 * Builds one calendar event from a server JSON dictionary and exposes it read-only, except
 * TypeOfEvent, which is assigned from outside. Description and MediaID fall back to that assigned
 * CalendarEventType when the event's own value is empty, and IconRect comes from it or is an empty
 * rect. Type checks either match type id strings by suffix or look up "eventType_2_" plus TypeID
 * in CalendarEventType.TypeByID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// <see cref="CalendarEvent"/> данные по событию (подробнее в классе <see cref="CalendarProvider"/>)
	/// </summary>
	public class CalendarEvent
	{
		public class EventLocation
		{
			public double lat;
			public double lon;
			public double radius;
		}

		#region Fields
		private string _eventID;
		private string _name;
		private string _description;
		private string _url;
		private string _mediaID;
		private string _typeID;
		private double? _startJD;
		private double? _finishJD;
		private List<string> _objectIDs;
		private string _selectedObjectID;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="CalendarEvent"/> from <see cref="IDictionary"/>, retrieved from server
		/// </summary>
		/// <param name="djson">Djson retrieved from server</param>
		public CalendarEvent(IDictionary djson)
		{
			// communal
			_eventID = djson["_id"] as string;

			// json data
			IDictionary jsonData = djson["data"] as IDictionary;
			_name = jsonData["name"] as string;
			_description = jsonData["info"] as string;
			_url = jsonData["url"] as string;
			_mediaID = jsonData["media"] as string;
			if (jsonData.Contains("type"))
			{
				_typeID = jsonData["type"] as string;
			}

			// A missing or empty "type" becomes "Custom", so TypeID is never empty after
			// construction.
			if (string.IsNullOrEmpty(_typeID))
			{
				Debug.Log("<color=blue>Event " + _eventID + "(" + _name + ") has custom type</color>");
				_typeID = "Custom";
			}

			_selectedObjectID = jsonData["selectedObject"] as string;
			// Each element of "objects" must be a string, since the foreach casts it.
			List<object> objectIDs = jsonData["objects"] as List<object>;

			_objectIDs = new List<string>();
			foreach (string objID in objectIDs)
			{
				_objectIDs.Add(objID);
			}

			if (jsonData.Contains("startDate"))
			{
				_startJD = Convert.ToDouble(jsonData["startDate"]);
			}
			else
			{
				// A missing start date is stored as 0 and logged.
				_startJD = 0;
				Debug.Log("<color=red>Event " + _eventID + "(" + _name + ") has no JD</color>");
			}

			if (jsonData.Contains("endDate"))
			{
				_finishJD = Convert.ToDouble(jsonData["endDate"]);
				// An end date of 0 means the event is a single moment, stored as a null FinishJD.
				if (_finishJD.Value == 0.0f)
				{
					// this is point in time, not a range
					_finishJD = null;
				}
			}
			else
			{
				_finishJD = null;
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Event ID
		/// </summary>
		public string EventID
		{
			get { return _eventID; }
		}

		public string SelectedObjectID
		{
			get { return _selectedObjectID; }
		}

		/// <summary>
		/// The constructor doesn't set this; while it is null, Description and MediaID fall back to
		/// an empty string and IconRect to a zero rect.
		/// </summary>
		public CalendarEventType TypeOfEvent { get; set; }

		/// <summary>
		/// Name of this event
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Description of this event
		/// </summary>
		public string Description
		{
			get
			{
				if (string.IsNullOrEmpty(_description))
				{
					if (TypeOfEvent != null)
						return TypeOfEvent.Description;
					return string.Empty;
				}
				return _description;
			}
		}

		/// <summary>
		/// Start of the event
		/// </summary>
		public double? StartDate
		{
			get { return _startJD; }
		}

		/// <summary>
		/// End of the event or null
		/// </summary>
		public double? FinishJD
		{
			get { return _finishJD; }
		}

		public string TypeID
		{
			get { return _typeID; }
		}

		public Rect IconRect
		{
			get { return TypeOfEvent != null ? TypeOfEvent.IconRect : new Rect(0, 0, 0, 0); }
		}

		public string MediaID
		{
			get
			{
				if (string.IsNullOrEmpty(_mediaID))
				{
					if (TypeOfEvent != null)
						return TypeOfEvent.MediaID;
					return string.Empty;
				}
				return _mediaID;
			}
		}

		public ICollection<string> ObjectIDs
		{
			get { return _objectIDs; }
		}

		public SkyObject SelectedObject
		{
			get
			{
				// Resolved through CalendarProvider on every read; the result isn't cached.
				SkyObject obj = CalendarProvider.GetSkyObjectByObjectId(_selectedObjectID);
				return obj;
			}
		}
		#endregion

		public bool HasObjectID(string objectID)
		{
			return _objectIDs.Contains(objectID);
		}

		public bool IsOfType(string typeID)
		{
			return EventTypeMatchesCategoryType(_typeID, typeID);
		}

		public static bool EventTypeMatchesCategoryType(string eventTypeId, string categoryTypeId)
		{
			// Matches by suffix: event type "ABC" matches category type "eventType_2_ABC". A null
			// category type gives false.
			return categoryTypeId != null && categoryTypeId.EndsWith(eventTypeId);
		}

		/// <summary>
		/// Check event type
		/// </summary>
		public bool IsOfType(EventType type)
		{
			// The prefixed id must be in TypeByID or the check logs an error and returns false; a
			// "Custom" TypeID yields "eventType_2_Custom", which is not in the table.
			if (!CalendarEventType.TypeByID.ContainsKey("eventType_2_" + TypeID))
			{
				Debug.LogError("Error for event " + _name + ", Type = " + TypeID);
				return false;
			}
			return CalendarEventType.TypeByID["eventType_2_" + TypeID] == type;
		}
	}
}
