/*
 * Base for solar-walk tabs. It keeps the provider, adds a store section before any other section,
 * and turns sky objects into the provider's cached rows.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SolarWalkSearchTab : SearchTab
    {
        public SolarWalkSearchTab(SolarWalkSearchProvider provider, string title, bool isSearchable = false)
            : base(title, isSearchable)
        {
            Provider = provider;
        }

        protected override bool LoadImpl()
        {
            // Subclasses call this first so that the store section is their first section.
            StoreSection = AddSection();
            return true;
        }

        public SolarWalkSearchProvider Provider { get; private set; }
        public SearchSection StoreSection { get; private set; }

        protected void AddItems<T>(SearchSection section, IEnumerable<T> skyObjects) where T : SkyObject
        {
            section.AddItems(Provider.GetItems(skyObjects));
        }
    }
}
