/*
 * Fills the stars tab, after the store section, with every star in the object map ordered by
 * magnitude, brightest first.
 */
using System.Linq;

using Evrerel.Sky;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class StarsSearchTab : SolarWalkSearchTab
	{

		public StarsSearchTab(SolarWalkSearchProvider provider)
			: base(provider, "STAR", true)
		{ }

		#region Load target sky objects

		protected override bool LoadImpl()
		{
            base.LoadImpl();

			AddItems(AddSection(), Objects.Instance.map[SkyObjectType.Star].OrderBy(x => ((Star)x).magnitude));

			return true;
		}
        #endregion
    }
}
