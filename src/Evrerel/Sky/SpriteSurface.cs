/*
 * Refreshes a sprite's material every frame. Its scale is MinAllowablePixelSize over the screen
 * height, so 4 pixels on a 1080-pixel screen gives about 0.0037, and its alpha is opacity times
 * external alpha. The surface is always ready, and its render queue is 2000 plus ten per sort
 * position, with no offset.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public class SpriteSurface : BaseSurface
    {
        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }

        void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }
        }
        void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventTransparentSort -= OnTransparentSorted;
            }
        }

        void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            meshRenderer.material.renderQueue = 2000 + (info.order * 10);
        }

        protected override void UpdateMaterial()
        {
            float scale = solarObject.MinAllowablePixelSize;
            meshRenderer.material.SetFloat("_Scale", scale / Screen.height);
            Color col = mainColor;
            col.a *= opacity * solarObject.ExternalAlpha;
            meshRenderer.material.SetColor("_Color", col);
        }
        public override bool IsReady { get { return true; } }
    }
}
