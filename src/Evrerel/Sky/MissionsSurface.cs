/*
 * A geometry-less surface that registers itself with SkyCoreBase when enabled and unregisters when
 * disabled; it is always ready and has no transformation to update.
 */
using UnityEngine;
using Evrerel.SolarWalk;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class MissionsSurface : BaseSurface
	{
        public override void OnEnableSurface()
		{
            SkyCoreBase.SurfaceEnabled(this);
		}

        public override void OnDisableSurface( )
		{
            SkyCoreBase.SurfaceDisabled(this);
		}


        protected override void UpdateTransformation()
        {

        }

        public override bool IsReady
        {
            get { return true; }
        }
    }
}
