/*
 * Supplies the solar-walk search. It creates and loads the solar-system, stars, missions and
 * satellite-category tabs, and hands out one cached search row per sky object and time behaviour.
 * A chosen row is routed to the store, to paging or to item selection events. Rows live in two
 * caches: items in one also go into the shared search index, while the other serves only the tab
 * hierarchy, so a mission can be found with one date behaviour and browsed with another. Online
 * satellite results are appended to the first section of the search results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SolarWalkSearchProvider : SearchProvider
    {
        /// <summary>
        /// These are the names of the fake rows. SelectItem matches on them, so they must stay
        /// distinct from any sky object's name.
        /// </summary>
        private const string NO_MORE_SATELLITES = "NO_MORE_SATELLITES";
        private const string LOAD_MORE_SATELLITES = "LOAD_MORE_SATELLITES";
        private const string NOTHING_FOUND = "NOTHING_FOUND";

        /// <summary>
        /// Raised when a picked object row is not locked.
        /// </summary>
        public event Action<SolarWalkSearchItem> ItemSelected;
        /// <summary>
        /// Raised for the store row and for locked objects.
        /// </summary>
        public event Action StoreSelected;
        /// <summary>
        /// Rows placed in the tab tree; these are never added to the text index.
        /// </summary>
        private Dictionary<TimedSkyObject, SearchItem> HierarchyItems { get; set; }
        /// <summary>
        /// Rows added to the text index; Items returns these.
        /// </summary>
        private Dictionary<TimedSkyObject, SearchItem> SearchItems    { get; set; }

        public SearchView       SearchView    { get; set; }

        // The rows that end what the satellites search found: one asks for the next page, the
        // other tells there is none.
        private SearchItem LoadMoreItem { get; set; }
        private SearchItem NoMoreItem   { get; set; }

        public SolarScript        SolarScript    { get; private set; }
        public PanelManager       PanelManager   { get; private set; }

        public SolarWalkSearchProvider()
        {
            // Both scene objects must exist at these paths when the provider is built.
            SolarScript = GameObject.Find("Sky/Solar").GetComponent<SolarScript>();
            PanelManager = GameObject.Find("PanelManager").GetComponent<PanelManager>();

            SearchItems = new Dictionary<TimedSkyObject, SearchItem>(200);
            HierarchyItems = new Dictionary<TimedSkyObject, SearchItem>(200);

            // not THREAD safety
            Tabs.Add(new SolarSystemSearchTab(this));
            Tabs.Add(new StarsSearchTab(this));
            Tabs.Add(new MissionsSearchTab(this));
            // A tab for each satellite category of the catalogue, filled once its category loads.
            foreach (SatellitesSection section in SatellitesCollection.sections)
            {
                foreach (SatellitesCategory category in section.categories)
                {
                    Tabs.Add(new SatellitesCategorySearchTab(this, category.localizedName, category.name));
                }
            }

            foreach (SearchTab tab in Tabs)
            {
                // Each tab loads here and calls back into this provider through GetObjects and
                // GetItem, so SolarScript and both caches must already be set.
                tab.Load();
            }

            SearchResults.NothingFoundItem = CreateFakeSearchItem(NOTHING_FOUND, isSelectable: false);

            // The search view also asks the online satellites search; picking "load more" keeps
            // the view open.
            LoadMoreItem = CreateFakeSearchItem(LOAD_MORE_SATELLITES);
            // Built with both flags on, then only selectability is turned off; NoMoreItem has both
            // flags off.
            LoadMoreItem.isSelectable = false;
            NoMoreItem = CreateFakeSearchItem(NO_MORE_SATELLITES, isSelectable: false);
            ExternalSearchSource = new SatellitesSearchSource(this);
            ExternalSearchSource.Found += HandleSatellitesFound;
        }

        /// <summary>
        /// Found satellites follow the text filter's own rows (once, and in place of "nothing
        /// found"), then the row that loads more or the one that tells there are no more. A failed
        /// search adds nothing.
        /// </summary>
        private void HandleSatellitesFound(IEnumerable<SearchItem> items)
        {
            // Satellite rows go into the first section of the results tab.
            List<SearchItem> rows = SearchResults[0].Items;
            // The load-more row is taken out first so it can be put back at the end, after the new
            // page.
            rows.Remove(LoadMoreItem);
            if (items != null)
            {
                if (items.Any())
                {
                    rows.Remove(SearchResults.NothingFoundItem);
                }
                // The tail row is chosen after each page: no-more once the catalogue reports that
                // searching has ended, otherwise load-more.
                foreach (SearchItem item in items.Concat(new[] { SatellitesCollection.IsSearchEnded() ? NoMoreItem : LoadMoreItem }))
                {
                    // Skips any row whose sky object is already listed, so a repeated satellite or
                    // an existing no-more row is not added twice. Every item here must be a
                    // SolarWalkSearchItem.
                    if (!rows.OfType<SolarWalkSearchItem>().Any(row => row.SkyObject == ((SolarWalkSearchItem)item).SkyObject))
                    {
                        rows.Add(item);
                    }
                }
            }
            if (SearchView != null)
            {
                SearchView.UpdateContent();
            }
        }

        /// <summary>
        /// Once premium access is on, this empties the store section of each solar-walk tab;
        /// without access it does nothing.
        /// </summary>
        public void UpdateStoreItems()
        {
            if (Unlocker.PremiumAccessEnabled != null && Unlocker.PremiumAccessEnabled())
            {
                foreach (SearchTab tab in Tabs)
                {
                    SolarWalkSearchTab solarWalkSearchTab = tab as SolarWalkSearchTab;

                    if (solarWalkSearchTab != null && solarWalkSearchTab.StoreSection != null)
                    {
                        solarWalkSearchTab.StoreSection.Clear();
                    }
                }
            }
        }

        public override IEnumerable<SearchItem> Items
        {
            get { return SearchItems.Values; }
        }

        public IEnumerable<SolarObject> GetObjects(SkyObjectType type)
        {
            switch (type)
            {
                case SkyObjectType.Planet:
                    return SolarScript.SunAndPlanets;
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                    // These types are read from the object map. Pluto is put first in the dwarf
                    // list.
                    List<SolarObject> result = Objects.Instance.map[type].Cast<SolarObject>().ToList();
                    if (type == SkyObjectType.Dwarf)
                    {
                        result.Insert(0, Objects.Instance.SolarObjectByTag("Pluto"));
                    }
                    return result;
            }

            return Enumerable.Empty<SolarObject>();
        }

        public IEnumerable<SolarObject> AllParentSolarObjects
        {
            get { return GetObjects(SkyObjectType.Planet).Concat(GetObjects(SkyObjectType.Dwarf)).Concat(GetObjects(SkyObjectType.Asteroid)).Concat(GetObjects(SkyObjectType.Comet)); }
        }

        public IEnumerable<SolarObject> GetMoons(SolarObject solarObject)
        {
            // The Sun lists no moons, and Pluto's list is just Charon, looked up by tag; other
            // bodies ask the solar script.
            if (solarObject.name == "Sun")
            {
                return Enumerable.Empty<SolarObject>();
            }

            if (solarObject.name == "Pluto")
            {
                List<SolarObject> result = new List<SolarObject>();
                result.Add(Objects.Instance.SolarObjectByTag("Charon"));
                return result;
            }

            return SolarScript.GetMoons(solarObject);
        }

        public SearchItem GetItem(SkyObject skyObject)
        {
            // Tab rows made this way use the indexed cache and leave the clock alone when picked.
            return GetItem(SearchItems, skyObject, SelectTime.Nothing);
        }

        public IEnumerable<SearchItem> GetMissionItems(SolarObject solarObject)
        {
            List<LinkedMission> missions = SolarScript.GetMissions(solarObject);
            List<SearchItem> result = new List<SearchItem>();

            for (int i = 0; i != missions.Count; i++)
            {
                result.Add(GetMissionItem(missions[i]));
            }

            // Sorted by display name with string.CompareTo, which uses the current culture, e.g.
            // "Apollo 11" before "Voyager 1".
            result.Sort((x, y) => x.displayName.CompareTo(y.displayName));

            return result;
        }

        private SearchItem GetMissionItem(LinkedMission linkedMission)
        {
            MissionSolarObject missionObj = linkedMission.Mission;
            SelectTime? selectTime = linkedMission.SelectTime;

            // Chooses the search row's time. Stationary missions keep the date inside their
            // stationary orbit, satellites keep it inside their satellite-math orbit, and other
            // missions leave the date alone.
            if (missionObj.IsStationaryMission)
            {
                selectTime = SelectTime.ExactOrNothing(missionObj.StationaryOrbit.startJD, missionObj.StationaryOrbit.finishJD);
            }
            else if (missionObj is SatelliteSolarObject)
            {
                SolarOrbit positionOrbit = null;

                // The loop keeps the last matching orbit, not the first.
                foreach (SolarOrbit orbit in missionObj.baseObject.orbits)
                {
                    if (orbit.bodyMath is SatelliteBodyMath)
                    {
                        positionOrbit = orbit;
                    }
                }

                selectTime = positionOrbit == null
                                 ? SelectTime.Nothing
                                 : SelectTime.ExactOrNothing(positionOrbit.startJD, positionOrbit.finishJD);
            }
            else if (missionObj.id == 199600801)
            {
                // For the mission with this id, the range runs from the start of its second orbit
                // to the end of its third-from-last; its orbit list must hold at least three
                // entries.
                selectTime = SelectTime.ExactOrNothing(missionObj.baseObject.orbits[1].startJD, missionObj.baseObject.orbits[missionObj.baseObject.orbits.Count - 3].finishJD);
            }
            else
            {
                selectTime = SelectTime.Nothing;
            }

            GetItem(SearchItems, linkedMission.Mission, selectTime.Value); // for the search item
            SearchItem result = GetItem(HierarchyItems, linkedMission.Mission, linkedMission.SelectTime); // for the hierarchy item (with statellites, it is different JD)

            // Only the hierarchy row is returned; the search row stays in the indexed cache.
            return result;
        }

        public IEnumerable<SearchItem> GetItems<T>(IEnumerable<T> skyObjects) where T : SkyObject
        {
            return skyObjects.Select(x => GetItem(x)).Cast<SearchItem>();
        }

        private SearchItem GetItem(Dictionary<TimedSkyObject, SearchItem> items, SkyObject skyObject, SelectTime time)
        {
            SearchItem result;
            // The key is id, type and time behaviour, so one body can own several rows, e.g. one
            // per date behaviour.
            TimedSkyObject key = new TimedSkyObject(skyObject, time);

            if (!items.TryGetValue(key, out result))
            {
                // New rows are accessible, selectable and searchable. Only the indexed cache adds
                // them to the search index, once, when they are created.
                result = new SolarWalkSearchItem(skyObject, true, true, time);
                result.isSearchable = true;
                items[key] = result;

                if (items == SearchItems)
                {
                    AddToSearchableItems(result);
                }
            }
            return result;
        }

        public SearchItem CreateFakeSearchItem(string name, string displayName = null, string comment = null, bool isSelectable = true)
        {
            SearchObjectGroup skyObject = new SearchObjectGroup(name, SkyObjectType.None);
            SolarWalkSearchItem item = new SolarWalkSearchItem(skyObject, isSelectable, isSelectable, SelectTime.Nothing);
            // Both texts are localization keys, and the name doubles as the title key when none is
            // given.
            item.displayName = displayName == null ? Localization.Localize(name) : Localization.Localize(displayName);
            item.comment = comment == null ? string.Empty : Localization.Localize(comment);

            // Fake rows are kept out of text matching twice over: their words are cleared and the
            // flag is off.
            item.searchTexts.Clear();
            item.isSearchable = false;

            return item;
        }

        /// <summary>
        /// Inherited from SearchProvider.
        /// </summary>
        public override bool SelectItem(SearchItem searchItem)
        {
            // The base class can refuse the row, and then nothing below runs.
            if (!base.SelectItem(searchItem))
            {
                return false;
            }

            if (searchItem.name == "STORE")
            {
                StoreSelected.Raise();

                return true;
            }

            // These rows only inform; choosing them does nothing.
            if (searchItem.name == NO_MORE_SATELLITES || searchItem.name == NOTHING_FOUND)
            {
                return true;
            }

            if (searchItem.name == LOAD_MORE_SATELLITES)
            {
                // Fetches the next page for the current query; the results arrive through
                // HandleSatellitesFound.
                ExternalSearchSource.StartSearching(SearchResults.query);

                return true;
            }

            // Any other row is taken to be a SolarWalkSearchItem. With no ItemSelected subscriber
            // nothing happens, even for locked objects.
            var skyObject = ((SolarWalkSearchItem)searchItem).SkyObject;
            if (skyObject != null && ItemSelected != null)
            {
                // A locked object sends the user to the store instead of being selected.
                if (skyObject.IsLocked() || FreeManager.IsObjectLocked(skyObject))
                {
                    StoreSelected.Raise();
                }
                else
                {
                    ItemSelected(((SolarWalkSearchItem)searchItem));
                }
            }

            return true;
        }

        //prefab
        public override string GetItemPrefabPath(int tabIndex, int section, int index)
        {
            return "Prefabs/Interface/SearchItem";
        }

        public override SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
        {
            SolarWalkSearchItem item = (SolarWalkSearchItem)searchItem;

            // The store row takes the offer colours while the offer is shown in search.
            if (searchItem.name == "STORE" && LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
            {
                return new SearchColorTags("LTOMainTitleColor", "LTOTextColor", "LTOMainTitleColor");
            }

            // Selectable rows of locked objects get the dark text colours.
            return item.isSelectable && item.SkyObject.IsLocked() ? new SearchColorTags("cellDarkTextColor", "cellDarkBottomTextColor") :
                                                                    new SearchColorTags("cellTextColor", "cellBottomTextColor");
        }

        //details
        public override ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
        {
            // Rows with children outside the results tab get the WithInfo detail if selectable,
            // and otherwise a separator; the dwarfs group row, for example, gets a separator.
            if (searchItem.HasChildren && searchTab != SearchResults)
            {
                return searchItem.isSelectable ? ListItemDetails.ItemDetailsType.WithInfo : ListItemDetails.ItemDetailsType.WithSeparator;
            }

            return ListItemDetails.ItemDetailsType.None;
        }

        //audio
        public override bool GetPlayClickOnItemAudio(int tabIndex, int section, int index)
        {
            return false;
        }

        public override Control GetCustomIcon(SearchItem searchItem)
        {
            if (searchItem.name == "STORE")
            {
                // Loads "StoreIcon" or "LTOIcon" depending on whether the offer is active, and
                // makes a new instance on every call.
                GameObject prefab = Resources.Load<GameObject>("Prefabs/Interface/Search/" + (!LimitedTimeOfferEngine.Instance.IsOfferActive ? "Store" : "LTO") + "Icon");

                GameObject go = (GameObject)GameObject.Instantiate(prefab);

                return go.GetComponent<Control>();
            }

            return base.GetCustomIcon(searchItem);
        }

        public override void AddToSearchableItems(SearchItem item)
        {
            SearchIndex.Instance.AddItem(item);
        }

        public override void FilterItems(string filterString, ref List<SearchItem> result)
        {
            // Text filtering goes through the shared index by substring instead of the base class.
            SearchIndex.Instance.FindExactSubsting(filterString, ref result);
        }
    }
}
