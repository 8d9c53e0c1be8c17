/*
 * Builds the solar-system search tab. It starts with an optional store row, then lists the Sun and
 * planets with nested tabs for their moons and missions, then one group row each for dwarfs,
 * asteroids and comets whose child tabs list those bodies. The group child tabs are kept by type
 * so they can be refilled. A subscription to the object list's update event refills all three and
 * refreshes the search results. Items come from the provider's cache, so refilling reuses the same
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SolarSystemSearchTab : SolarWalkSearchTab
    {
        /// <summary>
        /// Holds the child tab of each group row, keyed by type. LoadType refills only types found
        /// here, so it does nothing before LoadImpl has run.
        /// </summary>
        private Dictionary<SkyObjectType, SearchTab> _children;

        public SolarSystemSearchTab(SolarWalkSearchProvider provider)
            : base(provider, "SOLAR", true)
        {
            _children = new Dictionary<SkyObjectType, SearchTab>();

            Objects.Instance.SolarObjectsUpdate += UpdateSolarObjects;
        }

        protected override bool LoadImpl()
        {
            // Adds the store section first, so the store row sits above the planets.
            base.LoadImpl();

            // The store row is added only when a premium check exists and reports no access.
            if (Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled())
            {
                SearchItem storeItem = null;

                if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
                {
                    storeItem = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE", isSelectable: true);
                }
                else
                {
                    storeItem = Provider.CreateFakeSearchItem("STORE", "SEARCH_SOLAR_STORE_TITLE", "SEARCH_SOLAR_STORE_COMMENT", isSelectable: true);
                }

                // When the offer turns on or off, a fresh item is built only to copy its texts
                // onto the row already in the section, so the row keeps its place.
                LimitedTimeOfferEngine.Instance.OfferActiveChanged += () => {
                    SearchItem newItem = null;

                    if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
                    {
                        newItem = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE", isSelectable: true);
                    }
                    else
                    {
                        newItem = Provider.CreateFakeSearchItem("STORE", "SEARCH_SOLAR_STORE_TITLE", "SEARCH_SOLAR_STORE_COMMENT", isSelectable: true);
                    }

                    storeItem.displayName = newItem.displayName;
                    storeItem.comment     = newItem.comment;
                };

                StoreSection.AddItem(storeItem);
            }

            // This section holds the planets followed by the group rows.
            SearchSection section = AddSection();

            // Add the planets, each with their moons and each of the moons with it's missions.
            IEnumerable<SolarObject> planets = Provider.GetObjects(SkyObjectType.Planet);
            foreach (SolarObject planet in planets)
            {
                AddSolarObject(section, planet, this);
            }

            // Add the objects sections
            Dictionary<SkyObjectType, string> objectGroups = new Dictionary<SkyObjectType, string>
            {
                { SkyObjectType.Dwarf, "dwarfs" },
                { SkyObjectType.Asteroid, "asteroids" },
                { SkyObjectType.Comet, "comets" },
            };

            foreach (KeyValuePair<SkyObjectType, string> group in objectGroups)
            {
                SearchObjectGroup searchObject = new SearchObjectGroup(group.Value, group.Key);
                // Group rows are accessible but not selectable, so picking one only opens its
                // child tab.
                SolarWalkSearchItem searchItem = new SolarWalkSearchItem(searchObject, true, false, SelectTime.Nothing);
                searchItem.displayName = Localization.Localize(searchObject.Title);
                section.AddItem(searchItem);
                // Each group's child tab gets a single section, which LoadType reads back as index
                // 0.
                SearchTab childTab = searchItem.AddChildren(new SearchTab(searchItem.displayName, false), this);
                childTab.AddSection();
                _children[group.Key] = childTab;

                LoadType(group.Key);
            }

            return true;
        }

        private void AddSolarObject(SearchSection section, SolarObject solarObject, SearchTab parent)
        {
            SearchItem item = Provider.GetItem(solarObject);
            section.AddItem(item);

            IEnumerable<SolarObject> moons = Provider.GetMoons(solarObject);
            IEnumerable<SearchItem>  items = Provider.GetMissionItems(solarObject);

            // Moons and missions are checked again below, and each section is added only when it
            // has entries.
            bool hasSubTabs = moons.Count() != 0 || items.Count() != 0;


            if (hasSubTabs)
            {
                SearchTab childTab = item.AddChildren(new SearchTab(item.displayName, false), parent);

                //we draw moons tab if object has moons
                if (moons.Count() != 0)
                {
                    SearchSection moonsSection = childTab.AddSection(Localization.Localize("SEARCH_SECTION_MOONS"));
                    foreach (SolarObject moon in moons)
                    {
                        // Recursion: a moon gets its own child tab for its moons and missions,
                        // hung under the planet's tab.
                        AddSolarObject(moonsSection, moon, childTab);
                    }
                }

                //we draw mission tab if object has missions
                if (items.Count() != 0)
                {
                    SearchSection section2 = childTab.AddSection(Localization.Localize("SEARCH_SECTION_MISSIONS"));
                    // Mission items arrive from the provider already sorted by display name.
                    section2.AddItems(items);
                }
            }
        }

        /// <summary>
        /// Runs on the solar objects update event. The group tabs are refilled before the results
        /// update and OnLoaded fires.
        /// </summary>
        private void UpdateSolarObjects(object sender)
        {
            LoadType(SkyObjectType.Dwarf);
            LoadType(SkyObjectType.Asteroid);
            LoadType(SkyObjectType.Comet);

            Provider.SearchResults.UpdateResults();
            OnLoaded();
        }

        private void LoadType(SkyObjectType type)
        {
            SearchTab tab;
            if (_children.TryGetValue(type, out tab))
            {
                SearchSection section = tab[0];
                // Clearing first means a refill never leaves the old list behind.
                section.Clear();

                foreach (SolarObject child in Provider.GetObjects(type))
                {
                    AddSolarObject(section, child, tab);
                }
            }
        }
    }
}
