/*
 * Places on-screen text labels for sky objects every frame, choosing which objects get a label,
 * where it sits, whether it is hidden, and how it fades. Update first rebuilds the `want` table
 * (RefreshInScreenList). OnLayoutFromUpdate then projects each wanted object to the screen and
 * orders the captions by type priority (RecalculateCaptions), hides labels covered by planet disks
 * (HideCoveredCaptions), and hides labels overlapped by higher-ranked ones
 * (CalculateIntersections). PutCaptions positions the labels and fades them. The `want`, `sorted`
 * and `cachePosition` collections are shared state rebuilt in that order each frame, and caption
 * objects are pooled and reused rather than destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using TaggedSkyObject = Evrerel.SolarWalk.SkyViewerScript.TaggedSkyObject;

public class CaptionsScript : Control
{
    private SkyViewerScript skyViewer;

    /// <summary>
    /// Live captions keyed by object; every key is also put into `want` at the start of
    /// RefreshInScreenList, so later steps can index `want` for any caption.
    /// </summary>
    private Dictionary<SkyObject, Caption> captions = new Dictionary<SkyObject, Caption>();
    public Dictionary<SkyObject, Caption> Captions
    {
        get { return captions; }
    }
    /// <summary>
    /// Per-object label state for the current frame: -1 means no label, 0 means wanted, and values
    /// above intersectionLimit mean hidden (+5 per overlap, or intersectionLimit + 1 when covered).
    /// </summary>
    private Dictionary<SkyObject, int> want = new Dictionary<SkyObject, int>();
    private List<SkyObject> starObjects; // star objects sorted by magnitude 
    public Camera captionCamera;
    public Camera mainCamera;

    /// <summary>
    /// These four lists are indexed by `(int)SkyObjectType` and sized to 12 in Awake; a type not
    /// set there keeps a zero offset, null tags and priority 0.
    /// </summary>
    private List<Vector2>offsetFloat = new List<Vector2>();
    private List<string> colorTag = new List<string>();
    private List<string> sizeTag = new List<string>();
    /// <summary>
    /// Sort key for IsCloser; a lower number sorts earlier, and earlier captions win overlaps in
    /// CalculateIntersections.
    /// </summary>
    private List<int> priority = new List<int>();
    /// <summary>
    /// Threshold for `want` values; any value above it hides the caption in PutCaptions.
    /// </summary>
    private int intersectionLimit;
    private List<Caption> sorted = new List<Caption>();
    /// <summary>
    /// Released captions are appended here and taken from the front by getOrCreateCaption, so
    /// instances are reused instead of instantiated again.
    /// </summary>
    private LinkedList<Caption> captionsPool = new LinkedList<Caption>();
    private HashSet<SkyObject> activeStars; // visible stars
    /// <summary>
    /// Observer-relative positions computed this frame by CalculateCaptionFloat.
    /// RefreshInScreenList drops entries for existing captions first, so any value
    /// CalculateCaptionCenter reads was computed this frame.
    /// </summary>
    private Dictionary<SkyObject, Vector3D> cachePosition = new Dictionary<SkyObject, Vector3D>();
    /// <summary>
    /// When set, RefreshInScreenList logs each solar object as accepted or rejected, with its pixel
    /// size.
    /// </summary>
    public bool logObjects;
    private float refreshTime;

    public override void Awake()
    {
        base.Awake();

        // prepare all arrays with caption styles in advance
        int i;
        // Twelve slots per list so that casting any SkyObjectType used here to int is a valid
        // index.
        for (i = 0; i < 12; i++)
        {
            offsetFloat.Add(Vector2.zero);
            priority.Add(0);
            colorTag.Add(null);
            sizeTag.Add(null);
        }

        colorTag[(int)SkyObjectType.Constellation]  = "objectConstellationText";
        colorTag[(int)SkyObjectType.Star]           = "objectStarText";
        colorTag[(int)SkyObjectType.DSO]            = "objectDSOText";
        colorTag[(int)SkyObjectType.Moon]           = "objectPlanetText";
        colorTag[(int)SkyObjectType.Eclipse]        = "objectPlanetText";
        colorTag[(int)SkyObjectType.Sun]            = "objectPlanetText";
        colorTag[(int)SkyObjectType.Meteor]         = "objectMeteorText";
        colorTag[(int)SkyObjectType.Planet]         = "objectPlanetText";
        colorTag[(int)SkyObjectType.Satellite]      = "objectSatelliteText";
        colorTag[(int)SkyObjectType.Mission]        = "objectMissionText";

        sizeTag[(int)SkyObjectType.Constellation]   = "objectConstellationTextSize";
        sizeTag[(int)SkyObjectType.Star]            = "objectStarTextSize";
        sizeTag[(int)SkyObjectType.DSO]             = "objectDSOTextSize";
        sizeTag[(int)SkyObjectType.Moon]            = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Eclipse]         = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Sun]             = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Meteor]          = "objectMeteorTextSize";
        sizeTag[(int)SkyObjectType.Planet]          = "objectPlanetTextSize";
        sizeTag[(int)SkyObjectType.Satellite]       = "objectSatelliteTextSize";
        sizeTag[(int)SkyObjectType.Mission]         = "objectMissionTextSize";

        // Resulting order within `sorted`: planets, satellites and missions, Sun, Moon and
        // eclipses, stars, meteors, constellations, deep-sky objects.
        priority[(int)SkyObjectType.Constellation]  = 6;
        priority[(int)SkyObjectType.DSO]            = 7;
        priority[(int)SkyObjectType.Star]           = 4;
        priority[(int)SkyObjectType.Moon]           = 3;
        priority[(int)SkyObjectType.Eclipse]        = 3;
        priority[(int)SkyObjectType.Sun]            = 3;
        priority[(int)SkyObjectType.Meteor]         = 5;
        priority[(int)SkyObjectType.Planet]         = 1;
        priority[(int)SkyObjectType.Satellite]      = 2;
        priority[(int)SkyObjectType.Mission]        = 2;
    }

    private void Start()
    {
        skyViewer = SkyCore.skyViewer;
        // Copy of all stars sorted by ascending magnitude, so the brightest come first; the star
        // loop in RefreshInScreenList walks it in this order.
        starObjects = new List<SkyObject>(Objects.Instance.map[SkyObjectType.Star]);
        starObjects.Sort((SkyObject x, SkyObject y) =>
                         (int)Mathf.Sign((x as Star).magnitude - (y as Star).magnitude));
        activeStars = new HashSet<SkyObject>();
        float scale = skyViewer.Scale;
        // Fixed offsets grow with viewer scale and pixel density; with scale 0 and PixelScale 1 a
        // star's offset is (0,10), putting its label 10 px below the point, because
        // CalculateCaptionCenter subtracts the offset.
        float unit = (1.0f + scale) * PixelScale;
        offsetFloat[(int)SkyObjectType.Constellation] = Vector2.zero;
        offsetFloat[(int)SkyObjectType.Star]          = unitOffset * unit * 10;
        offsetFloat[(int)SkyObjectType.DSO]           = unitOffset * unit * 10;
        offsetFloat[(int)SkyObjectType.Moon]          = unitOffset * unit * 20;
        offsetFloat[(int)SkyObjectType.Eclipse]       = unitOffset * unit * 20;
        offsetFloat[(int)SkyObjectType.Sun]           = unitOffset * unit * 20;
        offsetFloat[(int)SkyObjectType.Meteor]        = unitOffset * unit * 20;
        offsetFloat[(int)SkyObjectType.Planet]        = unitOffset * unit * 25;
        offsetFloat[(int)SkyObjectType.Satellite]     = unitOffset * unit * 15;
    }

    /// <summary>
    /// Projects a camera-relative direction to pixels. Points at or behind the camera return
    /// Vector3.back (z = -1). Both axes are divided by `2*tan*z` and multiplied by screen height,
    /// so aspect is kept; for example, p = (0,0,5) lands at the screen centre.
    /// </summary>
    private Vector3 ScreenPointFloat(Vector3 obj, Quaternion inverseCamera, float tan, int screenWidth, int screenHeight) 
    {
       
        Vector3 p = inverseCamera * obj;
        if (p.z <= 0)
            return Vector3.back;
        float scale = 2f * tan * p.z;//FOV is different in landscape and portrait modes; tan is minimum of both
        if(scale <= 0)
            return Vector3.back;
        float fv_x = p.x / scale;
        float fv_y = p.y / scale;
        return new Vector3(fv_x * screenHeight + screenWidth / 2, fv_y * screenHeight + screenHeight / 2, 1);
    }

    /// <summary>
    /// Accepts an object only if its direction from the viewer lies within the cone whose cosine is
    /// `cos`, and caches that relative position for CalculateCaptionCenter.
    /// </summary>
    private bool CalculateCaptionFloat(SkyObject obj, Vector3 forward, float cos)
    {
        //world
        Vector3D observ = obj.position - skyViewer.Position;
        // skip object if the caption is outside FOV
        if (Vector3.Dot(((Vector3)observ).normalized, forward) < cos)
            return false;
        cachePosition[obj] = observ;
        return true;
    }

    /// <summary>
    /// Comparison used by the sort in RecalculateCaptions: type priority first, then a
    /// type-specific tiebreak, with a negative result meaning c1 comes first.
    /// </summary>
    private int IsCloser(Caption c1, Caption c2)
    {
        if (c1 == c2)
            return 0;
        SkyObject o1 = c1.captionedObject;
        SkyObject o2 = c2.captionedObject;
        if (o1 == o2)
            return 0;
        int p1 = priority[(int)o1.type];
        int p2 = priority[(int)o2.type];
        int result = 0;
        if (p1 != p2)
        {
            result = p1.CompareTo(p2);
        }
        else
        {
            // The switch goes on o1's type only; equal priority can still pair two types, such as
            // Satellite with Mission, which both take the distance branch.
            switch (o1.type)
            {
                case SkyObjectType.Star:
                    float magnitude = (o1 as Star).magnitude;
                    // A smaller magnitude sorts first, so the brighter star wins overlaps.
                    result = magnitude.CompareTo((o2 as Star).magnitude);
                    break;
                case SkyObjectType.Planet:
                    // If one planet is the common parent of the other, the parent sorts first; ids
                    // 91 and 92 have a fixed order after that.
                    var spclass = o1.GetCommonParent(o2);
                    if (spclass == o1)
                    {
                        result = -1;
                    }
                    else if (spclass == o2)
                    {
                        result = 1;
                    }
                    else if (o1.id == 91 && o2.id == 92)
                    {
                        result = -1;
                    }
                    else if (o1.id == 92 && o2.id == 91)
                    {
                        result = 1;
                    }
                    else
                    {
                        float z1 = c1.center.z;
                        float z2 = c2.center.z;
                        float maxZ = Math.Max(Math.Max(Math.Abs(z1), Math.Abs(z2)), 0.00001f);
                        // Depths whose relative difference is under 1e-4 count as equal; in that
                        // case the more opaque caption sorts first, which keeps the order stable
                        // while labels fade.
                        if (Math.Abs(z1 - z2) / maxZ < 0.0001)
                        {
                            result = c2.alpha.CompareTo(c1.alpha);
                        }
                        else
                        {
                            result = c1.center.z.CompareTo(c2.center.z);
                        }
                    }
                    break;
                case SkyObjectType.Constellation:
                    // Negated, so the brighter constellation sorts first.
                    result = -(o1 as Constellation).brightness.CompareTo((o2 as Constellation).brightness);
                    break;
                case SkyObjectType.Mission:
                    // The nearer mission or satellite, by squared distance from the viewer, sorts
                    // first.
                    result = (o1.position - SkyCore.skyViewer.Position).sqrMagnitude.CompareTo((o2.position - SkyCore.skyViewer.Position).sqrMagnitude);
                    break;
                case SkyObjectType.Satellite:
                    result = (o1.position - SkyCore.skyViewer.Position).sqrMagnitude.CompareTo((o2.position - SkyCore.skyViewer.Position).sqrMagnitude);
                    break;
                default:
                    result = c1.center.z.CompareTo(c2.center.z);
                    break;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Rebuilds `want` from scratch. Every existing caption starts at -1, and captions are then
    /// re-requested by type and visibility tests. Unwanted captions that have faded below 0.05
    /// alpha are returned to the pool.
    /// </summary>
    private void RefreshInScreenList()
    {
        var forward = (Vector3)skyViewer.Forward;
        var sfov = (float)skyViewer.UniversalCos;
        var tan = (float)skyViewer.Tan;

        int starActive = 0;
        
        want.Clear();
        activeStars.Clear();
        
        foreach (KeyValuePair<SkyObject, Caption> i in captions)
        {
            SkyObject obj = i.Key;
            want[obj] = -1;
            cachePosition.Remove(obj);
            // A star label that is still visible stays wanted and counts toward the five-star cap.
            // It does not go through CalculateCaptionFloat, so CalculateCaptionCenter recomputes
            // its position.
            if (obj.type == SkyObjectType.Star && i.Value.alpha > 0.05 && States.isCaptions && !States.isOrreryMode)
            {
                activeStars.Add(obj);
                want[obj] = 0;
                ++starActive;
            }
        }

        // With captions turned off nothing is re-requested, so every caption fades out and is then
        // recycled.
        if (States.isCaptions)
        {
            for (int i = 0; i < Objects.Instance.solarObjects.Count; ++i)
            {
                SolarObject so = Objects.Instance.solarObjects[i];
                var size = skyViewer.PixelSize(so);
                // A solar object needs more than 1 px on screen, must be selectable, must pass
                // both visibility checks and must lie inside the view cone.
                if ((size > 1f) && so.IsSelectable && skyViewer.GetFastVisibility(so) && skyViewer.IsVisible(so))
                {
                    if (logObjects)
                        Debug.Log("GOOD object: " + so.Title);
                    if (CalculateCaptionFloat(so, forward, sfov))
                    {
                        want[so] = 0;
                    }
                }
                else if (logObjects)
                {
                    Debug.Log("BAD object: " + so.Title + ", PixelSize = " + size);
                }
            }
            // Brightest stars are added until five star labels are active; stars already kept are
            // skipped, and none are added in orrery mode.
            for (int i = 0; i != starObjects.Count && starActive < 5 && !States.isOrreryMode; ++i)
            {
                var star = starObjects[i];
                if (!activeStars.Contains(star) && CalculateCaptionFloat(star, forward, sfov))
                {
                    ++starActive;
                    want[starObjects[i]] = 0;
                }
            }
            
            foreach (SatelliteSolarObject sat in Objects.Instance.satellitesObj)
            {
                if (skyViewer.IsVisible(sat) && CalculateCaptionFloat(sat, forward, sfov))
                    want[sat] = 0;
            }
			for (int i = Objects.Instance.missionObjects.Count, j = 0; j < i; j++) {
				MissionSolarObject mis = Objects.Instance.missionObjects [j];
				if (skyViewer.IsVisible (mis) && CalculateCaptionFloat (mis, forward, sfov))
					want [mis] = 0;
			}
            TaggedSkyObject taggedObject = SkyCore.skyViewer.FollowTaggedObject;
            SkyObject selectedObject = Evrerel.Sky.SkyCoreBase.SelectedObject;
            // When the viewer follows the selected object with the "base" tag, that object's label
            // is suppressed.
            if (taggedObject.GetObj() == selectedObject && taggedObject.GetTag() == "base" && want.ContainsKey(selectedObject)) 
            {
                want[selectedObject] = -1;
            }

        }

        // Removal is deferred to a second loop because `want` cannot be changed while it is being
        // enumerated; only labels at -1 that have mostly faded are released, and the rest keep
        // fading in PutCaptions.
        _toRemove.Clear();
        foreach (KeyValuePair<SkyObject, int> i in want)
        {
            SkyObject obj = i.Key;
            Caption c;
            if (i.Value == -1 && captions.TryGetValue(obj, out c) && c.alpha < 0.05)
            {
                captionsPool.AddLast(c);
                c.SetActive(false);
                c.captionedObject = null;
                _toRemove.Add(obj);
            }
        }
        for (int i = 0; i < _toRemove.Count; ++i)
        {
            captions.Remove(_toRemove[i]);
            want.Remove(_toRemove[i]);
        }
    }

    /// <summary>
    /// Finds a label's pixel centre and depth, shifted below the object. For solar, satellite and
    /// deep-sky objects the shift depends on disk size; other types use the fixed per-type offset.
    /// </summary>
    private Vector3 CalculateCaptionCenter(SkyObject obj, ref QuaternionD skyViewerRotation, ref double tan_half_fov)
    {
        var pxSize = -1.0f;
        Vector3 offset;
        if (obj is SolarObject || obj is SatelliteSolarObject || obj is DeepSpaceObject)
        {
            pxSize = skyViewer.PixelSize(obj);
        }
        if(pxSize != -1.0f)
        {
            var titleTextHeight = captionSizeYForPositioning * PixelScale;
            // With h = 12*PixelScale and PixelScale 1, a 6 px disk gives an offset of (6+12+0)/2 =
            // 9, an 18 px disk gives (18+12+6)/2 = 18, and a 30 px disk gives (30+12+12)/2 = 27.
            // The gap below the disk grows until it reaches one text height.
            offset = unitOffset * (pxSize + titleTextHeight + Mathf.Clamp01((pxSize - titleTextHeight)/titleTextHeight)*titleTextHeight)/2;
        }
        else
        {
            offset = offsetFloat[(int) obj.type];
        }
        Vector3D center;
        if (!cachePosition.TryGetValue(obj, out center))
            center = obj.position - skyViewer.Position;
        Vector3 screenPositionToRecalculate;
        // Missions and satellites use the fast projection, whose z is always 1; other objects get
        // a real depth, which IsCloser uses as a tiebreak.
        if (obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite)
        {
            screenPositionToRecalculate = (Vector3)FastWorldToScreenPoint(ref center, ref skyViewerRotation, tan_half_fov);
            
        }
        else
        {
            screenPositionToRecalculate = (Vector3) SlowWorldToScreenPoint(ref center, ref skyViewerRotation, tan_half_fov);
        }
        return screenPositionToRecalculate - offset;
    }

    /// <summary>
    /// Computes centres and edge fades for every entry in `want`, including those at -1 that are
    /// fading out, and then sorts them into `sorted`.
    /// </summary>
    private void RecalculateCaptions()
    {
        var skyViewerRotation = skyViewer.Rotation;
        var tan = skyViewer.Tan;

        sorted.Clear();

        foreach (var entry in want)
        {
            var obj = entry.Key;
            var center = CalculateCaptionCenter(obj, ref skyViewerRotation, ref tan);
            // calculate alpha from screen position
            var sw = Screen.width;
            var sh = Screen.height;
            var aw = CalculateAlphaFromScreenPosition(sw, center.x, Border.x);
            var ah = CalculateAlphaFromScreenPosition(sh, center.y, Border.y);
            var alpha = Mathf.Min(aw, ah);
            Caption caption = null;
            captions.TryGetValue(obj, out caption);
            // A caption is created only when the screen-edge fade is nonzero. Objects behind the
            // camera project to x near 0, so they get alpha 0 and no new caption.
            if (caption == null && alpha != 0)
            {
                captions[obj] = getOrCreateCaption(obj);
                caption = captions[obj];
            }
            
            if (caption != null)
            {
                caption.captionedObject = obj;
                caption.center = center;
                caption.screenPosAlphaMultiplier = alpha;
                sorted.Add(caption);
            }
        }
        // Counted before sorting; sorting does not change the count.
        sortedCount = sorted.Count;
        sorted.Sort((Caption x, Caption y) => IsCloser(x, y));
    }

    /// <summary>
    /// Takes a pooled caption or instantiates the prefab under this transform, inactive. It then
    /// reapplies the style tags for the new object's type.
    /// </summary>
    private Caption getOrCreateCaption(SkyObject obj)
    {
        Caption c = null;

        if (captionsPool.Count > 0)
        {
            c = captionsPool.First.Value;
            captionsPool.RemoveFirst();
        }
        else
        {
            c = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/CaptionText")).GetComponent<Caption>();
            c.transform.parent = transform;
            c.transform.position = Vector3.zero;
            c.gameObject.SetActive(false);
        }

        c.colorTag = colorTag[(int)obj.type];
        c.characterSizeTag = sizeTag[(int)obj.type];
        UIUtils.ChangeStyleRecursively(c.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        // Constellation names are upper-cased; alpha starts at 0 so that the label fades in
        // through PutCaptions.
        c.Text = obj.type == SkyObjectType.Constellation ? obj.ShortTitle.ToUpper() : obj.ShortTitle;
        c.alpha = 0;

        return c;
    }

    /// <summary>
    /// Returns false only when the selected object is a planet-type object at most 20 px across and
    /// the other is also planet-type. Even then, a moon whose parent at the current JD differs from
    /// the selected object's base gives true; the id pair 91 and 92 always gives false.
    /// </summary>
    private bool NotIntersectSelectedObject(SkyObject selectedObject, SkyObject otherObject)
    {
        if (selectedObject.type != SkyObjectType.Planet)
            return true;

        if (skyViewer.PixelSize(selectedObject as SolarObject) > 20)
            return true;

        if (otherObject.type != SkyObjectType.Planet)
            return true;

        if (selectedObject.id == 91 && otherObject.id == 92)
            return false;

        if ((otherObject as SolarObject).IsMoon && ((SolarObject)otherObject).baseObject.Parent(TimeManager.Instance.JD) != (selectedObject as SolarObject).baseObject)
            return true;

        return false;
    }

    public int sortedCount;

    /// <summary>
    /// Greedy overlap pass in sorted order. Each visible, still-shown caption adds 5 to every later
    /// caption whose box overlaps its own. A caption already pushed above the limit is skipped as a
    /// primary, so a hidden label does not hide others.
    /// </summary>
    private void CalculateIntersections()
    {
        for (int i = 0; i < sorted.Count; i++)
        {
            SkyObject objPrimary = sorted[i].captionedObject;
            Vector3 centerPrimary = sorted[i].center;
            int wantPrimary = want[objPrimary];
            if (sorted[i].alpha == 0 || wantPrimary == -1 || wantPrimary > intersectionLimit)
                continue;
            Vector2 halfAreaPrimary = sorted[i].HalfCaptionArea;
            for (int j = i + 1; j < sorted.Count; j++)
            {
                SkyObject objSecondary = sorted[j].captionedObject;
                Vector3 centerSecondary = sorted[j].center;
                int wantSecondary = want[objSecondary];
                if (wantSecondary == -1 || wantSecondary > intersectionLimit)
                    continue;
                Vector2 halfAreaSecondary = sorted[j].HalfCaptionArea;
                // Divided by PixelScale so the offset is in the same units as HalfCaptionArea. For
                // example, a diff of (3,8) overlaps when the half-heights sum to 10 and the
                // half-widths sum to at least 3.
                Vector3 diff = (centerPrimary - centerSecondary) / PixelScale;

                float yOffset = Mathf.Abs(Vector2.Dot(diff, unitOffset));
                if (yOffset > halfAreaPrimary.y + halfAreaSecondary.y)
                    continue;

                float xOffset = Mathf.Abs(Vector2.Dot(diff, orthUnitOffset));
                if (xOffset > halfAreaPrimary.x + halfAreaSecondary.x)
                    continue;

                wantSecondary += 5;
                want[objSecondary] = wantSecondary;
            }
        }
    }

    /// <summary>
    /// Hides labels whose object lies behind a planet disk, as seen from the viewer, or on the far
    /// side of a stationary followed object.
    /// </summary>
    private void HideCoveredCaptions()
    {
        hidingObjects.Clear();

        // collect planets that may hide captions
        for (int i = 0; i < Objects.Instance.solarObjects.Count; i++)
        {
            SolarObject so = Objects.Instance.solarObjects[i];
            var size = skyViewer.PixelSize(so);
            // Potential occluders are objects larger than their minimum allowed size that are
            // selectable or moons and visible; the followed object is added if it is over 1 px.
            if (size > so.MinAllowablePixelSize)
            {
                if (so.IsSelectable || so.IsMoon)
                {
                    if (skyViewer.IsVisible(so))
                    {
                        hidingObjects.Add(so);
                    }
                }
            }
        }

        // & add selected object
        var sel = SkyCore.skyViewer.FollowObject;
        if (!hidingObjects.Contains(sel) && skyViewer.PixelSize(sel) > 1)
        {
            hidingObjects.Add(sel);
        }

        bool isSelectedObjectStationarSolarObject =
            (sel.IsStationarSolarObject(TimeManager.Instance.JD) && skyViewer.PixelSize(sel) > 1);

        Vector3 selectedObjectUpAxis = Vector3.up;
        if (isSelectedObjectStationarSolarObject)
        {
            selectedObjectUpAxis = ((Quaternion) sel.GetLocalRotation(TimeManager.Instance.JD))*Vector3.up;
        }

        // for each caption
        for (int i = 0; i < sorted.Count; i++)
        {
            SkyObject o = sorted[i].captionedObject;
            if (want[o] > intersectionLimit || want[o] == -1)
                continue;

            Vector3D observ = o.position - skyViewer.Position;
            double ploSq = observ.sqrMagnitude;

            for (int j = 0; j < hidingObjects.Count; j++)
            {
                SkyObject h = hidingObjects[j];
                // Occluders in the opposite hemisphere from the object cannot lie on the line of
                // sight.
                bool oppositeSide = Vector3D.Dot(observ, h.position - skyViewer.Position) < 0;
                if (!oppositeSide)
                {
                    Vector3D tr = skyViewer.Position - h.position;
                    double tlSq = tr.sqrMagnitude;
                    if (tlSq > ploSq || o.id == h.id)
                        continue;
                    double r = skyViewer.SurfaceRadius(h);
                    r *= r;
                    Vector3D cross = Vector3D.Cross(observ, tr);
                    // `d` is the squared distance from the occluder's centre to the sight line.
                    // Example: object at (10,0,0) and occluder at (5,1,0) with radius 2 give d =
                    // 100/100 = 1 < 4, so the label is hidden. The `r >= tlSq` test skips an
                    // occluder that encloses the viewer.
                    double d = cross.sqrMagnitude / ploSq;
                    if (d >= r || r >= tlSq)
                        continue;
                    want[o] = intersectionLimit + 1;
                }
            }
            // hide if selectedObject is stationar and caption is on "shadow" side
            if (isSelectedObjectStationarSolarObject && want[o] <= intersectionLimit && want[o] != -1)
            {
                // A dot product below 0.02 means the object's normalized world position is below
                // the plane normal to the followed object's up axis, or within about 1.15° above
                // it.
                var dotSelectedObject = Vector3.Dot((Vector3)o.position.normalized, selectedObjectUpAxis);
                if (dotSelectedObject < 0.02f)
                {
                    want[o] = intersectionLimit + 1;
                }
            }
        }
    }

    /// <summary>
    /// Moves each label to its centre and sets its fade target: 0 when hidden, unwanted or
    /// off-screen, otherwise the screen-edge multiplier. Captions behind the camera drop to alpha 0
    /// at once.
    /// </summary>
    private void PutCaptions()
    {
        Quaternion zero = Quaternion.Euler(0, 0, 0);
        for (int i = 0; i < sorted.Count; i++)
        {
            Caption caption = sorted[i];
            SkyObject obj = caption.captionedObject;
            var pos = caption.center;
            int wanted = want[obj];
            Vector2 thisContent = caption.DesignSize;
            // BorderMin is in design units: the centre divided by PixelScale, minus half the
            // design size.
            caption.BorderMin = new Vector2(pos.x, pos.y)/PixelScale - (thisContent/2);
            // The local position is relative to the screen centre, because the labels are children
            // of this transform.
            caption.transform.localPosition = pos - new Vector3(Screen.width, Screen.height, 0)/2;
            // Activation uses the alpha from the previous step, so a caption stays active during
            // the frame its fade reaches zero.
            caption.SetActive(caption.alpha > 0);
            caption.transform.localRotation = zero;
            if (pos.z < 0)
            {
                caption.alpha = 0;
            }
            else // in screen
            {
                float alpha = 1;

                if (wanted > intersectionLimit || wanted == -1)
                    alpha = 0;
                float width = Mathf.Abs(Vector2.Dot(thisContent, orthUnitOffset))*PixelScale/2;
                float height = Mathf.Abs(Vector2.Dot(thisContent, unitOffset))*PixelScale/2;
                // A box entirely outside the bordered screen rectangle marks the object unwanted;
                // RefreshInScreenList rebuilds `want` next frame anyway.
                if (pos.x + width < leftTop.x
                    || pos.x - width >= rightBottom.x
                    || pos.y + height < leftTop.y
                    || pos.y - height >= rightBottom.y)
                {
                    want[obj] = -1;
                    wanted = -1;
                }
                if (alpha != 0)
                {
                    alpha *= caption.screenPosAlphaMultiplier;
                }
                // Alpha is passed by reference to MathEx.go_to with a step of 2*Time.deltaTime, so
                // the fade speed depends on frame time; once alpha reaches 0 the object is marked
                // unwanted.
                MathEx.go_to(ref caption.alpha, alpha, 2 * Time.deltaTime);
                if (caption.alpha == 0)
                    want[obj] = -1;
            }
        }
    }
    
    /// <summary>
    /// The order of calls matters: the centres and sort must exist before occlusion and overlap
    /// run, and PutCaptions reads the final `want` values.
    /// </summary>
    public void OnLayoutFromUpdate()
    {
        leftTop = Border * PixelScale;
        rightBottom = new Vector2(Screen.width, Screen.height) - leftTop;
        RecalculateCaptions();
        HideCoveredCaptions();
        CalculateIntersections();
        PutCaptions();
    }

    /// <summary>
    /// Labels are shifted along -unitOffset, which is downward because screen y points up;
    /// orthUnitOffset is the horizontal axis used for box widths.
    /// </summary>
    Vector2 unitOffset = new Vector2(0, 1);
    Vector2 orthUnitOffset = new Vector2(-1, 0);
    /// <summary>
    /// Margin in design units; it is multiplied by PixelScale for the pixel rectangle and for the
    /// edge fades.
    /// </summary>
    Vector2 Border = new Vector2(12, 12);
    Vector2 leftTop = Vector2.zero;
    Vector2 rightBottom = Vector2.zero;

    /// <summary>
    /// Design-unit text height used to size the gap between a disk and its label.
    /// </summary>
    private float captionSizeYForPositioning = 12;
    
    /// <summary>
    /// Fade along one axis. With size 1000, border 12 and PixelScale 1, alpha is 1 within 200 px of
    /// the centre and 0 at 488 px or more. At 294 px it is 1 - 94/188 = 0.5.
    /// </summary>
    private float CalculateAlphaFromScreenPosition(float screenSize, float coord, float border)
    {
        var safeZone = 0.2f;
        float distanceToCenter = Mathf.Abs(coord - screenSize/2);
        float alpha = 1;
        if (distanceToCenter >= (screenSize/2 - border*PixelScale))
        {
            alpha = 0;
        }
        else
        { 
            float safeZoneBorder = screenSize*safeZone;
            if (distanceToCenter > safeZoneBorder)
            {
                float width = safeZoneBorder - border*PixelScale;
                float distance = distanceToCenter - safeZoneBorder;
                alpha = 1 - distance/width;
            }
        }
        return alpha;
    }

    /// <summary>
    /// Rotates the world vector by the camera quaternion, expanded into components. izAB is the
    /// forward depth, and nonpositive depth returns Vector3D.back. Both axes are scaled by half the
    /// screen height, so tan_half_fov_rad is the vertical half-angle. For example, fv_x/tan = 1 on
    /// a 1920x1080 screen gives x = 540 + 960 = 1500.
    /// </summary>
    public static Vector3D FastWorldToScreenPoint(ref Vector3D world, ref QuaternionD cameraRotation, double tan_half_fov_rad)
    {
        double qx = cameraRotation.x;
        double qy = cameraRotation.y;
        double qz = cameraRotation.z;
        double qw = cameraRotation.w;
        double wx = world.x;
        double wy = world.y;
        double wz = world.z;
        // this is 100% correct only for captionCamera, but is used also for mainCamera, because FOV differences can not be noticed
        double wix = qx * wx + qy * wy + qz * wz;
        double wiy = qw * wx - qy * wz + qz * wy;
        double wiz = qw * wy - qz * wx + qx * wz;
        double wiw = qw * wz - qx * wy + qy * wx;
        double izAB = wix * qz + wiw * qw + wiy * qy - wiz * qx;
        if (izAB <= 0)
        {
            return Vector3D.back;
        }
        else
        {
            double izA = wix * qx + wiy * qw + wiz * qz - wiw * qy;
            double izB = wix * qy + wiz * qw + wiw * qx - wiy * qz;
            double fv_x = izA / izAB; // field of view x in range[-1, 1] in screen space
            double fv_y = izB / izAB; // field of view y in range[-1, 1] in screen space
            float screenHeight = Screen.height;
            float screenWidth = Screen.width;
            return new Vector3D(fv_x / tan_half_fov_rad * screenHeight / 2.0f + screenWidth / 2.0f, fv_y / tan_half_fov_rad * screenHeight / 2.0f + screenHeight / 2.0f, 1);
        }
    }

    /// <summary>
    /// Same projection as FastWorldToScreenPoint, but z carries a depth. That depth is converted
    /// from the main camera's clip range into the caption camera's, so both cameras must be
    /// assigned.
    /// </summary>
    public Vector3D SlowWorldToScreenPoint(ref Vector3D world, ref QuaternionD cameraRotation, double tan_half_fov_rad)
    {
        double qx = cameraRotation.x;
        double qy = cameraRotation.y;
        double qz = cameraRotation.z;
        double qw = cameraRotation.w;
        double wx = world.x;
        double wy = world.y;
        double wz = world.z;
        // this is 100% correct only for captionCamera, but is used also for mainCamera
        // because FOV differences can not be noticed
        double wix = qx * wx + qy * wy + qz * wz;
        double wiy = qw * wx - qy * wz + qz * wy;
        double wiz = qw * wy - qz * wx + qx * wz;
        double wiw = qw * wz - qx * wy + qy * wx;
        double izAB = wix * qz + wiw * qw + wiy * qy - wiz * qx;
        if (izAB <= 0)
        {
            return Vector3D.back;
        }
        double izA = wix * qx + wiy * qw + wiz * qz - wiw * qy;
        double izB = wix * qy + wiz * qw + wiw * qx - wiy * qz;
        double fv_x = izA / izAB; // field of view x in range[-1, 1] in screen space
        double fv_y = izB / izAB; // field of view y in range[-1, 1] in screen space
        var screenHeight = (float)Screen.height;
        var screenWidth = (float)Screen.width;
        // convert fov to z coordinates and screen space
        double mainCameraClipRange = ((double)mainCamera.nearClipPlane + mainCamera.farClipPlane);
        double mainCameraClipDelta = (double)mainCamera.farClipPlane - mainCamera.nearClipPlane;
        double captionCameraClipRange = ((double)captionCamera.nearClipPlane + captionCamera.farClipPlane);
        double captionCameraClipDelta = (double)captionCamera.farClipPlane - captionCamera.nearClipPlane;

        // OpenGL-style normalized depth for the main camera: -1 at the near plane and 1 at the far
        // plane, for a forward distance izAB.
        double depth = (mainCameraClipRange + 2.0 * mainCamera.nearClipPlane * mainCamera.farClipPlane / (-izAB)) / mainCameraClipDelta;
        // Maps that normalized value linearly onto the caption camera's clip range: -1 becomes
        // near, 1 becomes far, and 0 becomes their midpoint.
        depth = (captionCameraClipRange + captionCameraClipDelta * depth) / 2;
        return new Vector3D(fv_x / tan_half_fov_rad * screenHeight / 2.0f + screenWidth / 2.0f, fv_y / tan_half_fov_rad * screenHeight / 2.0f + screenHeight / 2.0f, depth);
    }

    /// <summary>
    /// Reused scratch lists, cleared at the start of each use, so no new lists are allocated per
    /// frame.
    /// </summary>
    List<SkyObject> _toRemove = new List<SkyObject>();
    List<SkyObject> hidingObjects = new List<SkyObject>();

    /// <summary>
    /// RefreshInScreenList must run before layout so that `want` covers every caption; each
    /// caption's own Layout is driven from here.
    /// </summary>
    private void Update()
    {
        RefreshInScreenList();
        OnLayoutFromUpdate();
        foreach (var o in captions.Values)
        {
            o.Layout(null);
        }
    }

    /// <summary>
    /// Empty on purpose, because caption layout is driven from Update.
    /// </summary>
    public override void Layout(Control parent)
    {
        // nothing
    }
}
