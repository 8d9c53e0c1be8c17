/*
 * Forwards scene queries to delegates that other code assigns on one shared instance, and builds a
 * double-precision model-view-projection matrix. Every static accessor except Viewer dereferences
 * _instance directly. Instance must therefore have been read once, and the matching delegate field
 * assigned, before those accessors are used. UpdateMatrix takes the viewer's rotation and Tan
 * through Viewer and combines them with the screen aspect, the observer position and an object
 * matrix in static scratch arrays. It then writes a rescaled float copy into the caller's matrix.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    public class SkyCoreBase {
        private static SkyCoreBase _instance = null;
        /// <summary>
        /// Created on first read; later reads return the same object.
        /// </summary>
        public static SkyCoreBase Instance {
            get {
                if (_instance == null)
                    _instance = new SkyCoreBase();
                return _instance;
            }
        }

        public static Vector3D NavigatorPosition {
            get {
                return _instance.GetNavigatorPosition();
            }
        }

        public static Vector3D NavigatorCenter {
            get {
                return _instance.GetNavigatorCenter();
            }
        }

        public static QuaternionD NavigatorLookRotation {
            get {
                return _instance.GetNavigatorLookRotation();
            }
        }

        /// <summary>
        /// This is the only accessor that yields null instead of throwing when no instance exists.
        /// </summary>
        public static IViewer Viewer {
            get {
                return _instance != null ? _instance.GetViewer() : null;
            }
        }

        public static SkyObject SelectedObject {
            get {
                return _instance.GetSelectedObject();
            }
        }

        public static bool ProjectionHighQuality {
            get {
                return _instance.GetProjectionHighQuality();
            }
        }

        /// <summary>
        /// Compares by reference against four holders in order. Viewer must be non-null, because
        /// its TrackedObject is read whenever the selected object does not match.
        /// </summary>
        public static bool IsBusy(SkyObject obj) {
            return obj == SelectedObject || obj == Viewer.TrackedObject || obj == InfoState.skyObject || obj == InfoState.prevSkyObject;
        }

        public static void SurfaceEnabled(BaseSurface surface) {
            _instance.OnSurfaceEnabled(surface);
        }

        public static void SurfaceDisabled(BaseSurface surface) {
            _instance.OnSurfaceDisabled(surface);
        }

        /// <summary>
        /// Each static accessor above invokes one of these fields, so invoking one that was never
        /// assigned throws a NullReferenceException.
        /// </summary>
        public GetVector3DDelegate GetNavigatorPosition;
        public GetVector3DDelegate GetNavigatorCenter;
        public GetQuaternionDDelegate GetNavigatorLookRotation;
        public GetViewerDelegate GetViewer;
        public GetSkyObjectDelegate GetSelectedObject;
        public GetBoolDelegate GetProjectionHighQuality;
        public SurfaceStateChanged OnSurfaceEnabled;
        public SurfaceStateChanged OnSurfaceDisabled;

        public delegate Vector3D GetVector3DDelegate();
        public delegate QuaternionD GetQuaternionDDelegate();
        public delegate IViewer GetViewerDelegate();
        public delegate SkyObject GetSkyObjectDelegate();
        public delegate bool GetBoolDelegate();
        public delegate void SurfaceStateChanged(BaseSurface surface);

        /// <summary>
        /// Matrices are 16-element row-major arrays, with element row*4+col. trans, rot and
        /// perspective start as identity, and UpdateMatrix overwrites only some entries, so the
        /// rest keep their identity values.
        /// </summary>
        private static double[] trans = Identity();
        private static double[] rot = Identity();
        private static double[] perspective = Identity();
        private static double[] worldToCameraMatrix = new double[16];
        private static double[] cam = new double[16];
        private static double[] mvp = new double[16];

        private static double[] Identity() {
            return new double[] { 1, 0, 0, 0,
                                  0, 1, 0, 0,
                                  0, 0, 1, 0,
                                  0, 0, 0, 1 };
        }

        public static void UpdateMatrix(ref Matrix4x4 mvp1, Vector3D observer, Matrix4x4 objectMatrix, double near, double farmnear) {
            // Entries 3, 7 and 11 form the translation column, which moves the observer to the
            // origin.
            trans[3] = -observer.x;
            trans[7] = -observer.y;
            trans[11] = -observer.z;

            QuaternionD rotation = Viewer.Rotation;

            // These entries are the transpose of the usual unit-quaternion rotation matrix, which
            // is the inverse rotation, turning world directions into the viewer's frame.
            rot[0] = 1 - 2 * (rotation.y * rotation.y + rotation.z * rotation.z);
            rot[1] = 2 * (rotation.x * rotation.y + rotation.z * rotation.w);
            rot[2] = 2 * (rotation.x * rotation.z - rotation.y * rotation.w);

            rot[4] = 2 * (rotation.x * rotation.y - rotation.z * rotation.w);
            rot[5] = 1 - 2 * (rotation.x * rotation.x + rotation.z * rotation.z);
            rot[6] = 2 * (rotation.y * rotation.z + rotation.x * rotation.w);

            rot[8] = 2 * (rotation.x * rotation.z + rotation.y * rotation.w);
            rot[9] = 2 * (rotation.y * rotation.z - rotation.x * rotation.w);
            rot[10] = 1 - 2 * (rotation.x * rotation.x + rotation.y * rotation.y);

            // Translates first, then rotates. Negating row 2 (elements 8 to 11) flips view z, so
            // points in front of the viewer get negative z, which the -1 in perspective[14] turns
            // into positive w.
            MultMatrix(rot, trans, ref worldToCameraMatrix);
            for (int i = 2 * 4; i != 3 * 4; i++)
                worldToCameraMatrix[i] = -worldToCameraMatrix[i];

            // The inverse of Viewer.Tan scales y, and x is further scaled by height/width;
            // 1080/1920 gives 0.5625 when Viewer.Tan is 1.
            double tan = 1 / Viewer.Tan;
            double heigth = tan * Screen.height / Screen.width;
            // With near 1 and farmnear 99, q is 100/99: a point at view z -1 gets depth 0 and one
            // at z -100 gets depth 1 after division by w.
            double q = near / farmnear + 1;
            perspective[0] = heigth;
            perspective[5] = tan;
            perspective[10] = -q;
            perspective[11] = -near * q;
            perspective[14] = -1;
            perspective[15] = 0;

            MultMatrix(perspective, worldToCameraMatrix, ref cam);
            MultMatrix(cam, objectMatrix, ref mvp);

            // Dividing all 16 entries by the largest magnitude scales x, y, z and w alike, so the
            // projected point is unchanged while the values stay small for the float copy. For
            // example, a largest entry of 2000 divides everything by 2000.
            double maxMvp = 0;
            for (int i = 0; i != 16; i++)
                maxMvp = Math.Max(maxMvp, Math.Abs(mvp[i]));
            if (maxMvp > 1)
                for (int i = 0; i != 16; i++)
                    mvp[i] /= maxMvp;

            int n = 0;
            for (int i = 0; i != 4; i++)
                for (int j = 0; j != 4; j++) {
                    mvp1[i, j] = (float)mvp[n];
                    ++n;
                }
        }

        /// <summary>
        /// mult must be a different array from a and b, because results are written while the rest
        /// of the product still reads a and b.
        /// </summary>
        private static void MultMatrix(double[] a, double[] b, ref double[] mult) {
            for (int i = 0; i != 4; i++) {
                for (int j = 0; j != 4; j++) {
                    double sum = 0;
                    for (int n = 0; n != 4; n++)
                        sum += a[i * 4 + n] * b[j + n * 4];
                    mult[i * 4 + j] = sum;
                }
            }
        }

        /// <summary>
        /// The same product, with b read through Unity's [row, column] indexer.
        /// </summary>
        private static void MultMatrix(double[] a, Matrix4x4 b, ref double[] mult) {
            for (int i = 0; i != 4; i++) {
                for (int j = 0; j != 4; j++) {
                    double sum = 0;
                    for (int n = 0; n != 4; n++)
                        sum += a[i * 4 + n] * b[n, j];
                    mult[i * 4 + j] = sum;
                }
            }
        }
    }
}
