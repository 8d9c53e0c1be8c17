/*
 * Draws a rotating drum of text items: ItemCount labels are spaced 360/ItemCount degrees apart on
 * a cylinder that turns about the X axis. Each label is built once into a cylindrical mesh in slot
 * index mod ItemCount. Every frame the cells about a quarter turn on each side of the current item
 * are combined into the renderer's mesh. Drags move scrollPosition directly, while slides, taps,
 * releases and ScrollToIndex pick an item-aligned target that Update eases toward from the release
 * time. OnIndexChanged fires only once the drum has settled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;

namespace Evrerel.SolarWalk {
public class TextDrum : Colored
{
	public delegate string GetStringDelegate (int index);
	public delegate void OnIndexChangedDelegate (int index, int prevIndex);

	// You need to set the boundary of the cylinder.
	public int MinIndex = Int32.MinValue;
	/// <summary>
	/// Bounds are in item indices; ClampPos turns them into degrees by multiplying by the item
	/// angle.
	/// </summary>
	public int MaxIndex = Int32.MaxValue;

	public Font font;
	public int fontSize;
	public string fontSizeTag;
	public float itemHeight;
	public Material material;
	public float drumRadius;
	public GetStringDelegate GetString;
	public OnIndexChangedDelegate OnIndexChanged;

	/// <summary>
	/// Multiplies the remaining distance to get scrollSpeed; TargetPos then projects half of that
	/// speed ahead.
	/// </summary>
	private const float scrollFriction = 2.0f;

	// строка по индексу
	private Dictionary<Int32, string> strings = new Dictionary<int, string> ();

	/// <summary>
	/// Slot meshNum holds the mesh for item cellIndices[meshNum]; each item uses slot index mod
	/// ItemCount.
	/// </summary>
	private Mesh[] poiMeshes;
	private Int32[] cellIndices;		// indices of cached cells
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;
	private Camera seeingCamera = null;	// camera that sees drum. Stored at OnWillRenderObject


	private float scrollPosition = 0f;	// current rotation angle of drum in degrees

	// scroll parameters
	private float scrollSpeed;		// angular speed during drag
	private float targetPosition;	// position where drum should slow down to.
	private float releasePosition;	// position of drum at release
	private float releaseTime = 0f;	// time of release

	private Int32 ItemCount {
		// Circumference divided by item height, rounded; e.g. radius 100 and item height 30 give
		// 628.3/30 = 20.9, so 21 items.
		get { return (int)(drumRadius * 2 * Mathf.PI / itemHeight + 0.5f); }
	}

	public override void Awake() {
		base.Awake ();
		if (fontSizeTag != null && fontSizeTag != string.Empty) {
			fontSize = Styles.Instance.FontSizeByKey (fontSizeTag);
		}
		if (meshFilter == null) {
			meshFilter = gameObject.GetComponent<MeshFilter> ();
			if (meshFilter == null) {
				meshFilter = gameObject.AddComponent<MeshFilter> ();
			}
		}
		if (meshFilter.mesh == null) {
			meshFilter.mesh = new Mesh ();
		}
		if (meshRenderer == null) {
			meshRenderer = gameObject.GetComponent<MeshRenderer> ();
			if (meshRenderer == null) {
				meshRenderer = gameObject.AddComponent<MeshRenderer> ();
			}
		}
		meshRenderer.material = material;
		// Fallbacks: the radius is half the design height, the item height is the font size, and
		// labels are the index numbers. The slot arrays are sized once below from these values.
		if (drumRadius == 0) {
			drumRadius = DesignSize.y / 2;
		}
		if (itemHeight == 0) {
			itemHeight = fontSize;
		}
		if (GetString == null) {
			GetString = (index) => index.ToString();
		}
		int N = ItemCount;

		poiMeshes = new Mesh[N];
		cellIndices = new Int32[N];

		// при перегрузке текстуры, нужно перестроить все меши
		Font.textureRebuilt += MarkUVForRebuild;
	}

	void OnDestroy() {
		Font.textureRebuilt -= MarkUVForRebuild;
	}

	/// <summary>
	/// Nulls every slot so that ProcessCell rebuilds each visible cell on the next Update.
	/// </summary>
	private void ResetMesh() {
		meshFilter.mesh = new Mesh ();
		for (int i = 0; i != poiMeshes.Length; i++) {
			poiMeshes [i] = null;
		}
	}



	public void OnApplicationPause(bool pause) {
		ResetMesh ();
	}

	protected override void OnEnable() {
		base.OnEnable ();
		ResetMesh ();
	}

	protected override void OnDisable() {
		base.OnDisable ();
		ResetMesh ();
	}


	private void MarkUVForRebuild(Font rebuiltFont) {
		if (font == rebuiltFont) {
			ResetMesh ();
		}
	}
	/// <summary>
	/// Zeroing releaseTime halts easing in Update and leaves the drum at its current angle.
	/// </summary>
	public void Stop() {
		releaseTime = 0;
	}

	public override bool IsScrollable() {
		return true;
	}

	/// <summary>
	/// Records whether the drum was at rest, so that OnClick selects only on taps that did not just
	/// stop a spin.
	/// </summary>
	public override void OnBegin(Vector2 pos) {
		zeroSpeedAtBegin = scrollSpeed == 0;
		StopScrolling ();
	}

	/// <summary>
	/// With the speed at zero, TargetPos is simply the nearest item inside the bounds, and easing
	/// restarts from the current angle.
	/// </summary>
	public void StopScrolling() {
		scrollSpeed = 0;
		targetPosition = ClampPos (TargetPos);
		SaveReleaseState();
	}

	private bool zeroSpeedAtBegin = false;

	/// <summary>
	/// Casts the view ray through the tap against the drum's circle in the camera's vertical plane,
	/// finds the angle of the hit point, and then targets the item nearest to scrollPosition minus
	/// that angle.
	/// </summary>
	public override void OnClick(Vector2 pos) {
		if (!zeroSpeedAtBegin || seeingCamera == null) {
			return;
		}

		// This section calculate the closest position to the "pos"
		// on the cyllindric surface.
		Rect cameraRect = seeingCamera.pixelRect;
		Vector3 screenCenter = pos + Vector2.one/2 - cameraRect.center;
		// Tangent of the ray's vertical angle: the pixel offset from center, scaled by tan(fov/2)
		// over half the rect height.
		double tan = Math.Tan (seeingCamera.fieldOfView/2 * Mathf.Deg2Rad) * screenCenter.y * 2 / cameraRect.height;
		double tan2 = tan*tan;
		double radius = drumRadius*PixelScale;
		double radius2 = radius*radius;
		double cameraDist = -seeingCamera.transform.localPosition.z;
		double cameraDist2 = cameraDist * cameraDist;
		// Discriminant of the line-circle intersection with the camera cameraDist from the drum
		// axis; if it is not positive, the ray misses and alpha keeps the fallback computed from
		// the ray angle alone.
		double discriminant = radius2 + tan2*(radius2-cameraDist2);
		double alpha = 90*Math.Sign(tan) - Math.Atan(tan) * 180 / Math.PI;
		if (discriminant > 0) {
			// Nearer intersection along the view axis; its vertical offset hg over the radius
			// gives the rotation angle through asin.
			double proj = (cameraDist - Math.Sqrt(discriminant)) / (tan2 + 1);
			double hg = tan*proj;	// horizontal distance
			alpha = Math.Asin (hg/radius) * 180 / Math.PI;	// rotation angle
		}

		float itemSize = 360f / ItemCount;	// angle for one item
		// E.g. item angle 20, scrollPosition 100 and alpha 25 give floor(75/20 + 0.5) = 4, so the
		// target is 80.
		targetPosition = ClampPos (Mathf.Floor ((scrollPosition - (float)alpha) / itemSize + 0.5f) * itemSize);
		scrollSpeed = (targetPosition-scrollPosition) * scrollFriction;

		SaveReleaseState();
	}

	private float ClampPos(float value) {
		float itemSize = 360f / ItemCount;	// angle for one item
		return Mathf.Clamp (value, MinIndex * itemSize, MaxIndex * itemSize);
	}

	private Int32 ClampInd(Int32 value) {
		return Math.Min(Math.Max(value, MinIndex), MaxIndex);
	}

	public void ScrollToIndex(Int32 index) {
		targetPosition = ClampPos(index * 360f/ItemCount);
		scrollSpeed = (targetPosition - scrollPosition) * scrollFriction;
		SaveReleaseState (); 
	}

	private void SaveReleaseState () {
		releasePosition = scrollPosition;
		releaseTime = Time.time;
	}

	/// <summary>
	/// Converts the pixel delta to degrees of arc on the scaled radius; e.g. 30 px with PixelScale
	/// 1 and radius 100 is 0.3 rad, about 17.2 degrees.
	/// </summary>
	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		float posChange = deltaPos.y / PixelScale * (180 / (float)Math.PI) / drumRadius;

		// If the scroll is out of bounds, make it slower.
		float itemSize = 360f/ItemCount;	// angle for one item
		float topPosition = MinIndex*itemSize;
		float bottomPosition = MaxIndex*itemSize;
		if (scrollPosition < topPosition || scrollPosition > bottomPosition) {
			float distance = scrollPosition < topPosition ? topPosition - scrollPosition : scrollPosition - bottomPosition;
			// Beyond a bound, movement is damped by 0.5 - distance/30, so it stops entirely 15
			// degrees past the limit.
			posChange *= Mathf.Max (0, 0.5f - distance / 30);
		}

		scrollPosition += posChange;
		// With the target equal to the position, Update keeps the drum under the finger.
		targetPosition = scrollPosition;
		SaveReleaseState ();
	}

	/// <summary>
	/// The flick speed is used only to project TargetPos; scrollSpeed is then replaced by the
	/// distance-based speed that the easing uses.
	/// </summary>
	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
		float posChange = deltaPos.y / PixelScale * (180 / (float)Math.PI) / drumRadius;
		if (posChange != 0 && deltaTime != 0) {
			scrollSpeed = posChange / deltaTime;
		}


		targetPosition = ClampPos(TargetPos);
		scrollSpeed = (targetPosition - scrollPosition) * scrollFriction;
		SaveReleaseState();
	}

	/// <summary>
	/// A non-zero speed means a slide or tap has already picked a target; otherwise a plain drag
	/// release snaps from where it stopped.
	/// </summary>
	public override void OnEnd() {
		if (scrollSpeed == 0) {
			targetPosition = ClampPos(TargetPos);
			scrollSpeed = (targetPosition - scrollPosition) * scrollFriction;
			SaveReleaseState();
		}
	}

	/// <summary>
	/// Projects scrollSpeed/2 ahead and rounds to the nearest item, but if that is more than 0.1
	/// item away it rounds in the direction of motion. E.g. item angle 20, position 100 and speed
	/// 30 give 5.75, which becomes 6 (120); speed -30 gives 4.25, which becomes 4 (80).
	/// </summary>
	private float TargetPos {
		get {
			// posible target position
			float potentialTarget = scrollPosition + scrollSpeed / 2;

			// calculated target corrected with adherence
			float itemSize = 360f/ItemCount;
			float pos = potentialTarget / itemSize;
			float res = Mathf.Floor (pos + 0.5f);
			if (Mathf.Abs (pos - res) > 0.1f && scrollSpeed != 0) {
				res = scrollSpeed < 0 ? Mathf.Floor (pos) : Mathf.Ceil (pos);
			}
			return res * itemSize;
		}
	}

	public override void OnLayout() {
		// Pushes the inherited color, multiplied by finalAlpha, and half the item height in pixels
		// into the material.
		finalColor = color;	// make the same as parent's
		finalColor.a *= finalAlpha;
		meshRenderer.material.SetColor ("_Color", finalColor);
		meshRenderer.material.SetFloat ("_Central", itemHeight / 2 * PixelScale);
	}

	public virtual void Update() {
		

		// Calculating scroll position.
		if (releaseTime > 0) {
			float dt = Time.time - releaseTime;
			float ln10 = 4;	// 10 of exponent
			float ratio = 1;
			if (targetPosition != releasePosition) {
				// The scroll duration can't be negative, so the speed can't be so little.
				// The border off multiplies of target and release positions
				float bound = 10f;	// про запас
				float infScrollTime = Mathf.Log(Mathf.Abs(targetPosition - releasePosition)/bound)/ln10;

				// tangent satisfied f(x) = offset*e^(-k*x)
				if (dt > infScrollTime) {
					float offset = Mathf.Exp (-infScrollTime*ln10);
					float k = -ln10*offset;
					float target = k;
					float b = offset - infScrollTime*target;

					ratio = target*dt+b;
				} else {
					ratio = Mathf.Exp (-dt*ln10);
				}
			}

			float delta = (targetPosition - releasePosition) * ratio;
			if (ratio <= 0.00001f) {
				scrollSpeed = 0;
				scrollPosition = targetPosition;
				releaseTime = 0;
			} else {
				scrollPosition = targetPosition - delta;
			}
		}


		int N = ItemCount;	// total count of menus

		int index = (int)Mathf.Floor(scrollPosition*N/360f + 0.5f);

		// The index is changed, the action is performed.
		if (cachedIndex != index && releaseTime == 0) {
			if (OnIndexChanged != null) {
				OnIndexChanged (index, cachedIndex);
			}
			cachedIndex = index;
		}

		transform.rotation = Quaternion.AngleAxis ((float)Evrerel.MathLib.MathEx.Remainder((double)scrollPosition, 360), Vector3.right);
		
		// Building poi's from POIMeshBuilder
		// duplicating meshes if necessary
		int startIndex = index - N/4 - 1;
		int endIndex = index + N/4 + 1;
		CombineInstance[] combine = new CombineInstance[endIndex-startIndex + 1];

		for (int i = startIndex; i <= endIndex; i++) {
			int meshNum = Evrerel.MathLib.MathEx.Remainder(i, N);
			ProcessCell (i, meshNum, N);
			combine[i - startIndex].transform = Matrix4x4.identity;
			combine[i - startIndex].mesh = poiMeshes[meshNum];
		}
		meshFilter.mesh.CombineMeshes (combine);
	}

	private void ProcessCell(int index, int meshNum, int N) {
		// Reuses the slot's mesh when it already holds this item. Otherwise the slot's text mesh
		// is rebuilt, bent onto the cylinder at that slot's angle, and the replaced mesh is
		// destroyed.
		if (poiMeshes[meshNum] != null && cellIndices[meshNum] == index) {
			return;
		}

		strings [index] = GetString (index);
		cellIndices [meshNum] = index;

		POIMeshBuilder builder = POIMeshBuilder.Instance;
		Mesh mesh = builder.BuildPlainTextMesh(strings [index], font, (int)(fontSize * PixelScale));
		builder.MakeCylindricalMesh (-meshNum * 360f / N, drumRadius * PixelScale, ref mesh);
		if (poiMeshes[meshNum] != null && poiMeshes[meshNum] != mesh) {
			Destroy (poiMeshes[meshNum]);
		}
		poiMeshes[meshNum] = mesh;
	}

	private Int32 cachedIndex = 0;

	/// <summary>
	/// Stores the rendering camera, which OnClick needs for its ray cast.
	/// </summary>
	private void OnWillRenderObject() {
		seeingCamera = Camera.current;
	}

	public Int32 CurrentIndex {
		get { return (int)Mathf.Floor (scrollPosition * ItemCount / 360 + 0.5f); }
		// Clamps the index and jumps without animation, and stores it as already reported so that
		// OnIndexChanged does not fire for it.
		set {
			cachedIndex = ClampInd(value);
			scrollPosition = (float)cachedIndex * 360 / ItemCount;
		}
	}

	/// <summary>
	/// Marks every slot as holding no item, so each visible cell is rebuilt through GetString on
	/// the next Update.
	/// </summary>
	public void Invalidate() {
		if (cellIndices != null) {
			for (int i = 0; i != cellIndices.Length; i++) {
				cellIndices [i] = Int32.MinValue;
			}
		}
	}
}

} // Evrerel.SolarWalk
