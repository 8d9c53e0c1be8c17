/*
 * Keeps a static, lazily built registry of satellite sections and categories read from a bundled
 * JSON catalog, and fills each category from a cached JSON file in persistent storage. When the
 * cache is missing or stale, a gzip is downloaded from the server, unzipped over that file and
 * reloaded. Satellites are deduplicated by NORAD id through the shared Objects.Instance lists, so
 * one object can belong to several categories and to search results. File loads run either inline
 * or on the thread pool, with the parsed data applied through Dispatcher. A paged remote search,
 * guarded by a generation counter, fetches results 25 at a time.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using ICSharpCode.SharpZipLib.Zip;
using Evrerel;
using Evrerel.Sky.Network;
using Evrerel.Network;
using Evrerel.SolarWalk;

namespace Evrerel.Sky
{
	public class SatellitesCollection
	{
		/// <summary>
		/// Serves only as the "already initialized" marker; Instantiate builds the lists and parses
		/// the catalog once, and the public entry points call it first.
		/// </summary>
		private static SatellitesCollection instance = null;

		public static List<SatellitesSection> sections;
		public static List<SatelliteSolarObject> foundedSatellites;
		/// <summary>
		/// Optional filter by NORAD id; when it is set and returns false, LoadSatellite drops that
		/// satellite.
		/// </summary>
		public static Func<int, bool> ShouldAddSatellite;
		
		private static string categoriesNamesPath = "catalogs/satellites.json";
		private static string mainCategoryName = "Main_v1";
		
		/// <summary>
		/// A cached file older than this many whole days forces an unconditional download: 3 days
		/// old gives Days 3 &gt; 2, true, while 2 days 23 hours gives Days 2, false.
		/// </summary>
		private static int DAY_WITHOUT_UPDATE = 2;
		private static int SATELLITES_FIND_COUNT = 25;
		
		public static string[] priorityCategories = new string[]{mainCategoryName};
		
		/// <summary>
		/// Set once a page returns fewer rows than SATELLITES_FIND_COUNT; CancelSearch resets it
		/// together with currentSkip.
		/// </summary>
		private static bool isSearchEnded = false;
		private static int currentSkip = 0;
		
		private static bool isSearching = false;
		/// <summary>
		/// CancelSearch increments this, so callbacks from requests started under an older value
		/// return early.
		/// </summary>
		private static int searchGeneration = 0;
		
		public delegate void EventCategoryHandler(string name);
		public static event EventCategoryHandler IsLoading;
		public static event EventCategoryHandler RefreshNeeded;

		/// <summary>
		/// Shared between LoadCategory, which sets it from the file age, and SendCategoryRequest,
		/// which picks DownloadFile.Load when it is true and LoadWithDate otherwise.
		/// </summary>
		private static bool needLoadRequest = false;
	
		private static void Instantiate()
		{
			if (instance == null)
			{
				instance = new SatellitesCollection();
				sections = new List<SatellitesSection>();
				foundedSatellites = new List<SatelliteSolarObject>();
				
				LoadCategoriesName();
			}
		}
		
		private static void LoadCategoriesName()
		{
			string path = Path.Combine(Application.streamingAssetsPath, categoriesNamesPath);
			string message = Utils.LoadTextFromStreamingAssets(path);
			
			if (message == null)
				return;
			
			IDictionary data = Json.Deserialize(message) as Dictionary<string, object>;
		
			if (data == null)
				return;
			
			// The non-generic IDictionary indexer gives null for a missing key, so an absent
			// "sections" or "categories" entry is simply skipped.
			List<object> sectionsArray = data["sections"] as List<object>;
			
			if (sectionsArray != null)
			{
				foreach (object dict in sectionsArray)
				{
					// Sections are plain strings; duplicate names are added only once.
					string sectionString = Convert.ToString(dict);
					
					if (!IsSectionExist(sectionString))
						sections.Add(new SatellitesSection(sectionString));
				}
			}
			
			List<object> categories = data["categories"] as List<object>;
			
			if (categories != null)
			{
				foreach (IDictionary dict in categories)
				{
					string name = Convert.ToString(dict["name"]);
					string section = Convert.ToString(dict["section"]);
					string localizedName = Convert.ToString(dict["localizedName"]);
					
					// An empty localized name falls back to the internal name.
					if (localizedName == null || localizedName == string.Empty)
						localizedName = name;
					
					if (name == null || section == null)
						continue;
					
					// A category whose section is not listed in "sections" is dropped.
					SatellitesSection categorySection = FindSection(section);
					
					if (categorySection != null)
						categorySection.categories.Add(new SatellitesCategory(name, localizedName));
				}
			}
		}
		
		private static bool IsSectionExist(string name)
		{
			foreach (SatellitesSection section in sections)
				if (section.name == name)
					return true;
			
			return false;
		}
		
		/// <summary>
		/// Downloads the category's gzip into the temporary cache. On Received it unzips over the
		/// persistent category file and reloads it asynchronously, which raises RefreshNeeded.
		/// IsLoading fires as soon as the download starts, not when it completes.
		/// </summary>
		public static void SendCategoryRequest(string name)
		{
			Instantiate();
			SatellitesCategory category = FindCategory(name);
			
			if (category == null)
				return;
		
			// Slashes become underscores, so "a/b" maps to "a_b" in both the URL and the local
			// paths.
			string fileName = GetCategoryFileName(name);
			
			Uri url = new Uri(Paths.ServerURL, "images/satellites/" + fileName + ".gz");
			string path = Path.Combine(Application.temporaryCachePath, "satellites/" + fileName + ".gz");

			DownloadFile.CompleteDelegate complete = (DownloadFile.DownloadStatus status) =>
			{
				if (status == DownloadFile.DownloadStatus.Received)
				{
					string categoryPath = GetCategoryPath(name);
					Zip.UnzipFile(path, categoryPath);
					
					RefreshCategory(name);
				}
			};
			
			if (needLoadRequest == true)
				DownloadFile.Load(url, path, complete, false);
			else
				DownloadFile.LoadWithDate(url, path, complete, false);
			
			if (IsLoading != null)
				IsLoading(name);
		}
		
		/// <summary>
		/// Registers an unknown category under a "---" section, with the name used as its localized
		/// name, then loads it like any catalog category.
		/// </summary>
		public static void LoadCategoryForced(string name, bool withRequest, bool loadFileCacheAsync = false)
		{
			Instantiate();
			if (FindCategory(name) == null)
			{
				string sectionForUserCatalogName = "---";
				
				if (!IsSectionExist(sectionForUserCatalogName))
					sections.Add(new SatellitesSection(sectionForUserCatalogName));
				
				SatellitesSection sec = FindSection(sectionForUserCatalogName);
					
				if (sec != null)
					sec.categories.Add(new SatellitesCategory(name, name));
			}
			
			LoadCategory(name, withRequest, loadFileCacheAsync);
		}
		
		public static void LoadCategory(string name, bool withRequest, bool loadFileCacheAsync = false)
		{
			Instantiate();
			SatellitesCategory category = FindCategory(name);
			
			if (category == null)
				return;
			
			// Besides checking the age, this copies the bundled file into persistent storage on
			// first use, so the file load that follows can find data.
			needLoadRequest = CheckCategoryLastUpdate(name);
			// Captured because another LoadCategory call can overwrite the shared flag before the
			// asynchronous callback runs; the callback restores this value before requesting.
			bool categoryNeedLoadRequest = needLoadRequest;
			
			if (!loadFileCacheAsync)
			{
				// Synchronous path: cached data is shown first, then a refresh request follows if
				// withRequest is set.
				if (LoadCategoryFromFile(name) && RefreshNeeded != null)
					RefreshNeeded(name);
				
				if (withRequest == true)
					SendCategoryRequest(name);
			}
			else
			{
				LoadCategoryFromFileAsync(name, (bool res) =>
				{
					if (res && RefreshNeeded != null)
						RefreshNeeded(name);
			
					if (withRequest == true)
					{
						needLoadRequest = categoryNeedLoadRequest;
						SendCategoryRequest(name);
					}
				});
			}
		}
		
		private static void RefreshCategory(string name)
		{
			// Raises RefreshNeeded even when the reload fails.
			LoadCategoryFromFileAsync(name, (bool res) =>
			{
				if (RefreshNeeded != null)
					RefreshNeeded(name);
			});
		}
		
		private static string GetFileNameFromCategory(string categoryName)
		{
			return categoryName.Replace('/', '_');
		}

		private static string GetCategoryFromFileName(string fileName)
		{
			return fileName.Replace('_', '/');
		}
		
		private static bool LoadCategoryFromFile(string name)
		{
			string path = GetCategoryPath(name);
			IDictionary data = LoadJsonCategoryFromFileForPath(path);
			
			if (data == null)
				return false;
			
			return LoadCategoryFromJSON(data);
		}
		
		private static IDictionary LoadJsonCategoryFromFileForPath(string path)
		{
			if (File.Exists(path) == false)
				return null;
			
			string message = Utils.ReadAllText(path, System.Text.Encoding.UTF8);
			IDictionary data = Json.Deserialize(message) as Dictionary<string, object>;
			
			return data;
		}
		
		private static void LoadCategoryFromFileAsync(string name, Action<bool> complete)
		{
			string path = GetCategoryPath(name);
			
			// Only the file read and JSON parse run on the pool thread; applying the result to the
			// categories is queued through Dispatcher.Add.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((object obj) => {
				
				System.Threading.Thread.Sleep(250);
				
				IDictionary json = LoadJsonCategoryFromFileForPath(path);
				
				Dispatcher.Add(
					() =>
					{
						bool res = false;
						
						if (json != null)
							res = LoadCategoryFromJSON(json);
						
						if (complete != null)
							complete(res);
					});
			}));	
		}
		
		/// <summary>
		/// The category is taken from the file's own "category" key, not from the requested name.
		/// Returns false when that key, the satellite list or a matching registered category is
		/// missing.
		/// </summary>
		private static bool LoadCategoryFromJSON(IDictionary dict)
		{
			string categoryName = Convert.ToString(dict["category"]);
			
			if (categoryName == null)
				return false;
			
			List<object> jsatellites = dict["satellites"] as List<object>;

			if (jsatellites == null)
				return false;
			
			SatellitesCategory category = FindCategory(categoryName);
			
			if (category == null)
				return false;

			// Needed because LoadSatellite appends to category.satellites; without the clear, each
			// reload would duplicate the entries.
			category.satellites.Clear();

			LoadSatellites(jsatellites, category);
			
			return true;
		}
		
		private static ICollection<SatelliteSolarObject> LoadSatellites(IList jsatellites, SatellitesCategory category)
		{
			List<SatelliteSolarObject> satellites = new List<SatelliteSolarObject>();
			
			foreach (IDictionary satellite in jsatellites)
			{
				SatelliteSolarObject newSatellite = LoadSatellite(satellite, category);
				
				if (newSatellite != null)
					satellites.Add(newSatellite);					
			}
				
			return satellites;
		}
		
		private static SatelliteSolarObject LoadSatellite(IDictionary satellite, SatellitesCategory category)
		{
			string name;
			string tle1;
			string tle2;
			
			if (!ParseSatellite(satellite, out name, out tle1, out tle2))
				return null;
							
			// The NORAD id is read from the second TLE line and used as the deduplication key.
			int id = SatelliteSolarObject.GetNoradID(tle2);

			if (ShouldAddSatellite != null)
				if (!ShouldAddSatellite(id))
				{
					Debug.LogError("Ignore satellite " + id);
					return null;
				}
			
			// satellitesID and satellitesObj are parallel lists, so an index found in one locates
			// the object in the other; new satellites are appended to both and to the Satellite
			// map entry.
			int index = Objects.Instance.satellitesID.IndexOf(id);

			if (index == -1)
			{
				SatelliteSolarObject newSatellite = new SatelliteSolarObject(new MissionData { noradID = id, name = name }, tle1, tle2);
				
				if (category != null)
				{
					newSatellite.categories.Add(category);
					category.satellites.Add(newSatellite);
				}
				
				Objects.Instance.satellitesID.Add(id);
				Objects.Instance.satellitesObj.Add(newSatellite);
				Objects.Instance.map[SkyObjectType.Satellite].Add(newSatellite);
				return newSatellite;
			}
			else
			{
				SatelliteSolarObject oldSatellite = Objects.Instance.satellitesObj[index];
				if (category != null)
				{
					// The category is linked only once on the satellite's side; the satellite's
					// name and TLE are then overwritten with the newer data.
					if (!oldSatellite.categories.Contains(category))
						oldSatellite.categories.Add(category);
					
					category.satellites.Add(oldSatellite);
				}
				
				oldSatellite.UpdateData(name, tle1, tle2);
				
				return oldSatellite;
			}
		}
		
		private static bool ParseSatellite(IDictionary satellite, out string name, out string tle1, out string tle2)
		{
			name = Convert.ToString(satellite["name"]);
			tle1 = Convert.ToString(satellite["tle1"]);
			tle2 = Convert.ToString(satellite["tle2"]);

			if (name == null || tle1 == null || tle2 == null)
				return false;
			
			return true;
		}
		
		private static string GetCategoryFileName(string name)
		{
			return name.Replace("/", "_");
		}
		
		private static string GetCategoryPath(string name)
		{
			string satelliteFolder = Path.Combine(Application.persistentDataPath, "satellites");	
			return Path.Combine(satelliteFolder, GetCategoryFileName(name));
		}
		
		public static SatellitesCategory FindCategory(string name)
		{
			Instantiate();
		
			foreach (SatellitesSection section in sections)
			{
				foreach (SatellitesCategory category in section.categories)
				{
					if (category.name == name)
						return category;
				}
			}
			
			return null;
		}
		
		public static SatellitesSection FindSection(string name)
		{
			Instantiate();
			
			foreach (SatellitesSection section in sections)
				if (section.name == name)
					return section;
			
			return null;
		}
		
		private static bool CheckCategoryLastUpdate(string name)
		{
			string path = GetCategoryPath(name);
			
			// A missing cache triggers a copy from the bundle and always returns true, forcing a
			// full download whether the copy worked or not.
			if (File.Exists(path) == false)
			{
				CopyCategoryFromBundle(name);
				
				return true;
			} 
			else
			{
				FileInfo fileInfo = new FileInfo(path);
				// TimeSpan.Days truncates, so only whole days count.
				return (System.DateTime.UtcNow - fileInfo.LastWriteTimeUtc).Days > DAY_WITHOUT_UPDATE;
			}
		}
		
		/// <summary>
		/// Reads streamingAssets/catalogs/&lt;name&gt; using the raw name but writes to the
		/// underscored persistent path. Returns false on empty content or on any write error.
		/// </summary>
		private static bool CopyCategoryFromBundle(string name)
		{
			string path = Path.Combine(Application.streamingAssetsPath, "catalogs");
			path = Path.Combine(path, name);
			
			string message = Utils.LoadTextFromStreamingAssets(path);
			
			if (message == null || message.Length == 0)
				return false;
			
			string filePath = GetCategoryPath(name);
			
			try
			{
			    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				Utils.WriteAllText(filePath, message);
			}
			catch
			{
				return false;
			}
			
			return true;
		}
		
		public static SatellitesCategory GetMainCategory()
		{
			return FindCategory(mainCategoryName);
		}
	
		/// <summary>
		/// Collects the names of categories that currently hold at least one satellite.
		/// </summary>
		private static List<string> GetExcludedCategories()
		{
			List<string> categories = new List<string>();
			
			foreach (SatellitesSection section in sections)
			{
				foreach (SatellitesCategory cat in section.categories)
				{
					if (cat.satellites.Count != 0)
						categories.Add(cat.name);
				}
			}
			
			return categories;
		}
		
		/// <summary>
		/// Incrementing the generation makes in-flight FindMore callbacks return early, and the
		/// paging state starts again from zero.
		/// </summary>
		public static void CancelSearch()
		{
			Instantiate();
			searchGeneration++;
			foundedSatellites.Clear();
			isSearchEnded = false;
			isSearching = false;
			currentSkip = 0;
		}
		
		public static bool IsSearchEnded()
		{
			return isSearchEnded;
		}
		
		public static bool IsSearching()
		{
			return isSearching;
		}
		
		/// <summary>
		/// Captures the current generation and marks searching before the request; the returned
		/// enumerator is the one from SatellitesLoader.FindSatellites.
		/// </summary>
		public static IEnumerator FindMore(string searchText, Action<ICollection<SatelliteSolarObject>> complete)
		{
			int searchId = searchGeneration;
			isSearching = true;
			return SatellitesLoader.FindSatellites(searchText, SATELLITES_FIND_COUNT, currentSkip, (BaseConnectionPool.RequestStatus status, IDictionary dictionary) => 
			{
				// A stale callback leaves isSearching alone, since CancelSearch has already reset
				// it.
				if (searchId != searchGeneration)
					return;
				
				List<SatelliteSolarObject> resultList = null;
				
				if (status == BaseConnectionPool.RequestStatus.Received)
				{
					List< object > itemsList = dictionary["rows"] as List< object >;
					
					if (itemsList != null)
					{
						// A short page ends paging: 25 rows keep it open and 12 rows close it, so
						// a last page of exactly 25 needs one more, empty request.
						if (itemsList.Count < SATELLITES_FIND_COUNT)
							isSearchEnded = true;
						
						// The offset advances by the fixed page size, whatever the number of
						// usable rows.
						currentSkip += SATELLITES_FIND_COUNT;
						
						resultList = new List<SatelliteSolarObject>();
						
						foreach (IDictionary item in itemsList)
						{
							IDictionary doc = item["doc"] as IDictionary;
							
							if (doc != null)
							{
								// Search results are registered in the global lists with no
								// category, so they are deduplicated against catalog satellites
								// without joining any category.
								SatelliteSolarObject satellite = LoadSatellite(doc, null);
								if (satellite != null)
								{
									resultList.Add(satellite);
								}
							}
						}
						
						Objects.Instance.UpdateSatellites();
					}
				}
				
				isSearching = false;
				
				if (complete != null)
				{
					// complete runs only on Received or Failed, and gets null on failure or when
					// "rows" is missing; other statuses just clear isSearching.
					if (status == BaseConnectionPool.RequestStatus.Received || status == BaseConnectionPool.RequestStatus.Failed) 
						complete(resultList);
				}
			});
		}
	}
}
