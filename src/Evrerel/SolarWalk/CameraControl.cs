using UnityEngine;
using System;

using Evrerel.Sky;
using Evrerel.MathLib;
using Evrerel.Interface;
using Evrerel.Astronomy.Projections;

using Res = Evrerel.SolarWalk.SolarWalkResources;


namespace Evrerel.SolarWalk {
	/// Camera control class.
	/// <summary>
	/// Main class which handles camera rotation and zooming by device touch in <see cref="Update()"/>.
	/// Also handles touch events (<see cref="OnClick"/> etc) and toggles input methods
	/// to emulate horizontal and vertical cameras rotation and zooming.
	/// </summary>
	public class CameraControl : Control {
		/// <summary>
		/// Share of the pending rotation applied per frame at 50 fps or faster.
		/// </summary>
		private const double RubberStep = 0.1;

		public Func<bool> CameraOnBegin;
		public Action<Vector2> CameraOnClick;
		public Func<double> CameraDistanceFunc;

		public double TotalDistanceCoef = 1d;
		public double CurrentDistanceCoef = 1d;

		public double baseFov = 30d;
		public bool touched;
		private bool movedMain;
		private bool movedExt;

		public double baseSpeed = 0d;

		public bool rotateAvailable;

		private double CameraDistance {
			get {
				if (CameraDistanceFunc == null) {
					return 0d;
				}
				return CameraDistanceFunc();
			}
		}

		private QuaternionD _changeRotationMain = QuaternionD.identity;
		private QuaternionD _deltaRotationMain = QuaternionD.identity;
		private QuaternionD _changeRotationExt = QuaternionD.identity;
		private QuaternionD _deltaRotationExt = QuaternionD.identity;

		/// <summary>
		/// Distance from <see cref="SkyViewer.FollowObject"/> center to screen plane 
		/// to cursor position where touch event begins. Used for touch processing.
		/// </summary>
		private double mouseCoef = 1d;

		private Vector3D mousePosMain = Vector3D.zero;
		private Vector3D mouseDeltaMain = Vector3D.zero;
		private Vector3D mousePosExt = Vector3D.zero;
		private Vector3D mouseDeltaExt = Vector3D.zero;

		/// <summary>
		/// Koefficient to slowly decrease rotation speed after touch is ended.
		/// </summary>
		public double speedDecrease = 0.9;

        private Nullable<Vector3D> pos1;
        private Nullable<Vector3D> pos2;
        private Nullable<bool> zoomByMove;
        private bool zoomAllowed;
        private bool zoomOrMoveDefined;

        public double ColliderRadius = 1d;
        private bool _canClick = true;

		private bool _onWheel = false;
		/// <summary>
		/// Creates the control on a new GameObject under the interface root and wires its begin and
		/// click callbacks.
		/// </summary>
		public static CameraControl Init() {
			var cameraObject = new GameObject();
			var interfaceScript = InterfaceScript.Instance;
			cameraObject.transform.parent = interfaceScript.transform;
			cameraObject.transform.localPosition = new Vector3(0f, 0f, 10f);

			var rotationObject = cameraObject.AddComponent<CameraControl>();
			rotationObject.CameraOnBegin += interfaceScript.CloseAll;
			rotationObject.CameraOnClick += interfaceScript.OnClick;

			return rotationObject;
		}

		public double FieldOfView {
			get {
				// Converts back to degrees, so this equals baseFov; 30 gives 30.
				return Math.Atan(Tan) * 2 * (180 / Math.PI);
			}
		}

		public double Tan {
			get {
				return Math.Tan(baseFov / 2 * (Math.PI / 180));
			}
		}

		private double ScreenTan {
			get {
				return Tan;
			}
		}

		private Vector3D _mainAxis = Vector3D.up;
		private Vector3D _extAxis = Vector3D.up;

		double _mainAngle;
		double _extAngle;

		public QuaternionD MainRotation {
			// Holds only the part of the rotation applied this frame, not the whole drag.
			get { return _changeRotationMain; }
		}

		public QuaternionD ExtRotation {
			get { return _changeRotationExt; }
		}

