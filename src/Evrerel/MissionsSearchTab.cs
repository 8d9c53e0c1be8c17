/*
 * Fills the satellites tab with a store entry for users without premium access, then one section
 * of mission items per solar object. It walks each parent object and then its moons recursively.
 * The store entry's text follows the limited-time offer state and is rewritten in place whenever
 * that state changes.
 */
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel
{
	namespace SolarWalk
	{
		public class MissionsSearchTab : SolarWalkSearchTab
		{
			public MissionsSearchTab(SolarWalkSearchProvider provider) : 
					base(provider, "SATELLITES", true)
			{
			}
			
			protected override bool LoadImpl()
			{
				base.LoadImpl();
				// PremiumAccessEnabled is a delegate, and when it is unset no store entry is added
				// at all.
				if (Evrerel.Sky.Unlocker.PremiumAccessEnabled != null && !Evrerel.Sky.Unlocker.PremiumAccessEnabled())
				{
					SearchItem storeItem = null;
					if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH")) {
						storeItem = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE", null, true);
					} else {
						storeItem = Provider.CreateFakeSearchItem("STORE", "SEARCH_MISSIONS_STORE_TITLE", "SEARCH_MISSIONS_STORE_COMMENT", true);					
					}
					// The handler copies the fresh texts onto the item already in StoreSection
					// instead of adding another, so the section keeps a single store entry.
					LimitedTimeOfferEngine.Instance.OfferActiveChanged += () => {
						SearchItem newItem = null;
						if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH")) {
							newItem = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE", null, true);
						} else {
							newItem = Provider.CreateFakeSearchItem("STORE", "SEARCH_MISSIONS_STORE_TITLE", "SEARCH_MISSIONS_STORE_COMMENT", true);					
						}
						storeItem.displayName = newItem.displayName;
						storeItem.comment = newItem.comment;
					};
					StoreSection.AddItem(storeItem);
				}
				foreach (SolarObject current in Provider.AllParentSolarObjects)
				{
					this.AddMissions(current);
				}
				return true;
			}
			
			/// <summary>
			/// The walk is depth-first: an object with no missions gets no section, but its moons
			/// are still visited, and each moon's section follows its parent's.
			/// </summary>
			private void AddMissions(SolarObject solarObject)
			{
				IEnumerable<SearchItem> missionItems = Provider.GetMissionItems(solarObject);
				if (missionItems.Any<SearchItem>())
				{
					AddSection(solarObject.Title).AddItems(missionItems);
				}
				foreach (SolarObject current in Provider.GetMoons(solarObject))
				{
					AddMissions(current);
				}
			}
		}
	}
}
