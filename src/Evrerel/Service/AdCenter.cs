/*
 * Keeps per-ad display rules, each holding a delay in seconds, a delay as a fraction of the
 * session length and a show probability, keyed by ad id. The constructor first parses the cached
 * AdRules.json from the persistent data path, then asks the server for a newer copy, which the
 * download writes over that same file and which is parsed again on success. ShouldDelayAd and
 * ShouldIgnoreAd only read the dictionary, and an id without rules is neither delayed nor ignored.
 */
using System;
using System.IO;

using UnityEngine;
using Evrerel.Network;

using System.Collections.Generic;
using Evrerel;
using Evrerel.Service;

namespace Evrerel.Service
{
	public class AdCenter
	{
		private class AdBlock
		{
			public string adId = string.Empty;
			/// <summary>
			/// -1 marks "no delay of this kind"; any value found in the file, even -1, overwrites
			/// it.
			/// </summary>
			public float adDelayInSeconds = WayOfDelay_NoneDelay;
			public float adDelayInPercents = WayOfDelay_NoneDelay;
			/// <summary>
			/// Default 1 means the ad is never ignored when the file gives no probability.
			/// </summary>
			public float adProbability = 1f;
		}

		private Dictionary<string, AdBlock> ads = new Dictionary<string, AdBlock>();

		private readonly string rulesFileName = "AdRules.json";
		private float mediumSessionLength;
		
		public AdCenter(string applicationIdentifier, string serverURL, float sessionLength)
		{
			UnityEngine.Debug.Log("Create AdCenter");
			mediumSessionLength = sessionLength;
			// Cached rules load first so queries work before the download ends; a successful
			// download then reloads them.
			Load();
			RequestNewRules(applicationIdentifier, serverURL);
		}

		private void Load()
		{
			LoadRules();
		}

		private void LoadRules()
		{
			var path = Path.Combine(Application.persistentDataPath, rulesFileName);
			if (!File.Exists(path))
			{
				PrintError("LoadAds", "File not exist");
				return;
			}

			var fileText = Utils.ReadAllText(path);
			if (string.IsNullOrEmpty(fileText))
			{
				PrintError("LoadAds", "Can't load file");
				return;
			}

			var dict = MiniJSON.Json.Deserialize(fileText) as Dictionary<string, object>;
			if (dict == null)
			{
				PrintError("LoadAds", "Can't parse file");
				return;
			}
			
			try
			{
				// Cleared before parsing, so an exception partway leaves only the blocks parsed
				// before it.
				ads.Clear();

				var blockArray = dict["AdBlocks"] as List<object>;
				if (blockArray == null)
				{
					PrintError("LoadAds", "Can't find AdBlocks tag");
					return;
				}

				foreach (var block in blockArray)
				{
					var blockDict = block as Dictionary<string, object>;
					var adBlock = new AdBlock();
					adBlock.adId = blockDict["adId"] as string;

					if (blockDict.ContainsKey("adProbability"))
					{
						adBlock.adProbability = Mathf.Clamp01(Convert.ToSingle(blockDict["adProbability"]));
					}
					if (blockDict.ContainsKey("adDelayInSeconds"))
					{
						adBlock.adDelayInSeconds = Convert.ToSingle(blockDict["adDelayInSeconds"]);
					}
					if (blockDict.ContainsKey("adDelayInPercents"))
					{
						adBlock.adDelayInPercents = Convert.ToSingle(blockDict["adDelayInPercents"]);
					}

					// A duplicate or missing adId makes Add throw; the catch below keeps the
					// blocks already added and drops the rest.
					ads.Add(adBlock.adId, adBlock);
				}
			}
			catch (Exception ex)
			{
				PrintError("LoadAds", ex.Message);
			}
		}

		private void RequestNewRules(string applicationIdentifier, String serverURL)
		{
			var rulesId = "ad-rules-" + applicationIdentifier;
			var url = new Uri(serverURL + "/" + rulesId);
			var filePath = Path.Combine(Application.persistentDataPath, rulesFileName);

			Debug.Log("Request ads: " + url.AbsoluteUri);
			DownloadFile.Load(url, filePath,
				(DownloadFile.DownloadStatus status) =>
				{
	                if(status == DownloadFile.DownloadStatus.Success)
					{
						LoadRules();
					}
	                else if (status != DownloadFile.DownloadStatus.NotModified)
					{
						PrintError("RequestNewAds", "can't load new rules");
					}
				},
				false);
		}
		
		void PrintError(String name, String message)
		{
			Debug.LogError(String.Format("AdCenter.{0}: {1}", name, message));
		}
		
		private const float WayOfDelay_NoneDelay = -1.0f;

		public bool ShouldDelayAd(string id)
		{
			if (!ads.ContainsKey(id))
			{
				return false;
			}

			var adBlock = ads[id];

			if (adBlock.adDelayInSeconds != WayOfDelay_NoneDelay && Time.realtimeSinceStartup < adBlock.adDelayInSeconds)
			{
				return true;
			}

			// The percent delay is a fraction of mediumSessionLength: 0.25 with a session length
			// of 600 delays the ad until 150 seconds after startup.
			if (adBlock.adDelayInPercents != WayOfDelay_NoneDelay && Time.realtimeSinceStartup < adBlock.adDelayInPercents * mediumSessionLength)
			{
				return true;
			}

			return false;
		}

		public bool ShouldIgnoreAd(string id)
		{
			if (!ads.ContainsKey(id))
			{
				return false;
			}

			var adBlock = ads[id];

			// With probability 0.7 the ad is ignored whenever the roll exceeds 0.7; probability 1
			// never ignores, since the roll stays at or below 1.
			if (UnityEngine.Random.Range(0f, 1f) > adBlock.adProbability)
			{
				return true;
			}

			return false;
		}
	}
}