        public override void Awake() {
            base.Awake();
            Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
            gameObject.name = "CameraControl";
            MouseControl = true;
            MoveSensitivity = 10;
		}

        public override void OnBegin(Vector2 pos) {
            var leftRight = Vector2.zero;
            if (Input.touchCount > 0) {
                leftRight.x = Input.GetAxisRaw("Horizontal");
                leftRight.y = Input.GetAxisRaw("Vertical");
            }
            // Drag-to-zoom is only possible while the horizontal axis reads beyond 0.8 on a touch
            // device. Otherwise the mode is fixed in advance and OnMove always rotates.
            zoomAllowed = Math.Abs(leftRight.x) > 0.8;
            zoomOrMoveDefined = !zoomAllowed;
            // The touch that interrupts the initial flight never counts as a click.
            _canClick = !SkyCore.Instance.InitialFlight;
            SkyCore.Instance.BreakInitialFlight();

            pos1 = pos2 = null;
            rotateAvailable = false;
			touched = true;

			mouseCoef = 1d;
			mousePosMain = pos;
			mouseDeltaMain = Vector3D.zero;
			
			Vector3D intersection;
			// Touch point misses the sphere: widen the ray using the sphere's angular radius,
			// asin(r / distance). clamp01 keeps asin defined when the radius exceeds the distance.
			if (!HitTestOnSphere(pos, out intersection, mouseCoef)) {
				double angle = Math.Asin(MathEx.clamp01(ColliderRadius / CameraDistance));
				double newMouseCoef = Math.Tan(angle) / (Tan * Mathf.Max(Screen.width, Screen.height) / Screen.height);
				mouseCoef = newMouseCoef;
			}

			// A true result from CameraOnBegin cancels the click for this touch.
			_canClick = _canClick && (CameraOnBegin == null || !CameraOnBegin());
		}

        public override void OnEnd() {
            touched = false;
            movedMain = false;
            movedExt = false;
            zoomOrMoveDefined = false;
            zoomByMove = null;
        }

        public override void OnMove(Vector2 pos, Vector2 deltaPos) {
            // Moves arriving with no touch and no left or right button held have their direction
            // inverted.
            bool touchless = Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(1);
            if (touchless) {
                deltaPos *= -1;
            }
            var absx = Mathf.Abs(deltaPos.x);
            var absy = Mathf.Abs(deltaPos.y);
            var diff = 0f;
            // Axis lock: a slope under 0.5 keeps only x, and over 2 keeps only y. A delta of (10,
            // 3) has slope 0.3, so y is dropped.
            if (absx != 0) {
                diff = absy / absx;
                if (diff < 0.5f) {
                    deltaPos.y = 0f;
                } else if (diff > 2f) {
                    deltaPos.x = 0f;
                }
            }

            if (!zoomOrMoveDefined) {
                // The first decisive move fixes the mode until OnEnd. Steep or purely vertical
                // moves zoom, flat ones rotate, and diagonal ones leave it open.
                if (diff > 2 || absx == 0) {
                    zoomOrMoveDefined = true;
                    zoomByMove = true;
                } else if (diff < 0.5) {
                    zoomOrMoveDefined = true;
                    zoomByMove = false;
                }
            }

            if (zoomOrMoveDefined) {
                if (zoomByMove == true) {
                    // A drag the full screen height is a wheel step of 8, which scales distance by
                    // 2^-8; half the height gives 2^-4.
                    OnWheel(8 * deltaPos.y / Screen.height);
                } else {
                    movedMain = true;
                    mousePosMain = new Vector3D(pos.x, pos.y, 1);
                    mouseDeltaMain = deltaPos;
                }
            }
        }

        public override void OnMoveRight(Vector2 pos, Vector2 deltaPos) {
            movedExt = true;
            mousePosExt = new Vector3D(pos.x, pos.y, 1);
            mouseDeltaExt = deltaPos;
        }

		public override void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
            // Reference finger positions are taken on the first two-finger move and cleared by
            // OnBegin.
            if (pos1 == null) {
                pos1 = (Vector3D)pos[0];
            }
            if (pos2 == null) {
                pos2 = (Vector3D)pos[1];
            }

