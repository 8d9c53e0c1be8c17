/*
 * Fetches per-magnitude infographic images for a sky object and builds the text items that
 * describe it. GetImagesAsync first reads the cached version, then refreshes it from the server.
 * It then looks in a cache folder keyed by version, language, object and pixel scale. If any
 * requested image is missing, it downloads a zip, checks that its entries stay inside that folder,
 * extracts it and loads again. File work runs on thread-pool threads, while textures are created
 * inside Dispatcher.Add callbacks. Image file names and value localization keys both take unit
 * suffixes from the same two magnitude sets and the user's imperial and Fahrenheit settings.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	public static class InfographicsProvider
	{
		/// <summary>
		/// Magnitudes with a separate imperial variant, marked by an "_IMP" suffix in both image
		/// file names and value keys.
		/// </summary>
		private static readonly HashSet<string> magnitudesCanBeInImperialUnits = new HashSet<string>
		{
			"METEOR_SPEED",
			"DISTANCE_FROM_EARTH",
			"APPARENT_DIAMETER",
			"AVG_DISTANCE_FROM_EARTH",
			"RADIUS",
			"VOLUME",
			"DENSITY",
			"SURFACE",
			"GRAVITY",
			"DISTANCE_FROM_SUN",
			"ORBIT",
			"MASS",
		};

		/// <summary>
		/// Magnitudes whose images and values carry a "_C" or "_F" suffix for the temperature
		/// scale.
		/// </summary>
		private static readonly HashSet<string> magnitudesInTemperatureUnits = new HashSet<string>
		{
			"TEMPERATURE",
		};

		/// <summary>
		/// The same name is used under the local cache folder and under the remote base URL, so a
		/// downloaded version file overwrites the cached one in place.
		/// </summary>
		private static readonly string VERSION_FILE_NAME = "version.txt";

		/// <summary>
		/// Remote root; the version file and the versioned zip archives sit under its Infographics
		/// folder.
		/// </summary>
		private static readonly string URL_PREFIX = "http://infographics-cdn.example";

		/// <summary>
		/// Completion receives null when the object name or magnitude list is missing, when no
		/// version is known, or when download or extraction fails. Otherwise it receives a map from
		/// magnitude name to texture, which after a fresh download may hold fewer entries than were
		/// requested.
		/// </summary>
		public static void GetImagesAsync(string objectName, IEnumerable<string> magnitudeNames, float pixelScale, Action<IDictionary<string, Texture2D>> completion)
		{
			if (string.IsNullOrEmpty(objectName) || magnitudeNames == null)
			{
				if (completion != null)
				{
					Dispatcher.Add(() =>
					{
						completion(null);
					});
				}
				return;
			}

			var language = Localization.activeLanguageShort;
			// Read before DownloadVersion because a successful download rewrites this same file;
			// this old value is the fallback when the server cannot be reached.
			string oldVersion = LoadVersion();
			DownloadVersion(version =>
			{
				if (version == null)
				{
					version = oldVersion;
				}
				if (version == null)
				{
					if (completion != null)
					{
						completion(null);
					}
					return;
				}

				// Cache folder; for example version "7", language "en", object "Mars" and scale 2
				// give <cache>/Infographics/7/en/Mars@2, so a new version never reuses an older
				// folder.
				var dir = CombineDir(objectName, language, version, pixelScale);
				ThreadPool.QueueUserWorkItem(a =>
				{
					// The first pass is all-or-nothing, so a cache missing even one requested
					// image yields null and triggers a download.
					LoadImagesInternal(dir, objectName, magnitudeNames, pixelScale, true, texMap =>
					{
						if (texMap == null)
						{
							var url = CombineUrl(objectName, language, version, pixelScale);
							var zipPath = Path.Combine(dir, objectName + ".zip");
							Download(url, zipPath, isOk =>
							{
								if (!isOk)
								{
									if (completion != null)
									{
										completion(null);
									}
									return;
								}

								ThreadPool.QueueUserWorkItem(c =>
								{
									var extracted = ExtractFiles(zipPath, dir);
									if (!extracted)
									{
										if (completion != null)
										{
											Dispatcher.Add(() =>
											{
												completion(null);
											});
										}
										return;
									}
									// The archive is removed only after a successful extraction;
									// on failure it stays at zipPath.
									FileDelete(zipPath);

									// The second pass is not all-or-nothing, so images missing
									// from the archive just leave gaps in the map instead of
									// causing another download.
									LoadImagesInternal(dir, objectName, magnitudeNames, pixelScale, false, completion);
								});
							});
						}
						else if (completion != null)
						{
							completion(texMap);
						}
					});
				});
			});
		}

		/// <summary>
		/// Searches dir for each requested magnitude's image and reads the bytes on the calling
		/// thread, then hands texture creation to Dispatcher.Add. With allOrNothing set, completion
		/// gets null unless every requested name found a file. A missing folder or a listing error
		/// always gives null.
		/// </summary>
		private static void LoadImagesInternal(string dir, string objectName, IEnumerable<string> magnitudeNames, float pixelScale, bool allOrNothing, Action<IDictionary<string, Texture2D>> completion)
		{
			var filePaths = !Directory.Exists(dir) ? null : DirectoryGetFiles(dir);
			if (filePaths == null)
			{
				if (completion != null)
				{
					Dispatcher.Add(() =>
					{
						completion(null);
					});
				}
				return;
			}

			var nameToData = new Dictionary<string, byte[]>();
			// Tried in order: imperial first, only when the user prefers it, then metric as the
			// fallback.
			var imperialPreferences = new List<bool>();
			if (States.isImperial)
			{
				imperialPreferences.Add(true);
			}
			imperialPreferences.Add(false);

			// The user's scale is tried first, then null, which makes CombineImageName add no
			// temperature suffix.
			var fahrenheitPreferences = new List<bool?>
			{
				States.isFahrenheit,
				null,
			};
			// Counts every requested name, including ones later skipped, so the total can be
			// compared with the number found.
			var magnitudeCount = 0;
			foreach (var magnitudeName in magnitudeNames)
			{
				magnitudeCount += 1;

				string path = null;
				// For example, TEMPERATURE with Celsius tries TEMPERATURE_C_&&_... and then
				// TEMPERATURE_&&_...; the first existing file wins and ends both loops.
				foreach (var isImperial in imperialPreferences)
				{
					foreach (var isFahrenheit in fahrenheitPreferences)
				{
						var imageName = CombineImageName(magnitudeName, objectName, pixelScale, isImperial, isFahrenheit);
					path = filePaths.FirstOrDefault(x => Path.GetFileName(x) == imageName);
						if (path != null)
						{
							break;
						}
					}
					if (path != null)
				{
					break;
				}
				}
				if (path == null)
				{
					continue;
				}

				var bytes = ReadAllBytes(path);
				// An unreadable file is logged and left out, which still fails the all-or-nothing
				// check.
				if (bytes != null)
				{
					nameToData[magnitudeName] = bytes;
				}
			}

			Dispatcher.Add(() =>
			{
				IDictionary<string, Texture2D> texMap = null;
				if (allOrNothing == false || nameToData.Count == magnitudeCount)
				{
				texMap = CreateTextureMap(nameToData);
			}

			if (completion != null)
			{
				completion(texMap);
			}
		});
		}

		private static Dictionary<string, Texture2D> CreateTextureMap(Dictionary<string, byte[]> nameToData)
		{
			var texMap = new Dictionary<string, Texture2D>();
			foreach (var pair in nameToData)
			{
				// The 1x1 size is a placeholder; LoadImage replaces the size and contents with the
				// decoded image.
				var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				tex.LoadImage(pair.Value);
				tex.wrapMode = TextureWrapMode.Clamp;
				texMap[pair.Key] = tex;
			}
			return texMap;
		}

		/// <summary>
		/// Reports true only for the Complete status; loading and write errors are logged, and
		/// every other status also reports false.
		/// </summary>
		private static void Download(string url, string path, Action<bool> completion)
		{
			Network.DownloadFile.Load(new Uri(url), path, status =>
			{
				switch (status)
				{
					case Network.DownloadFile.DownloadStatus.Complete:
						if (completion != null)
						{
							completion(true);
						}
						return;
					case Network.DownloadFile.DownloadStatus.LoadingError:
						Debug.LogError("InfographicsProvider.Download: loading error: " + url + " " + path);
						break;
					case Network.DownloadFile.DownloadStatus.WriteError:
						Debug.LogError("InfographicsProvider.Download: write error: " + url + " " + path);
						break;
				}

				if (completion != null)
				{
					completion(false);
				}
			}, false);
		}

		private static string GetBaseUrl()
		{
			return Path.Combine(URL_PREFIX, "Infographics");
		}

		private static string CombineUrl(string objectName, string language, string version, float pixelScale)
		{
			var pixelScaleS = "@" + pixelScale.ToString(CultureInfo.InvariantCulture);
			return Path.Combine(Path.Combine(Path.Combine(GetBaseUrl(), version), language), objectName + pixelScaleS + ".zip");
		}

		private static string GetBaseDir()
		{
			return Path.Combine(Application.temporaryCachePath, "Infographics");
		}

		private static string CombineDir(string objectName, string language, string version, float pixelScale)
		{
			var pixelScaleS = "@" + pixelScale.ToString(CultureInfo.InvariantCulture);
			return Path.Combine(Path.Combine(Path.Combine(GetBaseDir(), version), language), objectName + pixelScaleS);
		}

		private static string CombineImageName(string magnitudeName, string objectName, float pixelScale, bool isImperial, bool? isFahrenheit)
		{
			if (magnitudesCanBeInImperialUnits.Contains(magnitudeName))
			{
				if (isImperial)
				{
					magnitudeName += "_IMP";
				}
			}
			if (magnitudesInTemperatureUnits.Contains(magnitudeName) && isFahrenheit != null)
			{
				if (isFahrenheit.Value)
				{
					magnitudeName += "_F";
				}
				else
				{
					magnitudeName += "_C";
				}
			}
			var pixelScaleS = "@" + pixelScale.ToString(CultureInfo.InvariantCulture);
			return magnitudeName + "_&&_" + objectName + pixelScaleS + ".png";
		}

		/// <summary>
		/// Returns false without extracting anything when any entry would land outside dir, and
		/// turns any exception from reading or extracting into false.
		/// </summary>
		private static bool ExtractFiles(string zipPath, string dir)
		{
			try
			{
				if (!EntriesStayInsideDir(zipPath, dir))
				{
					Debug.LogError("InfographicsProvider.Extract: entry outside of target directory: " + zipPath);
					return false;
				}
				Zip.ExtractFiles(zipPath, dir);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.Extract: error: " + zipPath + " " + e.Message + " " + e.StackTrace);
			}
			return false;
		}

		private static bool EntriesStayInsideDir(string zipPath, string dir)
		{
			// The trailing separator is forced so that a sibling such as ".../Mars@20" cannot pass
			// a prefix test against ".../Mars@2".
			var baseDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			using (var zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipPath))
			{
				foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zipFile)
				{
					var target = Path.GetFullPath(Path.Combine(dir, entry.Name));
					// The second test lets an entry that resolves to dir itself pass. Anything
					// else, e.g. "../x" resolving into the language folder, rejects the whole
					// archive.
					if (!target.StartsWith(baseDir, StringComparison.Ordinal) && target + Path.DirectorySeparatorChar != baseDir)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// This helper and the ones below log and swallow exceptions, returning null or false so
		/// callers branch on the result instead of catching.
		/// </summary>
		private static byte[] ReadAllBytes(string path)
		{
			try
			{
				var bytes = File.ReadAllBytes(path);

				return bytes;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.ReadAllBytes: error: " + path + " " + e.Message + " " + e.StackTrace);
			}
			return null;
		}
		
		private static string ReadAllText(string path)
		{
			string result = null;
			try
			{
				result = File.ReadAllText(path);
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.ReadAllText: error: " + e.Message + " " + e.StackTrace);
			}
			return result;
		}

		private static bool WriteAllText(string path, string text)
		{
			if (path == null || text == null)
				return false;
			try
			{
				File.WriteAllText(path, text);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.WriteAllText: error: " + e.Message + " " + e.StackTrace);
			}
			return false;
		}

		private static bool FileDelete(string path)
		{
			if (path == null)
			{
				return false;
			}
			try
			{
				File.Delete(path);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.FileDelete: error: " + e.Message + " " + e.StackTrace);
			}
			return false;
		}

		private static string[] DirectoryGetFiles(string dir)
		{
			string[] result = null;
			try
			{
				result = Directory.GetFiles(dir);
			}
			catch (Exception e)
			{
				Debug.LogError("InfographicsProvider.DirectoryGetFiles: error: " + e.Message + " " + e.StackTrace);
			}
			return result;
		}

		/// <summary>
		/// Returns null both when the file is absent and when it is empty or unreadable.
		/// </summary>
		private static string LoadVersion()
		{
			var path = Path.Combine(GetBaseDir(), VERSION_FILE_NAME);
			if (!File.Exists(path))
			{
				return null;
			}
			var version = ReadAllText(path);
			if (string.IsNullOrEmpty(version))
			{
				return null;
			}

			return version;
		}

		private static void SaveVersion(string version)
		{
			var url = Path.Combine(GetBaseDir(), VERSION_FILE_NAME);
			WriteAllText(url, version);
		}

		/// <summary>
		/// The server's version file is downloaded straight over the cached one and then reread. On
		/// failure completion gets null, and the caller falls back to the value it read earlier.
		/// </summary>
		private static void DownloadVersion(Action<string> completion)
		{
			Download(Path.Combine(GetBaseUrl(), VERSION_FILE_NAME)
				, Path.Combine(GetBaseDir(), VERSION_FILE_NAME)
				, isOk =>
				{
					string version = null;
					if (isOk)
					{
						version = LoadVersion();
					}

					if (completion != null)
					{
						completion(version);
					}
				});
		}

		#region Texts

		/// <summary>
		/// Reads Info/Infographics/&lt;kind&gt;.json from streaming assets, where kind comes from
		/// the figures or the infographics accessor. Returns null when the object, kind, file or
		/// JSON list is missing. Items that fail to parse are dropped, so the returned list can be
		/// empty.
		/// </summary>
		public static ICollection<InfographicsItemInfo> GetInfographicsItems(Evrerel.Sky.IInfoObject iObject, bool figures = false)
		{
			if (iObject == null)
			{
				return null;
			}
			var kind = figures ? iObject.GetFiguresKind() : iObject.GetInfographicsKind();
			if (kind == null)
			{
				return null;
			}

			var fullPath = Path.Combine(Application.streamingAssetsPath, Path.Combine("Info", Path.Combine("Infographics", kind + ".json")));
			var fileContent = Utils.LoadTextFromStreamingAssets(fullPath);
			if (fileContent == null)
			{
				return null;
			}
			var infoItems = Json.Deserialize(fileContent);
			if (infoItems == null)
			{
				Debug.LogError("InfographicsProvider.GetInfographicsItems: failed to deserialize data. ");
				return null;
			}

			var infoItemsList = infoItems as List<object>;
			if (infoItemsList == null)
			{
				Debug.LogError("InfographicsProvider.GetInfographicsItems: Info root is not a list. ");
				return null;
			}

			var res = new List<InfographicsItemInfo>();
			foreach (var infoItem in infoItemsList)
			{
				var parsedItem = ParseInfographicsItemInfo(infoItem, iObject);
				if (parsedItem != null)
				{
					res.Add(parsedItem);
				}
			}
			return res;
		}

		/// <summary>
		/// An item needs a string name and a type of "text" or "image"; otherwise the failure is
		/// logged and null is returned.
		/// </summary>
		private static InfographicsItemInfo ParseInfographicsItemInfo(object obj, Evrerel.Sky.IInfoObject iObject)
		{
			var infoItem = obj as Dictionary<string, object>;
			if (infoItem == null)
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: Info root is not a dictionary. ");
				return null;
			}

			object val = null;
			infoItem.TryGetValue("name", out val);
			var name = val as string;
			if (name == null)
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: No name. ");
				return null;
			}

			val = null;
			infoItem.TryGetValue("type", out val);
			var type = val as string;
			if (type == null)
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: No type. ");
				return null;
			}
			if (type != "text" && type != "image")
			{
				Debug.LogError("InfographicsProvider.ParseInfographicsItemInfo: Wrong type value: " + type);
				return null;
			}

			var enumType = InfographicsItemType.Text;
			if (type == "image")
			{
				enumType = InfographicsItemType.Image;
			}

			var infoItemInfo = new InfographicsItemInfo
			{
				Name = name,
				Type = enumType,
				LocalizedName = Localization.Localize(name + "_TAG_NAME", "infotags"),
			};

			// Value key for unit-specific text: "_IMP" is added only when imperial is on, while
			// temperature always gets "_C" or "_F".
			string valueKey = null;
			if (magnitudesCanBeInImperialUnits.Contains(name))
			{
				if (States.isImperial)
				{
					valueKey = name + "_IMP";
				}
			}
			if (magnitudesInTemperatureUnits.Contains(name))
			{
				if (States.isFahrenheit)
				{
					valueKey = name + "_F";
				}
				else
				{
					valueKey = name + "_C";
				}
			}
			if (valueKey != null)
			{
				// For example, name RADIUS with imperial on and object tag T gives
				// RADIUS_IMP_TAG_VALUE_T in the "info" table; a result equal to the key counts as
				// no translation.
				var valueTag = valueKey + "_TAG_VALUE_" + iObject.tag;
				var localizedValue = Localization.Localize(valueTag, "info");
				if (localizedValue != valueTag)
				{
					infoItemInfo.LocalizedValue = localizedValue;
				}
			}

			if (infoItemInfo.LocalizedValue == null)
			{
				// Fallback when there is no unit-specific translation: the object computes the
				// value from TimeManager.Instance.JD.
				infoItemInfo.LocalizedValue = iObject.GetValueForKey(name, Evrerel.Sky.TimeManager.Instance.JD, Evrerel.Sky.Objects.sun, SkyCore.navigator);
			}

			// An untranslated name comes back as name + "_TAG_NAME". Text items carry on with a
			// blank name or value, while image items without a real name or value are dropped.
			if (enumType == InfographicsItemType.Text)
			{
				if (string.IsNullOrEmpty(infoItemInfo.LocalizedName) || infoItemInfo.LocalizedName == name + "_TAG_NAME")
				{
					infoItemInfo.LocalizedName = string.Empty;
				}
				if (string.IsNullOrEmpty(infoItemInfo.LocalizedValue))
				{
					infoItemInfo.LocalizedValue = string.Empty;
				}
			}
			else
			{
				if (string.IsNullOrEmpty(infoItemInfo.LocalizedName) || infoItemInfo.LocalizedName == name + "_TAG_NAME")
				{
					return null;
				}
				if (string.IsNullOrEmpty(infoItemInfo.LocalizedValue))
				{
					return null;
				}
			}

			return infoItemInfo;
		}
		#endregion
	}
}
