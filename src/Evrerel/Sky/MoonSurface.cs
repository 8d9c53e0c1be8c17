/*
 * A solid surface that also builds the shadow lookup texture at init and, outside orrery mode,
 * writes the shadow the earth casts from the sun into its material on every update.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class MoonSurface : NewSolidSurface
    {
        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            RegenerateShadowLut();
        }
        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            if (!SolarWalk.States.isOrreryMode)
			{
                WriteShadows(Objects.earth, Objects.sun, meshRenderer.sharedMaterial);
			}
        }
    }
}
