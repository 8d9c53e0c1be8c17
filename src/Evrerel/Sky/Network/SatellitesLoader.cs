/*
 * Builds a prefix range query for the satellite search service and passes the parsed JSON reply to
 * the caller's completion delegate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

using Evrerel.Sky;

namespace Evrerel.Sky.Network
{
	public class SatellitesLoader : Evrerel.Network.BaseConnectionPool
	{
		private static string serverURL = "starchart.example";
		
		public static IEnumerator FindSatellites(string findText, int limit, int skip, CompleteDelegate complete)
		{	
			string searchText = findText.ToUpper();
			// Increments the last character to form the upper key, so "ISS" gives "IST" and every
			// key starting with "ISS" falls in range; an empty findText fails on this index.
			char lastSymbol = (char)((int)searchText[searchText.Length - 1] + 1);
			string searchText2 = String.Format("{0}{1}", searchText.Substring(0, searchText.Length - 1), lastSymbol);

			// The search text is JSON-encoded and escaped for the query string.
			string url = String.Format("http://satellites.couchdb.{0}/-/search?start_key={1}&end_key={2}&include_docs=true&limit={3}&skip={4}", serverURL, Uri.EscapeDataString(Json.Serialize(searchText)), Uri.EscapeDataString(Json.Serialize(searchText2)), limit, skip);
			
			return SendRequest(url, null, complete, ParseRequest);
		}
		
		/// <summary>
		/// Used by SendRequest as the reply parser; a reply that is not a JSON object gives a null
		/// dictionary but still reports Received.
		/// </summary>
		protected static void ParseRequest(string message, CompleteDelegate complete)
		{
			IDictionary dictionary = Json.Deserialize(message) as Dictionary<string, object>;
			complete(RequestStatus.Received, dictionary);
		}
	}
}
