/*
 * Body that sets its local rotation and uniform scale from the provider each frame before the base
 * matrix update, and reloads surface resources on every frame in which IsVisible is true.
 */
using UnityEngine;

namespace Evrerel
{
    namespace Sky
    {
        public class SolarBody : BaseBody {
            protected override void Update()
            {
                base.Update();
                // if body not visible, return
                if (!IsVisible) { return; }

                // LoadResources forwards to every surface on each visible frame.
                LoadResources();
            }

            protected override void UpdateScale() {
                transform.localScale = Vector3.one * (float)bodyObject.SurfaceRadius;
            }

            public override void UpdateTransformation()
            {
                // Rotation is set before base.UpdateTransformation so the matrix built there uses
                // this frame's orientation.
                transform.localRotation = (Quaternion)bodyObject.Rotation;

                base.UpdateTransformation();
            }
        }
    }
}
