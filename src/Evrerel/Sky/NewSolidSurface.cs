/*
 * A solid surface with rim lighting and eclipse shadows. Init builds a 1×64 lighting lookup
 * texture from a gradient; once a mesh level loads, that texture and the Power, Density and
 * RimColor values go into the shared material, and the body's loading-complete event is raised.
 * WriteShadows works out the umbra and penumbra a shadowing body casts when lit by a light body
 * and writes them into the given materials. OnWillRenderObject measures how large the body appears
 * and raises the body's will-render event, which other surfaces use.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class NewSolidSurface : SolidSurface
    {
        public float Power = 3;
        public float Density = 10;
        public Color RimColor;

        public Gradient lightingColor = new Gradient();
        public Gradient shadowColor = new Gradient();

        private Texture2D shadowLut;
        private Texture2D lightingLut;
        /// <summary>
        /// A single instance is filled and reused on every render callback, so handlers get the
        /// same object each time.
        /// </summary>
        private BaseBody.WillRenderInfo info = new BaseBody.WillRenderInfo();

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            RegenerateLightingLut();
        }

        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);
            var m = meshRenderer.sharedMaterial;
            m.SetTexture("_LightingLut", lightingLut);
            m.SetFloat("_Power", Power);
            m.SetFloat("_Density", Density);
            m.SetColor("_RimColor", RimColor);
            // Raised only after the material has its lookup texture and parameters.
            baseBody.RaiseMainSurfaceLoadingComplete(lod, this);
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            var m = meshRenderer.sharedMaterial;
            var c = mainColor;
            c.a = c.a * opacity;
            m.SetColor("_Color", c);
        }

        protected void RegenerateLightingLut()
        {
            // Нам нужна текстура 1xN
            // Пересоздаем её если она плохая
            if (lightingLut == null || lightingLut.width != 1 || lightingLut.height != 64)
            {
                Helper.Destroy(lightingLut);
                lightingLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);
            }

            // Row i samples the gradient at i/64, so rows run from 0 to 63/64 and the gradient's
            // end at 1 is never sampled.
            for (int i = 0; i < lightingLut.height; ++i)
            {
                var n = (float)i / lightingLut.height;
                lightingLut.SetPixel(0, i, lightingColor.Evaluate(n));
            }

            // Clamped so lookups past either end take the edge texel instead of wrapping.
            lightingLut.wrapMode = TextureWrapMode.Clamp;
            lightingLut.Apply();
        }

        protected void RegenerateShadowLut()
        {
            // Нам нужна текстура 1xN
            // Пересоздаем её если она плохая
            if (shadowLut == null || shadowLut.width != 1 || shadowLut.height != 64)
            {
                Helper.Destroy(shadowLut);
                shadowLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);
            }

            for (int i = 0; i < shadowLut.height; ++i)
            {
                var n = (float)i / shadowLut.height;
                var c = shadowColor.Evaluate(n);
                shadowLut.SetPixel(0, i, c);
            }
            // The top row is forced to white, replacing the gradient sample at 63/64.
            shadowLut.SetPixel(0, shadowLut.height - 1, Color.white);

            shadowLut.wrapMode = TextureWrapMode.Clamp;
            shadowLut.Apply();
        }

        public void WriteShadows(SolarObject shadowObject, SolarObject lightObject, params Material [] materials)
        {
            var sunRadius = (float)lightObject.baseObject.Radius;
            var objROudius = (float)baseBody.bodyObject.Radius;
            var posObj = (pos: (Vector3)baseBody.bodyObject.Position, radi: objROudius);
            var posSun = (pos: (Vector3)lightObject.position, radi: sunRadius);
            var posOwner = (pos: (Vector3)shadowObject.position, radi: (float)shadowObject.baseObject.Radius);

            var dO2S = Vector3.Distance(posSun.pos, posOwner.pos);
            var dE2O = Vector3.Distance(posObj.pos, posOwner.pos);

            // Falls back to the shadowing body's radius when the two radii are equal and the cone
            // angle is zero.
            float conuSize = posOwner.radi;

            // Half-angle of the cone tangent to both the light and the shadowing body, from the
            // radius difference over their distance.
            var angle = Mathf.Asin((posSun.radi - posOwner.radi) / dO2S);
            if (angle != 0)
            {
                var lenght = (posOwner.radi / angle);
                // R/angle approximates the distance to the cone's tip; e.g. R = 1, angle 0.01
                // gives 100, and with this body's near side 60 away the size is |100 - 60| ×
                // tan(0.01) ≈ 0.4.
                conuSize = Mathf.Abs(lenght - (dE2O - posObj.radi)) * Mathf.Tan(angle);
            }

            // Unit vector from the light to the shadowing body, the direction of the shadow axis.
            var n = (posOwner.pos - posSun.pos) / dO2S;
            // проекция нормали затеняющего тела
            var op = posOwner.pos + (posSun.pos - posOwner.pos) * posOwner.radi / (posSun.radi + posOwner.radi);
            var alfaPRad = Mathf.Asin(posOwner.radi / Vector3.Distance(op, posOwner.pos));
            // Penumbra radius: the shadowing body's radius grown by tan(alfaPRad) per unit of
            // distance to this body.
            var a2 = posOwner.radi + dE2O * Mathf.Tan(alfaPRad);

            var d2 = Mathf.Cos(alfaPRad) * Vector3.Distance(op, posObj.pos);
            // Point on the shadow axis at d2 from the crossing point, written as the shadow
            // plane's origin.
            var projEarthCenter = op + n * d2;

            // The shadow is written only when this body is farther from the light than the
            // shadowing body; otherwise SHADOW_1 is turned off on every given material.
            if (Vector3.Distance(posSun.pos, posObj.pos) > Vector3.Distance(posSun.pos, posOwner.pos))
            {
                var name = "_Shadow1";
                for (int i = 0; i < materials.Length; ++i)
                {
                    var m = materials[i];
                    if (m == null)
                    {
                        continue;
                    }
                    m.SetTexture(name + "Texture", shadowLut);
                    m.SetVector(name + "SP", projEarthCenter);
                    m.SetVector(name + "SPNormal", -n);
                    m.SetFloat(name + "SPDistance", d2);
                    m.SetFloat(name + "ShadowSize", a2);
                    // The penumbra band is the penumbra radius minus the umbra size, and the two K
                    // values are 0.5 over each size.
                    m.SetFloat(name + "PenumbraSize", a2 - conuSize);
                    m.SetFloat(name + "UmbraK", 0.5f / conuSize);
                    m.SetFloat(name + "PenumbraK", 0.5f / (a2 - conuSize));
                    m.SetVector("_ShadowSRPos", posObj.pos);
                    m.EnableKeyword("SHADOW_1");
                }
            }
            else
            {
                for (int i = 0; i < materials.Length; ++i)
                {
                    var m = materials[i];
                    if (m == null)
                    {
                        continue;
                    }
                    m.DisableKeyword("SHADOW_1");
                }
            }
        }

        protected virtual void OnWillRenderObject()
        {
            var c = Camera.current;
            // Nothing is raised when no camera is rendering or no solar object is set.
            if (c == null || solarObject == null)
            {
                return;
            }

            // Camera position in local space, so distance is measured in the body's own units.
            var cameraPos = transform.InverseTransformPoint(c.transform.position);
            var dist = cameraPos.magnitude;
            float cameraTan = Mathf.Tan(c.fieldOfView / 2f * Mathf.Deg2Rad);
            var armaSize = 1 / dist;
            // Apparent size is 1/dist over tan(fov/2); e.g. dist 100 and a 60° field of view give
            // 0.01 / 0.577 ≈ 0.0173, just above the halo's 0.015 threshold.
            var screenSize = armaSize / cameraTan;
            info.cameraId = c.GetInstanceID();
            info.localCameraPosition = cameraPos;
            info.worldCameraPosition = c.transform.position;
            info.localDistance = dist;
            info.cameraTan = cameraTan;
            info.verticalScreenSize = screenSize;
            baseBody.RaiseMainSurfaceWillRender(info);
        }
    }
}
