/*
 * Shows one selected star either as a small point or as a full StarBody model, switching by
 * projected size. Init binds the object to a star, creating the model once from a prefab and
 * reusing it afterwards. UpdateVisibility runs each frame: it updates the fade value, places the
 * object at star.position and lets UpdateSurface choose between point and model.
 * ChangeSurfaceState toggles the two and loads or unloads model resources, keeping them while
 * SkyCoreBase reports the star busy.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
    public class StarGameObject : SkyGameObject
    {
        public Star star;
        float alpha;
        public StarBody model;
        public StarPoint point;

        public override SkyObject SkyObject { get { return star; } }

        /// <summary>
        /// The prefab depends on SupportHIEarth, and a missing prefab returns null. The new body is
        /// parented to this object and starts inactive until ChangeSurfaceState shows it.
        /// </summary>
        private StarBody CreateBody(string name)
        {
            string bodyName =
                FeatureAvailability.SupportHIEarth ? "Prefabs/Solar/Star" : "Prefabs/Solar/StarLow";
            GameObject go = Resources.Load(bodyName) as GameObject;
            if (!go)
                return null;
            GameObject obj = Instantiate(go);
            StarBody body = obj.GetComponent<StarBody>();
            body.Init(star, transform, transparentSorter);
            body.gameObject.SetActive(false);
            return body;
        }

        public void Init(Star star)
        {
            // A null star empties and hides the slot; SolarWalkStarsScript uses this for slots
            // that hold no star.
            if (star == null)
            {
                this.star = null;
                name = "empty";
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            this.star = star;
            name = star.Title;
            if (model == null)
            {
                // The model is created only once, and sounds are created only at that point; later
                // calls re-initialise the same body.
                model = CreateBody(star.name);
                model.LoadResources();
                Object.FindObjectOfType<SpaceSoundLoader>().CreateSoundsForObject(this, "Star");
            }
            else {
                
                model.Init(star, transform, transparentSorter);
                model.gameObject.SetActive(false);
            }
            if(point != null)
            {
                point.Init(star, transform);
                point.gameObject.SetActive(true);
            }
        }

        private void UpdateSurface(bool isVisible)
        {
            float pointSize = point.PixelSize;
            float starSize = SkyCore.skyViewer.PixelSize(star);
            point.IsVisible = isVisible;
            model.IsVisible = isVisible;
            // StarPoint.PixelSize is 8, so the model is used only when the star covers at least 16
            // pixels: 10 pixels gives the point, 20 gives the model.
            bool isPoint = pointSize * 2 > starSize;

            if (isPoint)
            {
                ChangeSurfaceState(false);
            }

            // While the star is shown as a point, preloading keeps model resources loaded only as
            // long as the star is busy.
            if (FeatureAvailability.SupportPreloadSelectedObject)
            {
                if (isPoint)
                {
                    if (!model.IsReady && SkyCoreBase.IsBusy(star))
                    {
                        model.LoadResources();
                    }
                    if (model.IsReady && !SkyCoreBase.IsBusy(star))
                    {
                        model.UnloadResources();
                    }
                }
            }
            if (!isPoint)
            {
                if (isVisible)
                {
                    // Resources that aren't ready are requested, and the point stays shown until a
                    // later frame finds the model ready.
                    if (!model.IsReady)
                    {
                        model.LoadResources();
                        isPoint = true;
                    }
                    else
                    {
                        ChangeSurfaceState(true);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a real change, so transformation updates and unloads don't repeat every
        /// frame.
        /// </summary>
        private void ChangeSurfaceState(bool state)
        {
            if (state)
            {
                if (model != null && !model.gameObject.activeSelf)
                {
                    point.gameObject.SetActive(!state);
                    // The transformation is refreshed before activation so the model does not
                    // appear with a stale scale or rotation.
                    model.UpdateTransformation();
                    model.gameObject.SetActive(state);
                }
            }
            else
            {
                if (model != null && model.gameObject.activeSelf)
                {
                    point.gameObject.SetActive(!state);
                    model.gameObject.SetActive(state);
                    if (!SkyCoreBase.IsBusy(star))
                    {
                        model.UnloadResources();
                    }
                }
                else if (!point.gameObject.activeSelf)
                {
                    point.gameObject.SetActive(!state);
                }
            }
        }

        public void UpdateVisibility()
        {
            // The tracked star counts as visible even at zero fade.
            bool selected = SkyCoreBase.Viewer.TrackedObject == star;
            bool activity = IsActive;
            UpdateAlpha(selected, activity);
            bool visible = alpha > 0 || selected;
            if (visible != gameObject.activeSelf)
            {
                gameObject.SetActive(activity);
            }
            if (!gameObject.activeSelf) return;
            // star.position is the zero-relative position set by
            // SolarWalkStarsScript.UpdateStarsPositions.
            transform.localPosition = star.position;
            bool isVisible = SkyCoreBase.Viewer.IsVisible(star);
            UpdateSurface(isVisible);
        }

        private bool IsActive
        {
            get
            {
                return gameObject.activeSelf;
            }
        }

        /// <summary>
        /// The alpha field eases toward 1 while the object is active, at a rate of Time.deltaTime /
        /// 0.5, and toward 0 while it is inactive, at Time.deltaTime / 0.1. A selected star takes
        /// infoFade directly.
        /// </summary>
        private void UpdateAlpha(bool selected, bool activity)
        {
            float alpha;
            float infoFade = InfoState.infoFade;
            if (activity)
            {
                if (!selected)
                {
                    MathEx.go_to(ref this.alpha, 1, Time.deltaTime / 0.5f);
                    alpha = this.alpha * this.alpha * this.alpha * infoFade;
                }
                else
                {
                    this.alpha = infoFade;
                    alpha = this.alpha;
                }
            }
            else
            {
                MathEx.go_to(ref this.alpha, 0, Time.deltaTime / 0.1f);
                alpha = this.alpha * this.alpha * this.alpha;
                alpha *= infoFade;
            }
        }

        public void UpdateColors(Color pointColor, Color tailColor, Color modelColor)
        {
        }
    }
}
