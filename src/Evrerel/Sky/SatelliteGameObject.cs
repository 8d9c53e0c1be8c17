/*
 * Drives one satellite's presence in the scene: it fades the satellite in and out, switches
 * between a small point sprite and a loaded 3D model, and draws a short motion trail.
 * UpdateVisibility is the entry point for each update. It computes alpha, toggles the object,
 * moves it to the satellite position, then calls UpdateSurface and UpdateTail in that order.
 * Finally it records the Julian date so the next call can tell whether time moved. Create must run
 * first, because it wires both surfaces to the satellite and allocates the trail buffer that
 * OnEnable and OnApplicationPause later refill.
 */
using UnityEngine;
using Evrerel.MathLib;
using System.Collections.Generic;

namespace Evrerel.Sky
{
    public class SatelliteGameObject : SkyGameObject
    {
        public SatelliteSolarObject satellite;

        /// <summary>
        /// This is the size of the trail ring buffer: tailPath holds slots 0 to 7, and tailStart is
        /// the slot written next.
        /// </summary>
        private int tailLength = 8;
        private Color spriteColor;
        private Color pointColor;
        private Color tailColor;
        private Color modelColor;
        private float alpha;
        private double lastJD;

        public SatelliteModelSurface model;
        public SatellitePointSurface point;
        public bool bought;

        public PlainLineMesh tail;
        private SortedDictionary<int, Vector3D> tailPath;
        private int tailStart = 0;
        /// <summary>
        /// This countdown is set to tailLength while the satellite is in view and decremented on
        /// each UpdateTail, so IsActive stays true for 8 more updates after the satellite leaves
        /// view.
        /// </summary>
        private int tailWasVisible = 0;

        public override SkyObject SkyObject
        {
            get { return satellite; }
        }

        public void Create(SatelliteSolarObject satellite)
        {
            this.satellite = satellite;
            name = satellite.tag;
            if (null != point)
            {
                point.Init(satellite, transform);
                point.gameObject.SetActive(true);
            }
            if (null != model)
            {
                model.Init(satellite, transform);
                model.gameObject.SetActive(false);
            }

            if (tailPath == null)
            {
                tailPath = new SortedDictionary<int, Vector3D>();
            }

            // Every slot starts at the current position, so the first trail drawn is collapsed to
            // a single point.
            for (int i = 0; i < tailLength; i++)
            {
                var pos = (Vector3D)satellite.position;
                tailPath[i] = pos;
            }
            // The point surface reports 8 px, which gives a 4 px trail.
            tail.lineWidth = 0.5f * point.PixelSize;
        }

        void OnEnable()
        {
            // This is skipped before Create has run. On re-enable, the fade restarts from 0 and
            // the stale trail is collapsed to the current position.
            if (tailPath != null && satellite != null)
            {
                alpha = 0;
                for (int i = 0; i < tailLength; i++)
                {
                    var pos = (Vector3D)satellite.position;
                    tailPath[i] = pos;
                }
            }
        }

        private void UpdateTail(bool selected, bool isVisible)
        {
            if (isVisible) 
            {
                tailWasVisible = tailLength;
            }

            // This overwrites the oldest slot with this update's position.
            tailPath[tailStart] = (Vector3D)transform.localPosition;
            bool isActive = IsActive;
            // The trail shows only for an untracked, active satellite while the time manager is
            // not in now mode and the Julian date has changed since the previous UpdateVisibility.
            bool enableTail = !selected && isActive && !TimeManager.Instance.NowMode && (lastJD != TimeManager.Instance.JD);
            if (enableTail)
            {
                if (!tail.gameObject.activeSelf)
                {
                    tail.gameObject.SetActive(true);
                    //При входе в режим плавно отображаем трассу
                    for (int i = 0; i < tailLength; i++)
                    {
                        tailPath[i] = (Vector3D)transform.localPosition;
                    }
                }

                // This passes the slot after the one just written, which holds the oldest
                // position; with tailStart 3, the order from oldest to newest is 4, 5, 6, 7, 0, 1,
                // 2, 3.
                tail.GenerateMesh(tailPath, (tailStart + 1) % tailLength, tailLength, satellite.position);
            }
            else
            {
                if (tail.gameObject.activeSelf)
                {
                    tail.gameObject.SetActive(false);
                }
            }

            tailStart++;
            tailStart %= tailLength;

            tailWasVisible--;
            if (tailWasVisible < 0)
            {
                tailWasVisible = 0;
            }
        }

