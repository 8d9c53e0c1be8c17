/*
 * Adapts the satellites collection to the external search interface. A search request schedules
 * FindMore through Dispatcher, and its callback turns the found satellites into search items
 * raised through Found.
 */
using System;
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel
{
	namespace SolarWalk
	{
		public class SatellitesSearchSource : IExternalSearchSource
		{
			public event Action<IEnumerable<SearchItem>> Found;
			
			public SatellitesSearchSource(SolarWalkSearchProvider provider)
			{
				Provider = provider;
			}
			
			public SolarWalkSearchProvider Provider { get; private set; }
			
			public bool IsSearching		{ get { return SatellitesCollection.IsSearching(); } }
			
			public void StartSearching(string searchText)
			{
				Dispatcher.Add(SatellitesCollection.FindMore(searchText, Complete));
			}

			public void StopSearching()
			{
				SatellitesCollection.CancelSearch();
			}
			
			/// <summary>
			/// With no subscribers nothing happens, and a null result is passed on as Found(null)
			/// rather than as an empty sequence.
			/// </summary>
			private void Complete(ICollection<SatelliteSolarObject> satellites)
			{
				if (Found != null)
				{
					if (satellites != null)
					{
						Found(Provider.GetItems(satellites));					
					}
					else 
					{	Found (null);	}
				}
			}
		}
	}
}