            if (!rotateAvailable && pos1!= null && pos2 != null) {
                Vector3D p1 = pos1.Value - pos2.Value;
                Vector3D n1 = p1.normalized;

                Vector3D p2 = (Vector3D)pos[0] - (Vector3D)pos[1];
                Vector3D n2 = p2.normalized;
                Double cos = Vector3D.Dot(n1, n2);

                // Twisting starts once the finger line turns more than about 18° (cos 0.95) from
                // its start, and stays on until the next OnBegin.
                if (cos < 0.95) {
                    rotateAvailable = true;
                }
            }
            
            // Zoom
            double tan = ScreenTan;
            double distanceCurrent = Vector3D.Angle(
                MathEx.ScreenToWorldPoint(pos[0] - deltaPos[0], QuaternionD.identity, tan), 
                MathEx.ScreenToWorldPoint(pos[1] - deltaPos[1], QuaternionD.identity, tan));
            double distanceNext = Vector3D.Angle(
                MathEx.ScreenToWorldPoint(pos[0], QuaternionD.identity, tan),
                MathEx.ScreenToWorldPoint(pos[1], QuaternionD.identity, tan));
            // The factor is the squared ratio of the old to the new finger angle. Spreading the
            // fingers to twice the angle gives 0.25. A zero angle is skipped to avoid dividing by
            // zero.
            if (distanceNext > 0) {
                double coef = distanceCurrent / distanceNext;
                coef *= coef;
                TotalDistanceCoef *= coef;
            }

            if (rotateAvailable) {
                Vector3D delta = pos[0] - pos[1];
                Vector3D n1 = delta.normalized;
                Vector3D n2 = ((Vector3D)pos[0] - (Vector3D)deltaPos[0] - (Vector3D)pos[1] + (Vector3D)deltaPos[1]).normalized;
                var dq = QuaternionD.FromToRotation(SkyCore.skyViewer.Rotation * n1, SkyCore.skyViewer.Rotation * n2);
                _deltaRotationMain = dq * _deltaRotationMain;
            }

			// Fingers moving within 10° of the same direction also drag via the midpoint, as a
			// right-button move.
			if (Mathf.Abs(Vector2.Angle(deltaPos[0], deltaPos[1])) < 10f) {
				OnMoveRight((pos[0] + pos[1]) / 2f, (deltaPos[0] + deltaPos[1]) / 2f);
			}
		}
		
		public override void OnWheel(float wheel) {
			// Wheel +1 halves the distance factor and -1 doubles it.
			TotalDistanceCoef *= Mathf.Pow(2f, -wheel);
			_onWheel = true;
		}

		public override void OnClick(Vector2 pos) {
			if (_canClick) {
				CameraOnClick(pos);
			}
		}

		/// <summary>
		/// Calculates rotation angle in vertical axis for the quad on current frame.
		/// </summary>
		private QuaternionD CalculateMainRotation() {
			QuaternionD res;
			// If ScreenMoveToSphere finds no hits, both vectors stay "back" and the rotation is
			// identity.
			if (movedMain && mouseDeltaMain != Vector3D.zero) {
				Vector3D diff1 = Vector3D.back;
				Vector3D diff2 = Vector3D.back;
				ScreenMoveToSphere(mousePosMain, mouseDeltaMain, ref diff1, ref diff2);

				res = QuaternionD.FromToRotation(SkyCore.skyViewer.Rotation * diff1, SkyCore.skyViewer.Rotation * diff2);

				// Consumed, so each move event turns the camera only once.
				mouseDeltaMain = Vector3D.zero;
			} else {
				res = Quaternion.identity;
			}

			return res;
		}

		/// <summary>
		/// Calculates rotation angle in horizontal axis for the quad on current frame.
		/// </summary>
		private QuaternionD CalculateExtRotation() {
			QuaternionD res;
			if (movedExt) {
				Vector3D delta = MathEx.ScreenToWorldPoint(mousePosExt - mouseDeltaExt, Evrerel.MathLib.QuaternionD.identity, Tan);
				Vector3D diff1 = delta.normalized;
				Vector3D diff2 = MathEx.ScreenToWorldPoint(mousePosExt, Evrerel.MathLib.QuaternionD.identity, Tan).normalized;
				
				res = QuaternionD.FromToRotation(SkyCore.skyViewer.Rotation * diff1,
				                                         SkyCore.skyViewer.Rotation * diff2);

				mouseDeltaExt = Vector3D.zero;
			} else {
				res = Quaternion.identity;
			}

			return QuaternionD.Inverse(res);
		}