        void UpdateSurface(bool isVisible)
        {
            // psPoint is always 8 from SatellitePointSurface, while psModel is the model's
            // projected size in pixels.
            float psPoint = point.PixelSize;
            float psModel = model.PixelSize;
            point.IsVisible = isVisible;
            model.IsVisible = isVisible;

            // True means the point is shown: this happens when the model would be smaller than
            // twice the point size, or when the satellite is not bought. For example, a model at
            // 12 px gives 16 > 12 and keeps the point, while at 20 px a bought satellite switches
            // to the model.
            bool changeState = psPoint * 2 > psModel || !bought;

            if (changeState) ChangeSurfaceState(false);

            // While the point is shown, the model is loaded in advance when the satellite is busy
            // and released when it is not.
            if (FeatureAvailability.SupportPreloadSelectedObject)
            {
                if (changeState)
                {
                    //Silently preload model
                    if (!model.IsReady && SkyCoreBase.IsBusy(satellite))
                    {
                        model.Load();
                    }
                    //Silently unload model
                    if (model.IsReady && !SkyCoreBase.IsBusy(satellite))
                    {
                        model.Unload();
                    }
                }
            }

            if (changeState == false && isVisible)
            {
                // A model that is not yet loaded starts loading, and the point stays up for this
                // update; ChangeSurfaceState(true) happens on a later call once IsReady is true.
                if (!model.IsReady)
                {
                    model.Load();
                    changeState = true;
                }
                else {
                    ChangeSurfaceState(true);
                }
            }

            // This reports the pixel size of the surface actually displayed;
            // SatellitePointSurface.UpdateScale reads it to size the point.
            satellite.PixelSize = !changeState ? psModel : psPoint;
        }

        void ChangeSurfaceState(bool state)
        {
            // When switching to the model, the current color and transform are pushed before the
            // model is activated, so its first visible frame uses current values.
            if (state)
            {
                if (model != null && !model.gameObject.activeSelf)
                {
                    point.gameObject.SetActive(!state);
                    model.UpdateColor(modelColor);
                    model.UpdateTransformation();
                    model.gameObject.SetActive(state);
                }
            }
            else
            {
                // When switching back to the point, the model is released unless the satellite is
                // busy; the else branch covers a hidden point with no model shown.
                if (model != null && model.gameObject.activeSelf)
                {
                    point.UpdateTransformation();
                    point.gameObject.SetActive(!state);
                    model.gameObject.SetActive(state);
                    if (!SkyCoreBase.IsBusy(satellite))
                    {
                        model.Unload();
                    }
                }
                else if (!point.gameObject.activeSelf)
                {
                    point.UpdateTransformation();
                    point.gameObject.SetActive(!state);
                }
            }
        }

        public void UpdateVisibility()
        {
            bool selected = (SkyCoreBase.Viewer.TrackedObject == satellite);
            bool active = IsActive;
            UpdateAlpha(selected, active);

            // When the shown-or-tracked condition disagrees with the current active state, the
            // object is set to IsActive rather than to that condition.
            if ((alpha > 0 || selected) != gameObject.activeSelf)
            {
                gameObject.SetActive(active);
            }
            
            //Early exit if gameObject not active
            if (!gameObject.activeSelf) return;

            transform.localPosition = satellite.position;

            bool visible = SkyCoreBase.Viewer.IsVisible(satellite);

            UpdateSurface(visible);

            UpdateTail(selected, visible);

            lastJD = TimeManager.Instance.JD;
        }

        private bool IsActive
        {
            // This is true while the satellite is in view or within the tailWasVisible grace
            // period, and only when IsValidTime also holds for its time window and speed.
            get { return (SkyCoreBase.Viewer.IsVisible(satellite) || (tailWasVisible > 0)) && satellite.IsValidTime; }
        }

        void UpdateAlpha(bool selected, bool activity)
        {
            Color color = pointColor;
            float infoFade = InfoState.infoFade;

            if (activity)
            {
                // The satellite fades in over 0.5 and out over 0.1 by stepping alpha with
                // Time.deltaTime. Cubing alpha gives an ease; for example, alpha 0.5 shows as
                // 0.125 before the infoFade factor is applied.
                if (!selected)
                {
                    //In
                    MathEx.go_to(ref alpha, 1, Time.deltaTime / 0.5f);
                    color.a = alpha * alpha * alpha * infoFade;
                }
                else {
                    // A tracked satellite skips the fade and follows infoFade directly.
                    alpha = infoFade;
                    color.a = alpha;
                }
            }
            else
            {
                //Out
                MathEx.go_to(ref alpha, 0, Time.deltaTime / 0.1f);
                color.a = alpha * alpha * alpha;
                
                color.a = color.a * infoFade;
            }

            // The trail takes the same alpha as the sprite, and the sprite of a tracked satellite
            // is then forced opaque.
            if (color != spriteColor)
            {
                spriteColor = color;
                var tc = tailColor;
                tc.a = color.a;
                tail.lineColor = tc;
                if (selected) {
                    spriteColor.a = 1;
                }
                point.UpdateColor(spriteColor);
            }
        }

        public void UpdateColors(Color pointColor, Color tailColor, Color modelColor)
        {
            this.pointColor = pointColor;
            this.tailColor = tailColor;
            this.modelColor = modelColor;

            if (null != model)
            {
                model.UpdateColor(modelColor);
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // On resume only, the fade restarts and the trail collapses to the current position,
            // so time that passed during the pause doesn't draw a long streak.
            if (!pauseStatus)
            {
                //Reset trajectory
                alpha = 0;
                for (int i = 0; i < tailLength; i++)
                {
                    tailPath[i] = (Vector3D)transform.localPosition;
                }
            }
        }
    }
}
