/*
 * Body that scales its transform uniformly to the provider's SurfaceRadius, writing the scale only
 * when _scaleCached reports a new value.
 */
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel
{
    namespace Sky
    {
        public class PointBody : BaseBody
        {
            /// <summary>
            /// The cache is keyed on the provider and a fixed 0, and converts SurfaceRadius to
            /// float.
            /// </summary>
            Cache<IBodyProvider, int, float> _scaleCached = new Cache<IBodyProvider, int, float>((x,_) => (float)x.SurfaceRadius);

            protected override void UpdateScale() {
                if (_scaleCached.IsNew(bodyObject, 0))
                {
                    transform.localScale = Vector3.one * _scaleCached.CachedData(bodyObject, 0);
                }
            }
        }
    }
}