		/// <summary>
		/// Calculates rotation to interpolate camera smoothly and make positions
		/// the same within all devices at the same time of rotation.
		/// </summary>
		private void UpdateMainRotation(double rubberStep) {
			QuaternionD deltaChange = CalculateMainRotation();
			_deltaRotationMain = deltaChange * _deltaRotationMain;
			_deltaRotationMain.GetAxisAngleAbs(out _mainAxis, out _mainAngle);


            // Below pi/2000 rad (about 0.09°), the rest is applied at once so the easing tail
            // ends.
            if (_mainAngle > Math.PI / 2000) {
				// Applies a step of the pending angle and keeps the rest. With 10° pending and a
				// step of 0.1, 1° is applied and 9° carries over.
				_changeRotationMain = QuaternionD.AngleAxis(_mainAngle * rubberStep, _mainAxis);
				_deltaRotationMain = QuaternionD.AngleAxis(_mainAngle * (1 - rubberStep), _mainAxis);
			} else {
				_changeRotationMain = _deltaRotationMain;
				_deltaRotationMain = QuaternionD.identity;
			}
		}

		/// <summary>
		/// Calculates rotation to interpolate camera smoothly and make positions
		/// the same within all devices at the same time of rotation.
		/// </summary>
		private void UpdateExtRotation(double rubberStep) {
			QuaternionD deltaChange = CalculateExtRotation();
			_deltaRotationExt = deltaChange * _deltaRotationExt;
			_deltaRotationExt.GetAxisAngleAbs(out _extAxis, out _extAngle);

			if (_extAngle > Math.PI / 2000) {
				_changeRotationExt = QuaternionD.AngleAxis(_extAngle * rubberStep, _extAxis);
				_deltaRotationExt = QuaternionD.AngleAxis(_extAngle * (1 - rubberStep), _extAxis);
			} else {
				_changeRotationExt = _deltaRotationExt;
				_deltaRotationExt = QuaternionD.identity;
			}
		}

		private void UpdateDistance(double rubberStep) {
			// Zoom gathered since the last frame becomes this frame's factor and is applied
			// without easing.
			CurrentDistanceCoef = TotalDistanceCoef;
			TotalDistanceCoef = 1;
		}

		public bool Busy {
			get {
				// Busy during a touch and for one frame after each wheel event.
				return touched || isWheelFrame;
			}
		}

		private bool isWheelFrame = false;
		public void Update() {
			// OnWheel only raises a flag; it is turned into a flag that lasts exactly one Update.
			if (_onWheel) {
				isWheelFrame = true;
				_onWheel = false;
			} else {
				isWheelFrame = false;
			}

			// The hit-test radius follows the followed object; the last value stays when nothing
			// is followed.
			if (SkyCore.skyViewer.FollowObject != null) {
                var solarObject = SkyCore.skyViewer.FollowObject as SolarObject;
                if (solarObject != null) {
                    ColliderRadius = solarObject.SurfaceRadiusAtMaximalZoom;
                } else {
                    ColliderRadius = SkyCore.skyViewer.SurfaceRadius(SkyCore.skyViewer.FollowObject);
                }
			}
			// Slow frames get a larger step, capped at 1. At 60 fps the step is 0.1, at 20 fps it
			// is 0.25, and at 5 fps or slower all pending rotation is applied.
			double rubberStep = Math.Min(1.0, RubberStep * Math.Max(1.0f, Time.deltaTime * 50.0f));

			UpdateMainRotation(rubberStep);
			UpdateExtRotation(rubberStep);
			UpdateDistance(rubberStep);
		}

