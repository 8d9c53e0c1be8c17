/*
 * Turns a ring to face away from the light and stretches its shadow texture by how steeply light
 * strikes the ring plane. Its alpha fades in and out over animationTime on Show and Hide.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class RingSurface : SolidSurface
    {
        public float animationTime = 0.35f;

        AnimatedFloat anim = new AnimatedFloat();

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            anim.StartAnimation(1.0f, 1.0f, Curve.NonLinear, 0.0f);
        }
        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);

        }


        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            transform.rotation = baseBody.bodyObject.Rotation;
            Vector3 lp = baseBody.bodyObject.LightPosition;
            Vector3 ln = transform.InverseTransformPoint(lp);
            // The light position is taken in this transform's frame while it holds the body's
            // rotation. Adding 180° to its yaw faces the ring away from the light, and
            // localRotation then keeps that yaw alone.
            float angle = Mathf.Atan2(ln.x, ln.z) * Mathf.Rad2Deg + 180;
            // This is the tangent of the light's elevation above the ring plane, times 1.5,
            // floored at 0.1. Light at 45° gives 1.5; light almost in the plane gives 0.1.
            float ratio = Mathf.Max(0.1f,(Mathf.Abs(ln.y) / Mathf.Sqrt(ln.z * ln.z + ln.x * ln.x)) * 1.5f);
            transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
            meshRenderer.sharedMaterial.SetTextureScale("_ShadowTex", new Vector2(1.0f, ratio));
           
            if (anim.Processing)
            {
                Color c = meshRenderer.sharedMaterial.color;
                c.a *= anim.Update(Time.deltaTime);
                meshRenderer.sharedMaterial.color = c;
            }
        }

        protected override void Show()
        {
            if (gameObject.activeSelf && !anim.Processing)
            {
                OnShowDone();
                return;
            } 
            
            
            // OnShowDone fires before the fade starts. Clearing OnFinish stops a pending Hide
            // callback from deactivating the object during the fade.
            OnShowDone();
            gameObject.SetActive(true);
            anim.StartAnimation(1.0f, anim.Current, Curve.NonLinear, animationTime);
            anim.OnFinish = null;
            UpdateTransformation();
        }
        protected override void Hide()
        {
            if (!gameObject.activeSelf && !anim.Processing)
            {
                OnHideDone();
                return;
            }
            // Hide invokes VisibilityChangeFinished at once, and the object is deactivated only
            // when the fade out ends.
            if (VisibilityChangeFinished != null)
            {
                VisibilityChangeFinished();
            }
            anim.StartAnimation(0.0f, anim.Current, Curve.NonLinear, animationTime);
            anim.OnFinish = () =>
            {
                gameObject.SetActive(false);
            };
        }

        
    }


}
