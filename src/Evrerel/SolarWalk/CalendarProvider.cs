/*
 * Loads and serves astronomy calendar data (events, event types and categories) from JSON files.
 * The files are downloaded into a cache folder, and a bundled copy in streaming assets is used
 * when the cached file is missing or fails to parse. The constructor loads types, then events,
 * then categories, because each later loader reads what the earlier one stored. The Request
 * methods and UpdateData re-download the same files and reload the same fields. Events are sorted
 * by start date, which index lookup and notification scheduling rely on; the class also schedules
 * local push notifications with localized alert texts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Evrerel.Network;
using Evrerel.Sky;
using System.IO;
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace Evrerel.SolarWalk {
	/// <summary>
	/// Lazily created singleton that holds the loaded calendar lists and hands out read-only views
	/// and filtered copies of them to the UI.
	/// </summary>
	public class CalendarProvider {
		private string serverUrl = "http://static.calendar.example/calendars/SolarWalk2/v6/";

		private List<CalendarEvent> _events = new List<CalendarEvent>();
		private Dictionary<string, CalendarEventType> _eventTypes = new Dictionary<string, CalendarEventType>();
		private List<CalendarCategory> _categories = new List<CalendarCategory>();
		/// <summary>
		/// Last search string paired with its result list; GetEvents(string) reuses it for longer
		/// queries, and every events reload resets it to null.
		/// </summary>
		private KeyValuePair<string, List<CalendarEvent>>? _lastSearchEventsResult = null;
		private ICalendarFormatter _formatter = new CalendarFormatter();
		/// <summary>
		/// Chooses between the "_all_docs" range queries with DownloadFile.Load and flat .txt files
		/// with DownloadFile.LoadWithDate; it is fixed once in the constructor.
		/// </summary>
		private bool _loadFromCouch;
		private static CalendarProvider _instance = null;
		public CalendarImageProvider imageProvider = new CalendarImageProvider(GalleryProvider.Instance);
		
		private string _calendarDir = null;
		
		/// <summary>
		/// Order matters: LoadEvents reads _eventTypes to set TypeOfEvent, and LoadCategories
		/// filters against both _events and _eventTypes. The final call forces a notification
		/// refresh from whatever data was just loaded.
		/// </summary>
		public CalendarProvider () {
			_loadFromCouch = serverUrl.Contains("couchdb");
			_eventTypes = LoadEventTypes();
			_events = LoadEvents();
			
			_lastSearchEventsResult = null;
			
			_categories = LoadCategories();
			
			UpdateCalendarNotifications(States.isCalendarNotificationOn, true);
		}
		
		/// <summary>
		/// Raised when the user opens details of a grayed-out event; see
		/// EventDetailsWillBePresented.
		/// </summary>
		public event Action StoreSelected;
		public event EventHandler<CalendarDataRequestFinishedEventArgs> DataRequestFinished;
		public event EventHandler<EventArgs> DataRequested;
		
		public ICalendarFormatter Formatter {
			get {
				return _formatter;
			}
		}
		
		/// <summary>
		/// The first access runs the constructor, so it reads three files from disk and schedules
		/// notifications on the calling thread.
		/// </summary>
		public static CalendarProvider Instance {
			get {
				if (_instance == null) {
					_instance = new CalendarProvider();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Computed once, then cached; the folder under the temporary cache path is created on
		/// first use so that downloads and reads can assume it exists.
		/// </summary>
		private string CalendarDir {
			get {
				if (_calendarDir == null) {
					_calendarDir = Path.Combine(Application.temporaryCachePath, "Calendar");
					if (!Directory.Exists(_calendarDir)) {
						Directory.CreateDirectory(_calendarDir);
					}
				}
				return _calendarDir;
			}
		}
		
		/// <summary>
		/// Read-only bundled copies of the same three files; LoadCalendarJSON falls back to them.
		/// </summary>
		private string LocalCalendarDir {
			get {
				return Path.Combine(Application.streamingAssetsPath, "calendar");
			}
		}
		
		#region Events
		/// <summary>
		/// True while an events download is in flight; further requests only add their callbacks
		/// instead of starting a second download.
		/// </summary>
		private bool downloadingEvents = false;
		/// <summary>
		/// Multicast list of callbacks waiting for the current events download; each is called once
		/// and the list is then cleared.
		/// </summary>
		private Action<bool> eventsDownloaded = null;
		public void RequestEvents (Action<bool> eventsUpdated) {
			string url = _loadFromCouch ? serverUrl + "_all_docs?start_key=\"event_2\"&end_key=\"event_3\"" + "&include_docs=true" : serverUrl + "events.txt";
			string filename = Path.Combine(CalendarDir, "events.txt");
			
			// The callback is queued before the in-flight check, so a caller that arrives during a
			// download is still notified when that download finishes.
			this.eventsDownloaded += eventsUpdated;
			
			if (!downloadingEvents) {
				downloadingEvents = true;
				if (_loadFromCouch) {
					// On NoError the events are reloaded from the cache file and the search cache
					// is dropped. Any other status reports false and leaves the old _events
					// untouched.
					DownloadFile.Load(new Uri(url), filename, (DownloadFile.DownloadStatus status) => {
						bool success = false;
						if (status == DownloadFile.DownloadStatus.NoError) {
							_events = LoadEvents();
							_lastSearchEventsResult = null;
							success = _events != null;
						}
						if (eventsDownloaded != null) {
							eventsDownloaded(success);
						}
						// Clearing the callbacks before the flag resets ensures that no callback
						// fires twice and that the next request starts a fresh download.
						eventsDownloaded = null;
						downloadingEvents = false;
					}, false);
				} else {
					DownloadFile.LoadWithDate(new Uri(url), filename, (DownloadFile.DownloadStatus status) => {
						
						// NotModified means the cached file is current, so it counts as success
						// without reparsing.
						if (status == DownloadFile.DownloadStatus.NotModified) {
							if (eventsDownloaded != null) {
								eventsDownloaded(true);
							}
							eventsDownloaded = null;
							downloadingEvents = false;
							return;
						}
						
						bool success = false;
						if (status == DownloadFile.DownloadStatus.NoError) {
							_events = LoadEvents();
							_lastSearchEventsResult = null;
							success = _events != null;
							// Only this branch refreshes notifications after a reload, forcing a
							// reschedule against the new event list.
							UpdateCalendarNotifications(States.isCalendarNotificationOn, true);
						}
						if (eventsDownloaded != null) {
							eventsDownloaded(success);
						}
						eventsDownloaded = null;
						downloadingEvents = false;
					}, false);
				}
			}
		}
		
		/// <summary>
		/// An event is dropped if it has no name, no media ID, a type ID absent from
		/// CalendarEventType.TypeByID, or the type occultation or meteor shower.
		/// </summary>
		private bool ShouldAddEvent (CalendarEvent ev) {
			if (string.IsNullOrEmpty(ev.Name)) {
				return false;
			}
			if (string.IsNullOrEmpty(ev.MediaID)) {
				return false;
			}
			if (!CalendarEventType.TypeByID.ContainsKey("eventType_2_" + ev.TypeID)) {
				return false;
			}
			if (ev.IsOfType(EventType.Occultation)) {
				return false;
			}
			if (ev.IsOfType(EventType.MeteorShower)) {
				return false;
			}
			if (ev.IsOfType(EventType.Conjunction)) {
				// Object IDs have the "type-id" form parsed by GetSkyObjectByObjectId, so the
				// prefix "1-" selects sky object type 1.
				foreach (string objID in ev.ObjectIDs) {
					if (objID.StartsWith("1-")) {
						// no conjunctions with the Sun
						return false;
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// Builds a fresh list from the "rows" array, using the "doc" object of each row; rows
		/// without a doc are skipped. Because the method reads _events to count new entries, the
		/// field still holds the previous list while this runs.
		/// </summary>
		private List<CalendarEvent> LoadEvents () {
			List<CalendarEvent> events = new List<CalendarEvent>();
			
			Dictionary<string, object> eventsJSON = LoadCalendarJSON("events.txt");
			
			if (eventsJSON != null) {
				List<object> data = eventsJSON["rows"] as List<object>;
				if (data != null) {
					
					foreach (IDictionary item in data) {
						IDictionary doc = item["doc"] as IDictionary;
						if (doc != null) {
							
							var ev = new CalendarEvent(doc);
							// Event type keys are "eventType_2_" plus the event's TypeID; an
							// unknown type gives null here and is then rejected by ShouldAddEvent.
							ev.TypeOfEvent = _eventTypes.GetOrElse("eventType_2_" + ev.TypeID, null);
							if (ShouldAddEvent(ev)) {
								events.Add(ev);
							}
						}
					}
				}
			}
			
			// Sorting ascending by StartDate is what FindIndex and AddNotifications depend on;
			// every kept event is expected to have a start date.
			events.Sort(
				(x, y) => {
					return x.StartDate.Value.CompareTo(y.StartDate.Value);
				}
			);
			
			// write new events count to PlayerPrefs
			if (_events.Count > 0 && events.Count > _events.Count) {
				// Runs only when a previous list existed and grew. For example, 40 old and 45 new
				// events store "5" with today's short date; on the first load _events is the empty
				// initial list, so nothing is written.
				int newEventsCount = events.Count - _events.Count;
				PlayerPrefs.SetString("CalendarDate", DateTime.Now.ToShortDateString());
				PlayerPrefs.SetString("CalendarCount", newEventsCount.ToString());
			}
			
			return events;
		}
		#endregion
		
		#region Event types
		private bool downloadingEventTypes = false;
		private Action<bool> eventTypesDownloaded = null;
		/// <summary>
		/// Same queue-then-download scheme as RequestEvents, but a reload here does not reset the
		/// search cache or reschedule notifications.
		/// </summary>
		public void RequestEventTypes (Action<bool> eventTypesUpdated) {
			string url = _loadFromCouch ? serverUrl + "_all_docs?start_key=\"eventType_2\"&end_key=\"eventType_3\"" + "&include_docs=true" : serverUrl + "eventTypes.txt";
			string filename = Path.Combine(CalendarDir, "eventTypes.txt");
			
			this.eventTypesDownloaded += eventTypesUpdated;
			
			if (!downloadingEventTypes) {
				downloadingEventTypes = true;
				if (_loadFromCouch) {
					DownloadFile.Load(new Uri(url), filename, (DownloadFile.DownloadStatus status) => {
						bool success = false;
						if (status == DownloadFile.DownloadStatus.NoError) {
							_eventTypes = LoadEventTypes();
							success = _eventTypes != null;
						}
						if (eventTypesDownloaded != null) {
							eventTypesDownloaded(success);
						}
						eventTypesDownloaded = null;
						downloadingEventTypes = false;
					}, false);
				} else {
					DownloadFile.LoadWithDate(new Uri(url), filename, (DownloadFile.DownloadStatus status) => {
						
						if (status == DownloadFile.DownloadStatus.NotModified) {
							if (eventTypesDownloaded != null) {
								eventTypesDownloaded(true);
							}
							eventTypesDownloaded = null;
							downloadingEventTypes = false;
							return;
						}
						
						bool success = false;
						if (status == DownloadFile.DownloadStatus.NoError) {
							_eventTypes = LoadEventTypes();
							success = _eventTypes != null;
						}
						if (eventTypesDownloaded != null) {
							eventTypesDownloaded(success);
						}
						eventTypesDownloaded = null;
						downloadingEventTypes = false;
					}, false);
				}
			}
		}
		
		/// <summary>
		/// Tries the downloaded copy first and uses it only if it is non-empty and parses to a JSON
		/// object. Otherwise it reads the bundled copy, which may itself yield null.
		/// </summary>
		private Dictionary<string, object> LoadCalendarJSON (string filename) {
			string persistentFilename = Path.Combine(CalendarDir, filename);
			string calendarJson = Utils.LoadTextFromStreamingAssets(persistentFilename);
			Dictionary<string, object> calendarJSON = null;
			if (!string.IsNullOrEmpty(calendarJson)) {
				
				calendarJSON = JsonDeserialize(calendarJson) as Dictionary<string, object>;
				if (calendarJSON != null) {
					return calendarJSON;
				}
			}
			
			// Reached when the cached file is missing, empty, or not a JSON object.
			string calendarAssetPath = Path.Combine(LocalCalendarDir, filename);
			calendarJson = Utils.LoadTextFromStreamingAssets(calendarAssetPath);
			calendarJSON = JsonDeserialize(calendarJson) as Dictionary<string, object>;
			return calendarJSON;
		}
		
		/// <summary>
		/// Keys are the IDs from each doc, the same "eventType_2_…" form that LoadEvents and
		/// LoadCategories look up.
		/// </summary>
		private Dictionary<string, CalendarEventType> LoadEventTypes () {
			Dictionary<string, CalendarEventType> eventTypes = new Dictionary<string, CalendarEventType>();
			
			Dictionary<string, object> eventTypesJSON = LoadCalendarJSON("eventTypes.txt");
			
			if (eventTypesJSON != null) {
				List<object> data = eventTypesJSON["rows"] as List<object>;
				if (data != null) {
					
					foreach (IDictionary item in data) {
						IDictionary doc = item["doc"] as IDictionary;
						if (doc != null) {
							
							var eventType = new CalendarEventType(doc);
							// Dictionary.Add throws ArgumentException on a repeated ID, and
							// nothing in this method catches it.
							eventTypes.Add(eventType.ID, eventType);
						}
					}
				}
			}
			
			return eventTypes;
		}
		#endregion
		
		#region Categories
		private bool downloadingCategories = false;
		private Action<bool> categoriesDownloaded = null;
		/// <summary>
		/// Same queue-then-download scheme as RequestEvents, reloading only _categories.
		/// </summary>
		public void RequestCategories (Action<bool> categoriesUpdated) {
			string url = _loadFromCouch ? serverUrl + "_all_docs?start_key=\"category_2\"&end_key=\"category_3\"" + "&include_docs=true" : serverUrl + "categories.txt";
			string filename = Path.Combine(CalendarDir, "categories.txt");
			
			this.categoriesDownloaded += categoriesUpdated;
			
			if (!downloadingCategories) {
				downloadingCategories = true;
				if (_loadFromCouch) {
					DownloadFile.Load(new Uri(url), filename, (DownloadFile.DownloadStatus status) => {
						bool success = false;
						if (status == DownloadFile.DownloadStatus.NoError) {
							_categories = LoadCategories();
							success = _categories != null;
						}
						if (categoriesDownloaded != null) {
							categoriesDownloaded(success);
						}
						categoriesDownloaded = null;
						downloadingCategories = false;
					}, false);
				} else {
					DownloadFile.LoadWithDate(new Uri(url), filename, (DownloadFile.DownloadStatus status) => {
						
						if (status == DownloadFile.DownloadStatus.NotModified) {
							if (categoriesDownloaded != null) {
								categoriesDownloaded(true);
							}
							categoriesDownloaded = null;
							downloadingCategories = false;
							return;
						}
						
						bool success = false;
						if (status == DownloadFile.DownloadStatus.NoError) {
							_categories = LoadCategories();
							success = _categories != null;
						}
						if (categoriesDownloaded != null) {
							categoriesDownloaded(success);
						}
						categoriesDownloaded = null;
						downloadingCategories = false;
					}, false);
				}
			}
		}
		
		private bool ShouldAddCategory (CalendarCategory category) {
			return true;
		}
		
		/// <summary>
		/// Keeps only categories that at least one loaded event can fill, so it must run after both
		/// _events and _eventTypes are loaded.
		/// </summary>
		private List<CalendarCategory> LoadCategories () {
			List<CalendarCategory> categories = new List<CalendarCategory>();
			
			// With no event list, no category can be checked, so an empty list is returned.
			if (_events == null) {
				return categories;
			}
			
			Dictionary<string, object> categoriesJSON = LoadCalendarJSON("categories.txt");
			
			if (categoriesJSON != null) {
				List<object> data = categoriesJSON["rows"] as List<object>;
				if (data != null) {
					
					// Collects every type ID and object ID that appears in any event, so each
					// category is checked with set lookups.
					HashSet<string> usedObjectIDs = new HashSet<string>();
					HashSet<string> usedEventTypeIDs = new HashSet<string>();
					
					foreach (CalendarEvent e in _events) {
						usedEventTypeIDs.Add(e.TypeID);
						foreach (string objID in e.ObjectIDs) {
							usedObjectIDs.Add(objID);
						}
					}
					
					// CalendarCategory.Create returns null for docs it cannot map to a category,
					// and those rows are skipped.
					foreach (IDictionary item in data) {
						IDictionary doc = item["doc"] as IDictionary;
						if (doc != null) {
							
							CalendarCategory category = CalendarCategory.Create(doc);
							if (category == null) {
								continue;
							}
							
							// A type category takes its CalendarEventType from _eventTypes under
							// the "eventType_2_" key and survives only if
							// EventTypeMatchesCategoryType accepts some used event type.
							if (category is CalendarCategoryByType) {
								(category as CalendarCategoryByType).eventType = _eventTypes["eventType_2_" + (category as CalendarCategoryByType).EventTypeID];
								
								bool found = false;
								foreach (string eventTypeID in usedEventTypeIDs) {
									if (CalendarEvent.EventTypeMatchesCategoryType(eventTypeID, ((CalendarCategoryByType)category).eventType.ID)) {
										found = true;
										break;
									}
								}
								if (!found) {
									category = null;
								}
							}
							
							// An object category survives only if some event lists exactly its
							// ObjectID.
							if (category is CalendarCategoryByObject) {
								if (!usedObjectIDs.Contains((category as CalendarCategoryByObject).ObjectID)) {
									category = null;
								}
							}
							
							if (category != null && ShouldAddCategory(category)) {
								categories.Add(category);
							}
						}
					}
				}
			}
			
			// For example, the object categories "Mars" and "Venus" come before the type category
			// "Eclipses"; within each group, names compare with string.CompareTo.
			categories.Sort(
				(x, y) => {
					// object categories are first
					if (x is CalendarCategoryByType && y is CalendarCategoryByObject) {
						return 1;
					}
					if (x is CalendarCategoryByObject && y is CalendarCategoryByType) {
						return -1;
					}
					// categories are sorted alphabetically
					return x.Name.CompareTo(y.Name);
				}
			);
			
			return categories;
		}
		#endregion
		
		/// <summary>
		/// A parse exception is logged and turned into null, which callers treat like a missing
		/// file.
		/// </summary>
		private static object JsonDeserialize(string json)
		{
			try
			{
				object o = Json.Deserialize(json);
				return o;
			}
			catch (Exception e)
			{
				Debug.LogError("CalendarProvider.JsonDeserialize: error: " + e.Message + " " + e.StackTrace);
			}
			return null;
		}
		
		/// <summary>
		/// Set by UpdateData: cleared at the start and set when any of the three requests reports
		/// false.
		/// </summary>
		public bool FailedToUpdateData { get; private set; }
		
		/// <summary>
		/// Number of SkyObjectType values, used as the exclusive upper bound for the type part of
		/// an object ID.
		/// </summary>
		private static readonly int SKY_OBJECT_TYPES_COUNT = System.Enum.GetValues(typeof(SkyObjectType)).Length;

		public delegate void ShowEventDelegate(CalendarEvent e);
		public ShowEventDelegate OnShowEvent;

		public static string CalendarEventIDKey = "SLW2_CalendarEventID";
		
		/// <summary>
		/// Returns the index of the first match, or -1 for a null string or no match. Multiline
		/// lets "^" also match at the start of each line.
		/// </summary>
		private static int MatchRegex(string str, string regex) {
			if (str == null) {
				return -1;
			}
			Match m = Regex.Match(str, regex, (RegexOptions.IgnoreCase | RegexOptions.Multiline));
			return m.Success ? m.Index : -1;
		}
		
		/// <summary>
		/// Parses an ID of the form "type-id", for example "3-12", into type 3 and id 12, then
		/// returns the first object of that type with that id from Objects.Instance.map.
		/// </summary>
		public static SkyObject GetSkyObjectByObjectId(string objId) {
			if (objId == null) {
				return null;
			}
			// RemoveEmptyEntries makes "3--12" split into two parts as well; any other part count
			// returns null.
			string[] objIdParts = objId.Split(new char[]{'-'}, StringSplitOptions.RemoveEmptyEntries);
			if (objIdParts.Length != 2) {
				return null;
			}
			int type;
			int id;
			// Non-numeric, negative, or too-large type numbers return null before the enum cast.
			if (!int.TryParse(objIdParts[0], out type) || (type >= SKY_OBJECT_TYPES_COUNT) || (type < 0)) {
				return null;
			}
			if (!int.TryParse(objIdParts[1], out id)) {
				return null;
			}
			SkyObjectType soType = (SkyObjectType)type;
			Dictionary<SkyObjectType, List<SkyObject>> objMap = Objects.Instance.map;
			if (objMap == null) {
				return null;
			}
			List<SkyObject> objectsOfType = null;
			if (!objMap.TryGetValue(soType, out objectsOfType)) {
				return null;
			}
			return objectsOfType.FirstOrDefault<SkyObject>(obj => obj.id == id);
		}
		
		/// <summary>
		/// A read-only view over the live list; a later reload replaces the list but does not
		/// change a view already handed out.
		/// </summary>
		public IList<CalendarEvent> GetEvents() {
			return _events.AsReadOnly();
		}
		
		/// <summary>
		/// Type categories match events by IsOfType on the category's event type ID, and object
		/// categories by HasObjectID. Any other category kind yields an empty list.
		/// </summary>
		public IList<CalendarEvent> GetEvents(CalendarCategory category) {
			List<CalendarEvent> events = new List<CalendarEvent>();
			
			if (category is CalendarCategoryByType) {
				CalendarCategoryByType type = category as CalendarCategoryByType;
				foreach (CalendarEvent e in _events) {
					if (e.IsOfType(type.eventType.ID)) {
						events.Add(e);
					}
				}
			}
			
			if (category is CalendarCategoryByObject) {
				CalendarCategoryByObject type = category as CalendarCategoryByObject;
				foreach (CalendarEvent e in _events) {
					if (e.HasObjectID(type.ObjectID)) {
						events.Add(e);
					}
				}
			}
			
			return events.AsReadOnly();
		}
		
		/// <summary>
		/// Filters events whose formatted name, type name, or any linked sky object title contains
		/// a word that starts with the search string.
		/// </summary>
		public IList<CalendarEvent> GetEvents(string searchString) {
			if (searchString == null) {
				return null;
			}
			
			// A search that extends the previous query, such as "Mar" after "Ma", only filters the
			// previous result. This works because any text matching "Mar" also matches "Ma".
			List<CalendarEvent> events = _events;
			if (_lastSearchEventsResult != null) {
				if (searchString.StartsWith(_lastSearchEventsResult.Value.Key)) {
					events = _lastSearchEventsResult.Value.Value;
				}
			}
			
			// The escaped query must sit at the start of the text or after whitespace, ignoring
			// case. For example, "mar" matches "Total Mars" but "ars" does not.
			string regex = "(\\s|^)" + Regex.Escape(searchString);
			List<CalendarEvent> filteredEvents = events.Where<CalendarEvent>(e => {
				string mainText = null;
				mainText = Formatter.FormatName(e);
				if (MatchRegex(mainText, regex) >= 0) {
					return true;
				}
				mainText = (e.TypeOfEvent == null) ? null : e.TypeOfEvent.Name;
				if (MatchRegex(mainText, regex) >= 0) {
					return true;
				}
				ICollection<string> objIds = e.ObjectIDs;
				if (objIds != null) {
					foreach(string objId in objIds) {
						SkyObject obj = CalendarProvider.GetSkyObjectByObjectId(objId);
						if (obj != null) {
							mainText = obj.Title;
							if (MatchRegex(mainText, regex) >= 0) {
								return true;
							}
						}
					}
				}
				return false;
			}).ToList();
			
			// The new result is stored so that the next narrowing query can start from it.
			_lastSearchEventsResult = new KeyValuePair<string, List<CalendarEvent>>(searchString, filteredEvents);
			return _lastSearchEventsResult.Value.Value.AsReadOnly();
		}
		
		/// <summary>
		/// obj is cast to SkyObject and dereferenced without a check, so it must be a SkyObject.
		/// </summary>
		public IList<CalendarEvent> GetEvents(IInfoObject obj) {
			SkyObject sobj = obj as SkyObject;
			// Builds the same "type-id" form used in event ObjectIDs, for example type 3 and id 12
			// give "3-12".
			string objID = string.Empty + (int)sobj.type + "-" + sobj.id;
			List<CalendarEvent> events = new List<CalendarEvent>();
			foreach (CalendarEvent e in _events) {
				if (e.HasObjectID(objID)) {
					events.Add(e);
				}
			}
			
			return events.AsReadOnly();
		}
		
		public IList<CalendarCategory> GetCategories() {
			return _categories.AsReadOnly();
		}
		
		/// <summary>
		/// The analytics log and the forward to OnShowEvent both happen only when a handler is
		/// attached.
		/// </summary>
		public void ShowEvent(CalendarEvent e) {
			if (this.OnShowEvent != null) {
				FlurryAgent.Instance.logEvent("Show event", new Dictionary<string, string>() {
					{ "Event", e.Name }
				});
				this.OnShowEvent(e);
			}
		}
		
		/// <summary>
		/// Type categories hide per-event icons; object categories show them.
		/// </summary>
		public bool AreCategoryEventIconsHidden (CalendarCategory c) {
			return c is CalendarCategoryByType;
		}
		
		public bool IsViewEventButtonHidden (CalendarEvent ev) {
			return ev.SelectedObject == null || ev.IsOfType(EventType.NewPhotoReleased);
		}
		
		public void UpdateTimePicker (TimePickView timePickView) {
			timePickView.timePicker.Time = new TimeStruct(TimeManager.Instance.JD);
		}
		
		public void ShowCurrentTime () {
			TimeManager.Instance.NowMode = true;
		}
		
		/// <summary>
		/// A grayed-out event opens the store via StoreSelected instead of its details, and the
		/// method returns false so the caller skips presenting them.
		/// </summary>
		public bool EventDetailsWillBePresented (CalendarEvent ev) {
			if (Formatter.IsGrayedOut(ev)) {
				if (StoreSelected != null) {
					StoreSelected.Raise();
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Uses the real current date, while FindSolarWalkNowIndex uses the date shown by the
		/// simulation clock.
		/// </summary>
		public int FindTodayIndex (IList<CalendarEvent> events) {
			double today = TimeUtils.GetNowJD();
			return FindIndex(today, events);
		}
		
		public int FindSolarWalkNowIndex (IList<CalendarEvent> events) {
			double solarWalkNow = TimeManager.Instance.JD;
			return FindIndex(solarWalkNow, events);
		}
		
		/// <summary>
		/// Returns the index of the first event starting at or after jd. A null list gives 0,
		/// events without a start date are skipped, and the list's count means every dated event
		/// lies in the past.
		/// </summary>
		private int FindIndex (double jd, IList<CalendarEvent> events) {
			if (events == null) {
				return 0;
			}
			
			for (int i = 0; i < events.Count; ++i) {
				double? date = events[i].StartDate;
				if (date != null && date.Value >= jd) {
					return i;
				}
			}
			return events.Count;
		}
		
		/// <summary>
		/// Refreshes all three files in parallel and reports one combined result through
		/// DataRequestFinished and the completion callback.
		/// </summary>
		public void UpdateData (Action<bool> completion) {
			FailedToUpdateData = false;
			OnDataRequested();
			// The requests run later through Dispatcher, after DataRequested has been raised on
			// the calling thread.
			Dispatcher.Add(() => {
				bool? eventsAreOk = null;
				bool? eventTypesAreOk = null;
				bool? categoriesAreOk = null;
				// Each request sets its own flag and then calls this handler, which returns until
				// all three flags are set, so the finish event fires once, in whatever order the
				// downloads complete.
				Action finalHandler = () => {
					
					// A null flag means that request has not reported yet.
					if ((eventsAreOk == null) || (eventTypesAreOk == null) || (categoriesAreOk == null)) {
						return;
					}
					
					bool success = eventsAreOk.Value && eventTypesAreOk.Value && categoriesAreOk.Value;
					this.FailedToUpdateData = !success;
					OnDataRequestFinished(success);
					if (completion != null) {
						completion(success);
					}
				};
				// If a download of the same kind is already running, this callback joins it and
				// fires when it ends.
				RequestEvents((success) => {
					eventsAreOk = success;
					finalHandler();
				});
				RequestEventTypes((success) => {
					eventTypesAreOk = success;
					finalHandler();
				});
				RequestCategories((success) => {
					categoriesAreOk = success;
					finalHandler();
				});
			});
		}
		
		/// <summary>
		/// Raised once per UpdateData, after all three requests have reported.
		/// </summary>
		protected void OnDataRequestFinished (bool success) {
			if (DataRequestFinished != null) {
				DataRequestFinished(this, new CalendarDataRequestFinishedEventArgs(success));
			}
		}
		
		protected void OnDataRequested () {
			if (DataRequested != null) {
				DataRequested(this, EventArgs.Empty);
			}
		}
		
		public void PrintNotifications() {
		}

		private string TimeZoneKey = "TimeZone";
		/// <summary>
		/// When turned on, notifications are rebuilt only if forced or if the current time zone
		/// name differs from the stored one. Turning them off clears the stored name and removes
		/// all scheduled notifications.
		/// </summary>
		public void UpdateCalendarNotifications(bool on, bool forced = false) {
			
			// StandardName is used as the zone identity for the comparison with the value stored
			// in PlayerPrefs.
			string currentTimeZone = TimeZone.CurrentTimeZone.StandardName;
			
			if (on) {
				// An empty default means the first run, or a run after notifications were turned
				// off, never matches a real zone name.
				string savedTimeZone = PlayerPrefs.GetString(TimeZoneKey, string.Empty);
				
				// refresh notifications only for first time or for time zone change
				if (currentTimeZone == savedTimeZone && !forced) {
					return;
				}
				
				// refresh notifications
				RemoveNotifications();
				AddNotifications();
				
			} else {
				// remove notifications
				
				// clear time zone 
				PlayerPrefs.SetString(TimeZoneKey, string.Empty);
				
				// removing
				RemoveNotifications();
			}
		}
		
		/// <summary>
		/// Walks the sorted events and schedules at most one notification per calendar day, up to
		/// eight in total, for events within 30 days of now.
		/// </summary>
		private void AddNotifications() {
			try {
				// fire notifications
				double now = TimeManager.Instance.NowJD;
				// Starts the per-day marker at today's start plus half a day minus the fixed
				// offset, the same shift applied to each event's day below.
				double UTCnoonYesterday = TimeUtils.StartOfToday() + 0.5 - 0.0833333333333333;
				int scheduleCount = 0;
				
				// Because events are sorted, the first event beyond any of the limits below ends
				// the loop instead of being skipped.
				foreach (CalendarEvent e in _events) {
					double jd = e.StartDate.Value;
					
					// there is 30 days life time for all notifications
					if ((jd - now) > 30) {
						break;
					}
					// can we add more?
					if (scheduleCount > 7) {
						// The check runs before scheduling, so counts 0 through 7 still schedule,
						// allowing eight notifications.
						break;
					}
					// event should starts from future
					if (jd > UTCnoonYesterday) {
						// event should starts from next day
						double eventNoonUTC = TimeUtils.StartOfDay(jd) + 0.5 - 0.0833333333333333;
						// The event's shifted noon must lie more than half a day after the marker.
						// For example, a second event on an already scheduled day gives a
						// difference of 0 and is skipped.
						if ((eventNoonUTC - UTCnoonYesterday) > 0.5) {
							// time delta from current date
							int deltaSeconds = (int)(TimeUtils.UtcTime(eventNoonUTC) - DateTime.UtcNow).TotalSeconds;
							
							// The payload carries the event ID under CalendarEventIDKey.
							string userInfo = Json.Serialize( new Dictionary<string, string>{ {CalendarProvider.CalendarEventIDKey, e.EventID} } );
							string body = AlertBody(e);
	
							// android limit is 24.8 days, ~2147483 sec
							if (deltaSeconds > 2147483) {
								// Later events are even further away, so the loop stops here.
								break;
							}
							
							//schedule
							int scheduleId = Singleton<NotificationScript>.Instance.pushNotification.pushImpl.ScheduleLocalNotification(body, deltaSeconds, userInfo);
							
							++scheduleCount;
							
							// use this event to calculate next event's EventNoonYesterday
							UTCnoonYesterday = eventNoonUTC;
						}
					}
				}
			}
			catch(Exception e) {
				// Any exception ends scheduling, and notifications scheduled so far stay in place.
				Debug.Log ("StoreManager.UpdateNotifications: exception: " + e.Message + "\n" + e.StackTrace);
			}
		}
		
		/// <summary>
		/// Picks a localized template by event type; the first matching check wins, so the order of
		/// the checks matters.
		/// </summary>
		private string AlertBody(CalendarEvent ev) {
			string objectTitle = (ev.SelectedObject == null) ? string.Empty : ev.SelectedObject.Title;
			
			// These types use the event's own name as the alert.
			if (ev.IsOfType(EventType.Anniversary) ||
				ev.IsOfType(EventType.AstronautBirthday) ||
				ev.IsOfType(EventType.AstronomerBirthday) ||
				ev.IsOfType(EventType.InternationalAstronomyHolidays)) {
				// event title  
				return ev.Name; 
			}
			
			if (ev.IsOfType(EventType.Equinox)) {   
				// Equinox
				return Localization.Localize("event_push_alert_Equinox", "events");   
			}
			
			if (ev.IsOfType(EventType.MoonAtPerigee)) {   
				// Perigee
				return Localization.Localize("event_push_alert_Perigee", "events");    
			}
			
			if (ev.IsOfType(EventType.MoonAtApogee)) {   
				// Apogee
				return Localization.Localize("event_push_alert_Apogee", "events");    
			}  
			
			if (ev.IsOfType(EventType.Occultation)) {   
				// [Object] Occultation
				return Localization.Localize("event_push_alert_Occultation", "events").Replace("%object%", objectTitle);  
			}
			
			if (ev.IsOfType(EventType.Opposition)) {   
				// [Object] Opposition
				return Localization.Localize("event_push_alert_Opposition", "events").Replace("%object%", objectTitle);  
			}
			
			if (ev.IsOfType(EventType.ClosestApproach)) {   
				// [Object] Closest Approach
				return Localization.Localize("event_push_alert_ClosestApproach", "events").Replace("%object%", objectTitle);   
			}
			
			if (ev.IsOfType(EventType.Elongation)) {   
				// [Object] Elongation
				return Localization.Localize("event_push_alert_Elongation", "events").Replace("%object%", objectTitle);   
			}
			
			if (ev.IsOfType(EventType.Perihelion)) {   
				// [Object] Perihelion
				return Localization.Localize("event_push_alert_Perihelion", "events").Replace("%object%", objectTitle);   
			}
			
			if (ev.IsOfType(EventType.NewMoon)) {   
				// New Moon
				return Localization.Localize("event_push_alert_Default0", "events").Replace("%event%", Localization.Localize("NewMoon"));    
			}  
			
			if (ev.IsOfType(EventType.FirstQuarterMoon)) {    
				// First Quarter Moon
				return Localization.Localize("event_push_alert_Default0", "events").Replace("%event%", Localization.Localize("MoonFirstQuarter"));   
			}  
			
			if (ev.IsOfType(EventType.FullMoon)) {   
				// Full Moon        
				return Localization.Localize("event_push_alert_Default0", "events").Replace("%event%", Localization.Localize("FullMoon"));    
			}  
			
			if (ev.IsOfType(EventType.LastQuarterMoon)) {   
				// Last Quarter Moon      
				return Localization.Localize("event_push_alert_Default0", "events").Replace("%event%", Localization.Localize("MoonLastQuarter"));   
			}
			
			if (ev.IsOfType(EventType.Conjunction)) {   
				// [Object1] and [Object2] and [Object3]
				string conjunctionBody = string.Empty;
				// Exactly three object IDs select the three-object template; any other count uses
				// the general one.
				if (ev.ObjectIDs.Count == 3) {
					conjunctionBody = Localization.Localize("event_push_alert_Conjunction3", "events");
				} else {
					conjunctionBody = Localization.Localize("event_push_alert_Conjunction", "events");
				}
				
				// Only IDs that resolve to a sky object fill a placeholder, so %object1%,
				// %object2% and so on stay consecutive even when some ID fails to resolve.
				int i = 1;
				foreach (string objID in ev.ObjectIDs) {
					SkyObject obj = GetSkyObjectByObjectId(objID);
					if (obj != null) {
						// A placeholder with no resolved object is left unchanged in the text.
						conjunctionBody = conjunctionBody.Replace("%object" + i + "%", obj.Title);
						++i;
					}
				}
				
				return conjunctionBody;
			}
			
			// A solstice without a start date falls through to the later checks and finally the
			// default text.
			if (ev.IsOfType(EventType.Solstice)) {  
				double? startDate = ev.StartDate;
				if (startDate.HasValue) {
					TimeStruct eventDate = new TimeStruct(startDate.Value);
					// Month 6 selects the June text; every other month selects the December text.
					if (eventDate.Month == 6) {     
						// SolsticeJune
						return Localization.Localize("event_push_alert_SolsticeJune", "events");
					} else {
						// SolsticeDecember 
						return Localization.Localize("event_push_alert_SolsticeDecember", "events");   
					}
				}
			}
			
			if (ev.IsOfType(EventType.LunarEclipse)) {
				// LunarEclipse
				return Localization.Localize("event_push_alert_Default0", "events").Replace("%event%", Localization.Localize("LunarEclipse"));    
			}
			
			if (ev.IsOfType(EventType.SolarEclipse) || ev.IsOfType(EventType.AnnularSolarEclipse) ||
				ev.IsOfType(EventType.TotalSolarEclipse) || ev.IsOfType(EventType.HybridSolarEclipse)) {
				// SolarEclipse 
				return Localization.Localize("event_push_alert_Default0", "events").Replace("%event%", Localization.Localize("SolarEclipse"));  
			}
			
			// default    
			int index = UnityEngine.Random.Range(1, 2) - 1; 
			// The integer Random.Range(1, 2) returns 1, so index is 0 and the key is
			// "event_push_alert_Default0", with %event% replaced by the event name.
			return Localization.Localize("event_push_alert_Default" + index, "events").Replace("%event%", ev.Name);
		}

		/// <summary>
		/// Clears every scheduled local notification, not only calendar ones; an exception is
		/// logged and ignored.
		/// </summary>
		private void RemoveNotifications() {
			try {
				Singleton<NotificationScript>.Instance.pushNotification.pushImpl.ClearLocalNotifications();
			}
			catch(Exception e) {
				Debug.Log ("StoreManager.UpdateNotifications: exception: " + e.Message + "\n" + e.StackTrace);
			}
		}
	}
}
