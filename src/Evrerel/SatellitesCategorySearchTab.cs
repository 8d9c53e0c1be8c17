/*
 * Loads one named satellite category asynchronously and fills the tab with a single untitled
 * section once the collection reports that category refreshed.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel
{
	namespace SolarWalk
	{
		public class SatellitesCategorySearchTab : SolarWalkSearchTab
		{
			public string CategoryName { get; private set; }
			
			public SatellitesCategorySearchTab(SolarWalkSearchProvider provider, string title, string categoryName) : 
					base(provider, title, false)
			{
				CategoryName = categoryName;
			}

			protected override bool LoadImpl()
			{
				// Subscribing before LoadCategory means a refresh raised during that call is still
				// caught.
				SatellitesCollection.RefreshNeeded += HandleSatellitesRefreshed;
				SatellitesCollection.LoadCategory(this.CategoryName, true, true);
				// Returning false leaves completion to HandleSatellitesRefreshed, which calls
				// OnLoaded.
				return false;
			}
			
			private void HandleSatellitesRefreshed(string categoryName)
			{
				if (categoryName == this.CategoryName)
				{
					// Refreshes of other categories are ignored, and unsubscribing on the first
					// match makes this run once per load.
					SatellitesCollection.RefreshNeeded -= HandleSatellitesRefreshed;
					SatellitesCategory satellitesCategory = SatellitesCollection.FindCategory(categoryName);
					if (satellitesCategory != null)
					{
						this.AddSatellites(satellitesCategory.satellites);
					}
					this.OnLoaded();
				}
			}
			
			private void AddSatellites(ICollection<SatelliteSolarObject> satellites)
			{
				// The section is added before the null check, so a missing list still leaves one
				// empty section.
				SearchSection section = AddSection(null);
				if (satellites == null)
				{
					return;
				}
				foreach (SatelliteSolarObject current in satellites)
				{
					section.AddItem(Provider.GetItem(current));
				}
			}
		}
	}
}