		/// <summary>
		/// Constructs a ray from specified screen pos and hit tests it on SkySphere. Optionally scales ray width.
		/// </summary>
		/// <returns>
		/// Whether hit or missed SkySphere.
		/// </returns>
		/// <param name='pos'>
		/// Source pos.
		/// </param>
		/// <param name='ret'>
		/// Intersection point.
		/// </param>
		/// <param name='scaleCoef'>
		/// Scale coefficient, 1 keeps the size, bigger one makes the ray wider.
		/// </param>
		private bool HitTestOnSphere(Vector3D pos, out Vector3D ret, double scaleCoef) {
			// Moves the origin to the screen centre before scaling, so scaleCoef pushes points
			// outward from the centre.
			pos = (pos - new Vector3D(Screen.width / 2d, Screen.height / 2d, 0)) * scaleCoef;
			Vector3D mouseVector = MathEx.ScreenCenteredToWorldPoint(pos, QuaternionD.identity, ScreenTan);
			// Scaled so z equals the camera distance. The sphere is centred at (0, 0, distance)
			// and the camera sits at the origin.
			mouseVector *= CameraDistance / mouseVector.z;

			double mx = mouseVector.x;
			double my = mouseVector.y;
			double mv = mx * mx + my * my;
			double r = ColliderRadius;
			double rr = r * r;
			double d = CameraDistance;
			double dd = d * d;
			// Quarter discriminant of the ray-sphere equation. With r = 1, d = 2 and a centre ray
			// (mv = 0): z = 4, t = 0.5, giving the near surface point (0, 0, 1).
			double z = rr * (dd + mv) - mv * dd;

			if (z >= 0) {
				// The smaller root picks the surface point facing the camera.
				double t = (dd - Math.Sqrt(z)) / (dd + mv);
				ret = mouseVector * t;
				return true;
			} else {
				// On a miss, ret is the point on the plane through the sphere centre.
				ret = mouseVector;
				return false;
			}
		}

		/// <summary>
		/// Makes 2D ray intersection on SkySphere around cursor by specified pos and delta.
		/// Throws ray by pos and ++-delta, returns normalized intersections with SkySphere.
		/// </summary>
		/// <returns>
		/// True if got two intersections on SkySphere. If ray is too thin, retries with a scale
		/// fitted to the sphere size. If there are still no intersections with such scale, returns false.
		/// False means that given pos is too far from SkySphere center 
		/// </returns>
		/// <param name='pos'>
		/// Source pos.
		/// </param>
		/// <param name='delta'>
		/// Source ray width.
		/// </param>
		/// <param name='v1'>
		/// First intersection.
		/// </param>
		/// <param name='v2'>
		/// Second intersection.
		/// </param>
		private bool ScreenMoveToSphere(Vector3D pos, Vector3D delta, ref Vector3D v1, ref Vector3D v2) {
			// Center the ray at SkySphere center
			var center = new Vector3D(Screen.width / 2d, Screen.height / 2d, 0);
			var n = delta.normalized;
			// Moves pos onto the line through the screen centre along the drag direction, keeping
			// its distance from the centre.
			Vector3D diff = n * Vector3D.Dot(n, pos - center);
			pos = center + diff.normalized * Vector3D.Distance(ref pos, ref center);

			// Sphere centre; normalised offsets from it are surface directions.
			Vector3D proj = Vector3D.forward * CameraDistance;

			Vector3D v11 = Vector3D.back;
			Vector3D v22 = Vector3D.back;
			if (HitTestOnSphere(pos, out v11, mouseCoef)
				&& HitTestOnSphere(pos - delta, out v22, mouseCoef)) {
				v1 = (v11 - proj).normalized;
				v2 = (v22 - proj).normalized;
				return true;
			}

			// Same widened ray as in OnBegin, used when the ray scale stored at touch start
			// misses.
			double angle = Math.Asin(MathEx.clamp01(ColliderRadius / CameraDistance));
			double newMouseCoef = Math.Tan(angle) / (Tan * Mathf.Max(Screen.width, Screen.height) / Screen.height);

			if (HitTestOnSphere(pos, out v11, newMouseCoef)
				&& HitTestOnSphere(pos - delta, out v22, newMouseCoef)) {
				v1 = (v11 - proj).normalized;
				v2 = (v22 - proj).normalized;
				return true;
			}
			
			return false;
		}
	}
}
