/*
 * Manages a sky body's set of surface components in a Unity scene. Init stores the SolarObject and
 * IBodyProvider, creates the SurfaceActionQueue and instantiates the main surfaces. Each Update
 * then advances the opacity animation, rebuilds the body matrix through the provider and pushes it
 * to every surface. Setting SurfaceMode resolves the required surface names from SurfaceLoader,
 * queues open and close actions, and flags the queue so Update launches it once every surface is
 * ready; finished actions come back through SurfaceActionFinished. Opacity, main colour and fade
 * colour are held on the body and copied to each surface, including surfaces added later. Init
 * relies on mainSurfaceNames, which Awake fills from surfaceNames when it is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel
{
    namespace Sky
    {
        public abstract class BaseBody : MonoBehaviour, TransparentSorter.ISortHelperObject
        {
            /// <summary>
            /// Carries per-camera data to eventMainSurfaceWillRender handlers. Every field starts
            /// at zero, so a handler sees zero for anything the raiser leaves unset.
            /// </summary>
            public class WillRenderInfo {
                public int cameraId = 0;
                public float verticalScreenSize = 0;
                public Vector3 localCameraPosition = Vector3.zero;
                public Vector3 worldCameraPosition = Vector3.zero;
                public float localDistance = 0;
                public float cameraTan = 0;
            }

            public event Action<WillRenderInfo> eventMainSurfaceWillRender;
            public event Action<int, BaseSurface> eventMainSurfaceLoadingComplete;
            public event Action<TransparentSorter.TransparentOrderInfo> eventTransparentSort;

            /// <summary>
            /// Public so other objects can fire this body's event. The null check skips the call
            /// when nothing is subscribed.
            /// </summary>
            public void RaiseMainSurfaceWillRender(WillRenderInfo info)
            {
                if (eventMainSurfaceWillRender != null)
                {
                    eventMainSurfaceWillRender(info);
                }
            }

            public void RaiseMainSurfaceLoadingComplete(int lod, BaseSurface s) {
                if (eventMainSurfaceLoadingComplete != null) {
                    eventMainSurfaceLoadingComplete(lod, s);
                }
            }

            /// <summary>
            /// Forwards a TransparentSorter order result to eventTransparentSort subscribers and
            /// does nothing when none are attached.
            /// </summary>
            public void OnTransparentSort(TransparentSorter.TransparentOrderInfo info)
            {
                if (eventTransparentSort != null)
                {
                    eventTransparentSort(info);
                }
            }


            // header fields
            public SolarObject solarObject = null;
            /// <summary>
            /// Supplies the matrix, rotation, scale and LOD for this body. UpdateTransformation and
            /// LODNumber dereference it, so Init must set it before the first Update.
            /// </summary>
            public IBodyProvider bodyObject = null;
            /// <summary>
            /// surfaceNames is the full set of names. mainSurfaceNames is the set Init creates, and
            /// Awake falls back to surfaceNames when it is left empty.
            /// </summary>
            public string[] surfaceNames;
            public string[] mainSurfaceNames;
            /// <summary>
            /// Created in Init and handed this body. SurfaceMode and the non-immediate
            /// Enable/DisableSurface calls enqueue into it, so they need Init to have run.
            /// </summary>
            SurfaceActionQueue actionQueue;
            public bool transparentSort = false;
            TransparentSorter transparentSorter;


            // class fields and properties
            protected Matrix4x4 mvp1 = Matrix4x4.identity;
            protected bool _isVisible = false;
            /// <summary>
            /// The dictionary and the list hold the same BaseSurface instances, one for lookup by
            /// name and one for ordered per-frame loops. AddSurface and RemoveSurface keep the two
            /// in step.
            /// </summary>
            protected Dictionary<string, BaseSurface> surfaces = new Dictionary<string, BaseSurface>();
            protected List<BaseSurface> surfacesList = new List<BaseSurface>();

            /// <summary>
            /// Drives the fades that OpacityState starts. While it is processing, Update copies its
            /// value into opacity each frame.
            /// </summary>
            AnimatedFloat animatedOpacity = new AnimatedFloat();
            float _opacity = 1;
            protected Color _mainColor;

            bool _baseModeOn = false;
            /// <summary>
            /// Set by SurfaceMode and cleared by Update once the queue has been launched.
            /// </summary>
            bool queueWaitsToLaunch = false;


            // class event signalling over a special static event
            public static Action<BaseBody, string> OnSurfaceChanged = null;


            /// <summary>
            /// Order matters here. ColorModeChanged runs before AddSurface so each new surface
            /// receives the resolved _mainColor. The final opacity = 1 reaches the surfaces only if
            /// _opacity held a different value.
            /// </summary>
            public virtual void Init(SolarObject solarObject, IBodyProvider bodyObject, TransparentSorter sorter = null)
            {
                this.solarObject = solarObject;
                this.bodyObject = bodyObject;
                this.transparentSorter = sorter;
                ColorModeChanged();
                // Guarded so that a repeated Init keeps the existing queue and its pending
                // actions.
                if (actionQueue == null)
                {
                    actionQueue = new SurfaceActionQueue(this);
                }

                // add main surfaces by default
                foreach (string name in mainSurfaceNames)
                {
                    // Main surfaces are created active. A duplicate name reuses the existing
                    // instance and initialises it again.
                    AddSurface(name, true);
                }
                opacity = 1;
            }

            protected virtual void Start()
            {
            }


            protected virtual void Awake()
            {
                // init if not done already
                if (mainSurfaceNames == null || mainSurfaceNames.Length == 0) {
                    // Gives IsMainSurface, Init and SurfaceMode a list to work with when no main
                    // names were set.
                    mainSurfaceNames = surfaceNames;
                }
                // Subscribes to a static event. OnDestroy removes the handler so the event stops
                // calling into a destroyed body.
                VisualState.OnStyleChanged += ColorModeChanged;
            }



            public void UpdateSolarObject(SolarObject solarObj) {
                solarObject = solarObj;
            }

            protected virtual void Update()
            {
                // The opacity setter pushes the animated value to the surfaces only when that
                // value actually changes.
                if (animatedOpacity.Processing)
                {
                    opacity = animatedOpacity.Update(Time.deltaTime);
                }

                UpdateTransformation();

                // if new queue to launch then launch it
                if (queueWaitsToLaunch && IsReady)
                {
                    // The launch is deferred. SurfaceMode only fills the queue, and launching
                    // waits until every surface, including ones it just created, reports IsReady.
                    actionQueue.Launch();
                    queueWaitsToLaunch = false;
                }
            }

            /// <summary>
            /// UpdateScale runs first, so the provider sees this frame's transform scale while
            /// building mvp1. The same matrix then goes to every surface in list order.
            /// </summary>
            public virtual void UpdateTransformation()
            {
                UpdateScale();

                bodyObject.CalculateMatrix(ref mvp1, transform);

                int n = surfacesList.Count;
                for (int i = 0; i < n; ++i)
                {
                    BaseSurface surf = surfacesList[i];
                    surf.UpdateTransformation(mvp1);
                }
            }

            public virtual void UpdateFadeColor(Color color)
            {
                foreach (BaseSurface surf in surfacesList)
                {
                    surf.UpdateFadeColor(color);
                }
            }

            public virtual bool EnabledFadeColor
            {
                get
                {
                    // Computes an AND over all surfaces, which is true only if every surface has
                    // fade colour enabled. With no surfaces it returns true.
                    bool val = true;
                    int n = surfacesList.Count;
                    for (int i = 0; i < n; ++i)
                    {
                        BaseSurface surf = surfacesList[i];
                        val &= surf.EnabledFadeColor;
                    }
                    return val;
                }
                set
                {
                    int n = surfacesList.Count;
                    for (int i = 0; i < n; ++i)
                    {
                        BaseSurface surf = surfacesList[i];
                        surf.EnabledFadeColor = value;
                    }
                }
            }

            protected virtual void OnEnable()
            {
                // solarObject stays null until Init, and UpdateTransformation needs the provider
                // that Init sets at the same time.
                if (solarObject != null)
                {
                    UpdateTransformation();
                }
                if (transparentSort && transparentSorter != null)
                {
                    // Registers with the sorter only when transparentSort is on. OnDisable, by
                    // contrast, removes the body whenever a sorter exists.
                    transparentSorter.AddObject(this, "OnTransparentSorted");
                }
            }

            protected virtual void OnDisable()
            {
                if (transparentSorter != null)
                {
                    transparentSorter.RemoveObject(this);
                }
            }


            /// <summary>
            /// Writes m1 only when SkyCoreBase.ProjectionHighQuality is set; otherwise m1 keeps its
            /// previous contents. shift1 is the gap between the object's double-precision position
            /// and the Unity transform position, and the viewer position is moved by -shift1 +
            /// shift. For example, with the object at (10,0,0), the transform at (9,0,0) and a zero
            /// shift, the viewer is offset by (-1,0,0). The near and far planes come from the
            /// object at the current JD.
            /// </summary>
            public static void CalculateMatrix(ref Matrix4x4 m1, SolarObject obj, Transform tr, Vector3D shift, bool withNeighbors = true) {
                if (SkyCoreBase.ProjectionHighQuality)
                {
                    Vector3D shift1 = obj.position - (Vector3D)tr.position;

                    double localNear, localFar;
                    obj.GetLocalNearFar(TimeManager.Instance.JD, SkyCoreBase.Viewer, out localNear, out localFar, withNeighbors);

                    Matrix4x4 rot = tr.localToWorldMatrix;
                    SkyCoreBase.UpdateMatrix(ref m1, SkyCoreBase.Viewer.Position - shift1 + shift, rot, localNear, localFar);
                }
            }


            /// <summary>
            /// Hook for subclasses. The default leaves the transform scale untouched.
            /// </summary>
            protected virtual void UpdateScale() {
            }

            public virtual void UnloadResources()
            {
                int n = surfacesList.Count;
                for (int i = 0; i < n; ++i)
                {
                    BaseSurface surf = surfacesList[i];
                    surf.UnloadResources();
                }
            }

            public virtual void LoadResources()
            {
                int n = surfacesList.Count;
                for (int i = 0; i < n; ++i)
                {
                    BaseSurface surf = surfacesList[i];
                    surf.LoadResources();
                }
            }

            /// <summary>
            /// Returns false at the first surface that is not ready. With no surfaces it returns
            /// true, so a pending queue can launch at once.
            /// </summary>
            public virtual bool IsReady
            {
                get
                {
                    int n = surfacesList.Count;
                    for (int i = 0; i < n; ++i)
                    {
                        BaseSurface surf = surfacesList[i];
                        bool flag = surf.IsReady;
                        if (flag == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            public virtual bool IsVisible {
                get { return _isVisible; }
                set { _isVisible = value; }
            }

            public virtual bool OpacityState {
                // Convert.ToBoolean treats any nonzero float as true, so a fade that is still
                // under way reads as true.
                get { return Convert.ToBoolean(animatedOpacity.Current); }
                set { 
                    float val = value ? 1 : 0;
                    // While a fade runs, only its target changes and the current progress is kept.
                    // Otherwise a new fade starts from the current opacity, with a duration of
                    // 0.05 while InfoState.IsAnimating and 0.5 otherwise.
                    if (animatedOpacity.Processing) {
                        // just change target
                        animatedOpacity.target = val;
                    } else {
                        animatedOpacity.StartAnimation(val, opacity, Curve.NonLinear, InfoState.IsAnimating ? 0.05f : 0.5f);
                    }
                }
            }

            public float opacity {
                get { return _opacity; }
                set {
                    // The change check avoids touching every surface each frame when the value
                    // stays the same.
                    if (_opacity != value)
                    {
                        _opacity = value;
                        foreach (BaseSurface surf in surfacesList)
                        {
                            surf.opacity = _opacity;
                        }
                    }
                }
            }
            
            /// <summary>
            /// Runs at Init and on every style change, passing objectColorDefault as the second key
            /// to GetColorByKey.
            /// </summary>
            protected virtual void ColorModeChanged()
            {
                _mainColor = VisualState.GetColorByKey(GetColorName(), "objectColorDefault");
                foreach (BaseSurface surf in surfacesList)
                {
                    surf.mainColor = _mainColor;
                }
            }

            /// <summary>
            /// All satellites share one key. Other bodies use objectColor followed by the object
            /// name, so a body named Mars gives objectColorMars.
            /// </summary>
            string GetColorName()
            {
                SkyObjectType type = solarObject.type;
                switch (type)
                {
                    case SkyObjectType.Satellite: 
                        return "objectSatelliteSprite";
                    default: break;
                }
                return "objectColor"+solarObject.name;
            }

            void OnDestroy() {
                VisualState.OnStyleChanged -= ColorModeChanged;
            }


            public bool HasSurface(string surfaceName)
            {
                // Also returns false when the name maps to a null entry.
                return surfaces.ContainsKey(surfaceName) && surfaces[surfaceName] != null;
            }

            public BaseSurface GetSurface(string surfaceName)
            {
                if (!surfaces.ContainsKey(surfaceName))
                {
                    return null;
                }
                return surfaces[surfaceName];
            }

            public bool SurfaceEnabled(string surfaceName)
            {
                // The dictionary indexer throws for an unknown name, so check HasSurface first.
                return surfaces[surfaceName].gameObject.activeSelf;
            }

            public bool IsMainSurface(string surfaceName)
            {
                // Interior counts as a main surface even when it is not listed.
                return mainSurfaceNames.Contains(surfaceName) || surfaceName == "Interior";
            }
            

            // Add surface to the surface list
            public void AddSurface(string surfaceName, bool active)
            {
                // The prefab is instantiated only the first time a name is seen; later calls reuse
                // that instance. Either way the object is re-parented, its local transform reset,
                // its active state set, and Init run again with the current colour and opacity.
                GameObject obj;
                if (!surfaces.ContainsKey(surfaceName))
                {
                    var prefab = SurfaceLoader.Instance.GetSurfacePrefab(surfaceName);
                    obj = (GameObject)GameObject.Instantiate(prefab);
                    surfacesList.Add(obj.GetComponent<BaseSurface>());
                    surfaces[surfaceName] = obj.GetComponent<BaseSurface>();
                } else {
                    obj = surfaces[surfaceName].gameObject;
                }

                // init common transformation
                obj.transform.parent = transform;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;
                obj.transform.localRotation = Quaternion.identity;
                obj.SetActive(active);

                BaseSurface surf = obj.GetComponent<BaseSurface>(); 
                surf.Init(this);
                surf.mainColor = _mainColor;
                surf.opacity = opacity;
            }

            public void RemoveSurface(string surfaceName)
            {
                // Throws for an unknown name. The GameObject is destroyed only after both
                // collections have dropped the surface.
                BaseSurface surfaceToRemove = surfaces[surfaceName];
                surfacesList.Remove(surfaceToRemove);
                surfaces.Remove(surfaceName);
                Destroy(surfaceToRemove.gameObject);
            }

            /// <summary>
            /// A missing surface is first created inactive. The immediate path launches it at once
            /// and bypasses the queue; otherwise an open action waits in the queue.
            /// </summary>
            public void EnableSurface(string surfaceName, bool immediate)
            {
                if (!HasSurface(surfaceName)) {
                    AddSurface(surfaceName, false);
                }

                if (immediate)
                {
                    surfaces[surfaceName].Launch(true);
                    return;
                }
                SurfaceAction surfAction = new SurfaceAction(surfaceName, true);
                actionQueue.Enqueue(surfAction);
            }

            public void DisableSurface(string surfaceName, bool immediate)
            {
                // Unknown names are ignored rather than created.
                if (!HasSurface(surfaceName)) {
                    return;
                }

                if (immediate)
                {
                    surfaces[surfaceName].Launch(false);
                    return;
                }
                SurfaceAction surfAction = new SurfaceAction(surfaceName, false);
                actionQueue.Enqueue(surfAction);
            }


            /// <summary>
            /// Write-only. An empty string turns on base mode, and an unknown mode falls back to
            /// BaseMode. The placeholder Main expands to all mainSurfaceNames, except in
            /// InteriorMode, where it becomes the first main surface plus any whose name contains
            /// Atmo or Ring. For example, [Globe, Atmo, Ring2, Clouds] in InteriorMode yields
            /// Globe, Atmo, Ring2.
            /// </summary>
            public string SurfaceMode
            {
                set
                {
                    Debug.Log("Turn Mode " + value + " for " + solarObject.name);
                    actionQueue.UpdatePriority();

                    string mode = value;
                    _baseModeOn = (mode == string.Empty);
                    if (!SurfaceLoader.Instance.surfaceModes.ContainsKey(mode))
                    {
                        mode = "BaseMode";
                    }
                    List<string> requierd = SurfaceLoader.Instance.surfaceModes[mode];

                    List<string> requierdMain = new List<string>();
                    for (int i = 0; i < requierd.Count; ++i)
                    {
                        if (requierd[i] == "Main")
                        {
                            if (mode == "InteriorMode")
                            {
                                requierdMain.Add(mainSurfaceNames[0]); // add only first
                                // add atmo, ring in interior
                                foreach (string name in mainSurfaceNames)
                                {
                                    if (name.Contains("Atmo") || name.Contains("Ring"))
                                    {
                                        requierdMain.Add(name);
                                    }
                                }
                            }
                            else {
                                foreach (string name in mainSurfaceNames)
                                {
                                    requierdMain.Add(name);
                                }
                            }
                        }
                        else
                        {
                            requierdMain.Add(requierd[i]);
                        }
                    }
                    requierd = requierdMain;

                    // Every existing surface that is not required gets a queued close action. The
                    // required ones are then queued to open, and any that are missing are created
                    // inactive.
                    foreach (string surfaceName in surfaces.Keys)
                    {
                        if (!requierd.Contains(surfaceName))
                        {
                            DisableSurface(surfaceName, false);
                        }
                    }

					foreach (string surfaceName in requierd)
					{
						EnableSurface(surfaceName, false);
					}
					actionQueue.Optimize(0);
					queueWaitsToLaunch = true;
                }
            }

            /// <summary>
            /// Reports a finished SurfaceAction. The static OnSurfaceChanged fires for each one. In
            /// base mode a finished close also destroys the surface, so a later request builds it
            /// again from the prefab.
            /// </summary>
            public void SurfaceActionFinished(SurfaceAction surfaceAction)
            {
                if (surfaceAction == null)
                {
                    Debug.LogError("SurfaceActionFinished ERROR: surface action is NULL");
                    return;
                }

                if (OnSurfaceChanged != null)
                {
                    OnSurfaceChanged(this, surfaceAction.SurfaceName);
                }

                // remove all surfaces for base mode
                if (_baseModeOn && !surfaceAction.Open)
                {
                    RemoveSurface(surfaceAction.SurfaceName);
                }
            }

            public virtual int LODNumber() {
                return bodyObject.LODNumber();
            }

            /// <summary>
            /// These explicit interface members map the sorter's needs onto the MonoBehaviour's own
            /// isActiveAndEnabled and transform.
            /// </summary>
            bool TransparentSorter.ISortHelperObject.isActiveAndEnabled
            {
                get
                {
                    return isActiveAndEnabled;
                }
            }

            Transform TransparentSorter.ISortHelperObject.transform
            {
                get
                {
                    return transform;
                }
            }
        }
    }
}
