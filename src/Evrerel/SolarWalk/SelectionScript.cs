/*
 * Tracks the selected sky object, the one selected before it and a history stack, and turns screen
 * clicks into selections. Click tests caption rectangles first; if no caption is hit it searches
 * solar, mission and satellite objects, then stars, comparing on-screen distance and depth. Locked
 * objects raise StoreSelected instead of being selected. Every change goes through
 * SetSelectedObject, which updates the previous object and history, plays a sound for the object's
 * category and invokes UpdateSelection. Awake creates the history stack, so the history methods
 * need it to have run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel;

namespace Evrerel.SolarWalk
{
	public class SelectionScript : MonoBehaviour, ISelection
	{
		#region Fields
		/// <summary>
		/// Invoked after each selection change, and also when the same object is assigned again.
		/// </summary>
		public Action UpdateSelection;

		public event Action StoreSelected;

		public Camera observerCamera;
		public Camera starCamera;
		public Camera hudCamera;
		public SkyViewerScript skyViewer;
		public SolarScript solarScript;
		public SolarWalkStarsScript starsScript;
		public CaptionsScript captionsScript;

		/// <summary>
		/// Distance is the screen distance from the click to the object's edge, 0 when the click
		/// lands inside it; Depth is the squared world distance from the viewer, used to prefer
		/// nearer objects.
		/// </summary>
		private class SearchSelectionObject
		{
			public SkyObject Obj;
			public float Distance;
			public float Depth;

			public SearchSelectionObject(SkyObject obj, float distance = 0f, float depth = 0f)
			{
				Obj = obj;
				Distance = distance;
				Depth = depth;
			}
		}

		private Stack<SearchSelectionObject> _selectionHistory;
		private SearchSelectionObject _selected;
		private SkyObject _previousSelected;
		private SelectionScript _selection;
		private Vector2 _lonLat;
		public SelectTime? targetSelectTime;
		#endregion

		public void CleanHistory()
		{
			_selectionHistory.Clear();
		}

		/// <summary>
		/// Pops without pushing the current object, so repeated calls walk back down the stack.
		/// </summary>
		public void SelectPrevious()
		{
			if (_selectionHistory.Count > 0)
			{
				SetSelectedObject(_selectionHistory.Pop(), false);
			}
		}

		/// <summary>
		/// Re-applies the current selection, replaying its sound and the UpdateSelection callback
		/// without touching history.
		/// </summary>
		public void SelectCurrent()
		{
			if (_selected != null)
			{
				SetSelectedObject(_selected, false);
			}
		}

		public SkyObject PreviousSelectedObject
		{
			get
			{
				return _previousSelected;
			}
			set
			{
				_previousSelected = value;
			}
		}

		public SkyObject PreviousInHistory
		{
			get
			{
				if (_selectionHistory.Count > 0)
				{
					var pop = _selectionHistory.Peek();
					if (pop != null)
					{
						return pop.Obj;
					}
				}

				return null;
			}
		}

		public SkyObject SelectedObject
		{
			get
			{
			    return _selected != null ? _selected.Obj : null;
			}
			set
			{
			    // Assigning the current object again only fires UpdateSelection; no sound and no
			    // history entry.
			    if (value == SelectedObject)
			    {
			        if (UpdateSelection != null)
			        {
			            UpdateSelection();
			        }

			        return;
			    }

				if (value == null)
				{
					SetSelectedObject(null, false);
					return;
				}
			    // A selection made through the property starts with zero distance and depth and is
			    // added to history.
			    SetSelectedObject(new SearchSelectionObject(value), true);
			}
		}

		public SkyObjectType SelectedObjectType
		{
			get
			{
			    return _selected != null && _selected.Obj != null ? _selected.Obj.type : SkyObjectType.NONE;
			}
		}

		public int SelectedId
		{
			get
			{
			    return _selected != null && _selected.Obj != null ? _selected.Obj.id : 0;
			}
		}

		private void SetSelectedObject(SearchSelectionObject obj, bool addToHistory)
		{
			// Previous and history change only when the object actually changes: selecting A then
			// B stores A as previous and pushes A; SelectPrevious then pops A and stores B as
			// previous without pushing it.
			if (_selected != null && (obj == null || _selected.Obj != obj.Obj))
			{
				_previousSelected = _selected.Obj;
				if (addToHistory)
				{
					_selectionHistory.Push(_selected);
				}
			}
			_selected = obj;
			if (obj != null)
			{
			    // Plays a sound from the category given by GetSoundCategory.
			    Audio.PlayOneOfCategory(GetSoundCategory(obj.Obj));
			}

		    if (UpdateSelection != null)
		    {
		        UpdateSelection();
		    }
		}

		public bool UnselectWhenOffscreen
		{
			get { return false; }
		}

		void Awake()
		{
			_selectionHistory = new Stack<SearchSelectionObject>();
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			var competed = SelectedObject as SolarObject;

			if (competed != null)
			{
				var selectedObject = competed;
				// The reversed camera forward direction is rotated into the selected solar
				// object's local frame at the current time and stored as longitude and latitude in
				// degrees.
				var q = (Quaternion)selectedObject.baseObject.GetLocalRotation(TimeManager.Instance.JD);

				var dirWorld = observerCamera.transform.forward;
				var dirObj = Quaternion.Inverse(q) * -dirWorld;
				_lonLat = MathEx.OldDecartToLonLatDeg(dirObj);
			}

			if (_selected != null && UnselectWhenOffscreen)
			{
				Vector3 screenPos;
				float depth;
				CalcObjectScreenPositionAndDepth(_selected.Obj, out screenPos, out depth);
			}
		}

		public void OnClick(Vector2 pos)
		{
			Click(pos);
		}

		public bool Click(Vector2 pos)
		{
			// Caption positions are in screen-centered coordinates, so the click is converted
			// before the rectangle tests.
			pos = hudCamera.ScreenToScreenCenteredPoint(pos);
			
			// Click object's caption
			SearchSelectionObject selectedObj = null;
			if(captionsScript != null)
			{
				// The loop does not stop at a hit, so the last matching caption in enumeration
				// order wins.
				foreach(var caption in captionsScript.Captions)
				{
					if(States.isOrreryMode && caption.Key.type != SkyObjectType.Planet)
						continue;
					if(caption.Value.alpha <= 0.1f
					   	|| caption.Key is SolarObject && !(caption.Key as SolarObject).IsSelectable)
						continue;
					// Each caption's rectangle grows by 5 pixel-scale units per side: a 100×20
					// caption at scale 1 becomes 110×30 around the same center.
					var delta = caption.Value.PixelScale * 5f;
					var width = caption.Value.size.x;
					var height = caption.Value.size.y;
					var rect = new Rect(caption.Value.position.x - width * 0.5f - delta, caption.Value.position.y - height * 0.5f - delta,
						width + delta * 2f, height + delta * 2f);
					if(rect.Contains(pos))
					{
						Debug.Log("Selection.OnClick caption " + caption.Value.Text + " hit");
						selectedObj = new SearchSelectionObject(caption.Key);
					}
				}
			}

			SearchSelectionObject nearestSolar = null;
			// A caption hit skips the object search entirely.
			if(selectedObj == null)
			{
				nearestSolar = CalcNearestSolarObject(pos);
				if (nearestSolar != null)
				{
					if (!States.isOrreryMode || nearestSolar.Obj.type == SkyObjectType.Planet)
					{
						if (selectedObj == null || selectedObj.Distance > nearestSolar.Distance)
							selectedObj = nearestSolar;
					}
				}

				if (!States.isOrreryMode)
				{
					var nearestMission = CalcNearestMissionObject(pos);
					if (nearestMission != null)
					{
						// A mission object replaces the candidate if it is closer on screen or
						// nearer in depth, so a nearer object can win despite a larger screen
						// distance.
						if (selectedObj == null || selectedObj.Distance > nearestMission.Distance ||
						    selectedObj.Depth > nearestMission.Depth)
							selectedObj = nearestMission;
					}

					var nearestSatellite = CalcNearestSatelliteObject(pos);
					if (nearestSatellite != null)
					{
						if (selectedObj == null || selectedObj.Distance > nearestSatellite.Distance ||
						    selectedObj.Depth > nearestSatellite.Depth)
							selectedObj = nearestSatellite;
					}

					// Stars are searched only when nothing else was found or the best candidate is
					// more than 10 scaled pixels away, so stars do not take clicks landing on
					// other objects.
					if (selectedObj == null || selectedObj.Distance > 10f*Utils.PixelScale())
					{
						var nearestStar = CalcNearestStarObject(pos);
						if (nearestStar != null)
						{
							if (selectedObj == null || selectedObj.Distance > nearestStar.Distance)
								selectedObj = nearestStar;
						}
					}
				}
			}
			
			if (selectedObj != null)
			{
				// A locked object raises StoreSelected and leaves the current selection unchanged.
				if (selectedObj.Obj.IsLocked() || FreeManager.IsObjectLocked(selectedObj.Obj))
				{
					StoreSelected.Raise();
				}
				else
				{
					// SelectedByClick is true only while SetSelectedObject runs, so
					// UpdateSelection handlers can tell a click selection from others.
					SelectedByClick = true;
					SetSelectedObject(selectedObj, true);
					SelectedByClick = false;

					var parameters = new Dictionary<string, string>();
					parameters.Add("ObjectType", selectedObj.Obj.type.ToString());
					parameters.Add("ObjectName", _selected.Obj.tag);
					FlurryAgent.Instance.logEvent("Select Object", parameters);
				}
			}

			return selectedObj != null;
		}

		public bool SelectedByClick { get; private set; }

		private static void CalcObjectScreenPositionAndDepth(SkyObject obj, out Vector3 screenPos, out float depth)
		{
			var pos = obj.GetDirection(SkyCore.skyViewer);
			screenPos = (Vector3)SkyCore.skyViewer.WorldToScreenCenteredPoint(ref pos);
			// Depth is 0 for points with screen z at or below 0, which SetIfNear rejects.
			depth = screenPos.z > 0f ? (float)Vector3D.SqrDistance(obj.position, SkyCore.skyViewer.Position) : 0f;
		}

		private delegate float DistanceHandle(Vector2 screenPosition);

		private void SetIfNear(ref SearchSelectionObject nearestObj, SkyObject obj, DistanceHandle distance)
		{
			Vector3 screenPos;
			float depth;
			CalcObjectScreenPositionAndDepth(obj, out screenPos, out depth);
			if (depth <= 0f)
				return;
			
			var threshold = 10f * Utils.PixelScale(); // 10 px
			var dist = distance(screenPos);
			// A click inside the object's disc replaces any candidate with a positive distance;
			// among inside hits, the smaller depth wins, so with A at depth 4 and B at depth 9, A
			// is kept.
			if (dist == 0f)
			{
				if (nearestObj == null || nearestObj.Distance > 0f || nearestObj.Depth > depth)
					nearestObj = new SearchSelectionObject(obj, dist, depth);
				return;
			}

			// Outside the disc, only objects within the threshold count, and the smaller screen
			// distance wins.
			if (dist <= threshold)
			{
				if (nearestObj == null || nearestObj.Distance > dist)
					nearestObj = new SearchSelectionObject(obj, dist, depth);
			}
		}

		private bool HiddenByFakeLand(Vector3D objPosition)
		{
			var selectedObj = SkyCore.skyViewer.FollowObject;
			// Only when the followed object is stationary and larger than one pixel: directions
			// whose dot product with its rotated up vector is below 0.02 are treated as hidden, so
			// a dot of 0.01 hides the object.
			var useStationar = selectedObj.IsStationarSolarObject(TimeManager.Instance.JD) &&
			                   skyViewer.PixelSize(selectedObj) > 1;
			var up = Vector3.up;
			if(useStationar)
				up = (Quaternion)selectedObj.GetLocalRotation(TimeManager.Instance.JD) * Vector3.up;
			
			if (useStationar)
			{
				var dot = Vector3.Dot((Vector3)objPosition.normalized, up);
				if(dot < .02f)
					return true;
			}

			return false;
		}

		private SearchSelectionObject CalcNearestSolarObject(Vector2 pos)
		{
			SearchSelectionObject nearestObj = null;

		    Objects.Instance.solarObjects.ForEach(obj =>
		    {
		        var visible = obj.IsSelectable && skyViewer.IsVisible(obj);
		        if (visible && !HiddenByFakeLand(obj.position))
					SetIfNear(ref nearestObj, obj, screenPosition =>
					{
						var minPixelSize = SkyCore.skyViewer.PixelSize(obj) / 2f;
						// Distance to the disc's edge: a center 30 pixels away with a pixel size
						// of 40 gives 30 − 20 = 10; clamped so inside clicks give 0.
						return Mathf.Max(0f, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - minPixelSize);
					});
			});

			return nearestObj;
		}

		private SearchSelectionObject CalcNearestMissionObject(Vector2 pos)
		{
			SearchSelectionObject nearestObj = null;
            
		    Objects.Instance.missionObjects.ForEach(obj =>
		    {
		        if (skyViewer.IsVisible(obj) && !HiddenByFakeLand(obj.position))
					SetIfNear(ref nearestObj, obj, screenPosition =>
					{
						var minPixelSize = SkyCore.skyViewer.PixelSize(obj) / 2f;
						return Mathf.Max(0f, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - minPixelSize);
					});
			});

			return nearestObj;
		}

		private SearchSelectionObject CalcNearestSatelliteObject(Vector2 pos)
		{
			SearchSelectionObject nearestObj = null;
			foreach (var obj in Objects.Instance.satellitesObj)
			{
				// Satellites that are null, not valid at the current time, not visible or hidden
				// are skipped.
				if (obj == null || !obj.IsValidTime || !SkyCore.skyViewer.IsVisible(obj) ||
				    HiddenByFakeLand(obj.position))
					continue;

				SetIfNear(ref nearestObj, obj, (Vector2 screenPosition) =>
				{
					var minPixelSize = SkyCore.skyViewer.PixelSize(obj)/2f;
					return Mathf.Max(0f, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - minPixelSize);
				});
			}

			return nearestObj;
		}

		private static float ScreenDistance(float x, float y, ref Vector2 pos2)
		{
			x -= pos2.x;
			y -= pos2.y;
			return Mathf.Sqrt(x*x + y*y);
		}


		SearchSelectionObject CalcNearestStarObject(Vector2 pos)
		{
			// Returns null when the stars script is missing or inactive, or star selection is
			// turned off.
			if (starsScript == null || !starsScript.gameObject.activeInHierarchy || !States.isStarsSelectable)
				return null;

			var threshold = 16f * Utils.PixelScale(); // 16 px;
			var minRadius = StarsScript.MinRadius;

			var zeroPointVec = skyViewer.Position + skyViewer.ZeroPoint;
			var zeroPoint = (Vector3) zeroPointVec;
			var clickPosition = ((Vector3) MathEx.ScreenCenteredToWorldPoint((Vector3D) pos, skyViewer.Rotation, skyViewer.Tan).normalized);

			// Squared cosine of the angle spanned by the threshold at the current field of view;
			// stars outside that cone around the click ray are rejected before any projection.
			var maxLen2Factor = (float) Math.Pow(Math.Cos(skyViewer.FieldOfView*0.017453292519943295*threshold/skyViewer.UniversalHeight), 2);

			SkyObject bestObj = null;
			float bestLen = float.MaxValue;
			for (var i = 0; i != starsScript.stars.Length; ++i)
			{
				// Layers are scanned in order; the first inactive layer ends the search, as does
				// any layer past index 1 whose maximum radius falls below MinRadius.
				if (starsScript.stars[i].gameObject.activeInHierarchy == false)
					break;

				var starRadius = starsScript.stars[i].scale;
				var maxRadius = starRadius *starsScript.stars[i].Alpha;
				if (i > 1 && maxRadius < minRadius)
					break;

				var count = starsScript.starCounts[i];
				for (var id = 0; id != count; ++id)
				{
					var starPosition = starsScript.GetStarPosition(i, id);

					// Projection of the star's offset onto the click ray; a negative value means
					// the star lies behind it.
					var mainDirLen = Vector3.Dot(starPosition - zeroPoint, clickPosition);
					if (mainDirLen < 0f) continue;

					// Squared cosine of the angle between the star and the click ray, compared
					// with the cone factor above.
					var len2 = mainDirLen*mainDirLen/(starPosition - zeroPoint).sqrMagnitude;
					if (len2 < maxLen2Factor) continue;

					var pos3d = (Vector3D) starPosition - zeroPointVec;
					var screenPos = (Vector3)skyViewer.WorldToScreenCenteredPoint(ref pos3d);

					// Stars behind the camera, outside the screen or hidden are skipped.
					if (screenPos.z <= 0 || Mathf.Abs(screenPos.x) >= Screen.width/2f ||
					    Mathf.Abs(screenPos.y) >= Screen.height/2f || HiddenByFakeLand(pos3d))
						continue;

					var starScreenRadius = starsScript.GetStarRadius(i, id);
					var len = Mathf.Max(0f, ScreenDistance(screenPos.x, screenPos.y, ref pos) - starScreenRadius);

					// The strict comparison keeps the first star found when two are equally close.
					if (len <= threshold && len < bestLen)
					{
						bestObj = starsScript.GetStar(i, id);
						bestLen = len;
					}
				}
			}

			if (bestObj != null)
				return new SearchSelectionObject(bestObj, bestLen, float.MaxValue);
			return null;
		}

		public static string GetSoundCategory(SkyObject obj)
		{
		    // Maps object types to sound categories; types not listed give an empty string.
		    switch (obj.type)
			{
                case SkyObjectType.Constellation:
                    return "Constellations";
                case SkyObjectType.DeepSpace:
                    return "DSO";
                case SkyObjectType.Planet:
                    return "Planets";
                case SkyObjectType.Satellite:
			        // NORAD 25544 ISS
			        // NORAD 37820 Tiangong
			        switch (obj.id)
			        {
                        case 25544: return "ISS";
			            case 37820: return "Tiangong";
			            default: return "Satellites";
			        }
                case SkyObjectType.Star:
                case SkyObjectType.MeteorShower:
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                    return "Stars";
			    default:
			        return string.Empty;
			}
		}

		public void SelectObjectFromSearch(SkyObject skyObject, SelectTime selectTime)
		{
			// When the search result needs a different time, the time jump happens behind a fade
			// out and in, with camera animation turned off until the fade-in ends; the time is set
			// before the object is selected in both branches.
			if (selectTime.TargetJD (skyObject) != TimeManager.Instance.JD) {
				skyViewer.FadeSpaceOutAnimated (fadeOutFinished => {
					Debug.Log ("FadeOutFinished: " + fadeOutFinished);
					skyViewer.cameraManager.NoAnimation = true;
					selectTime.Select (skyObject);
					SkyCore.selection.SelectedObject = skyObject;
					skyViewer.FadeSpaceInAnimated (fadeInFinished => {
						Debug.Log ("FadeInFinished: " + fadeInFinished);
						skyViewer.cameraManager.NoAnimation = false;
					});
				});
			} else {
				selectTime.Select (skyObject);
				SkyCore.selection.SelectedObject = skyObject;
			}
		}
	}
}
