/*
 * Extension methods that answer position, rotation, parent and status questions for any SkyObject.
 * Most of them branch on whether the object is a SolarObject: solar objects delegate to their base
 * object or to the trajectory orbit active at a Julian date, while other objects fall back to the
 * shared starRotation model or to their stored positions. GetParent feeds the parent chains that
 * the two common-parent searches build in shared scratch lists. Several methods read TimeManager's
 * current JD instead of taking one as a parameter.
 */
using System;
using System.Collections.Generic;
using Evrerel.Sky;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.SolarWalk
{
    public static class SkyObjectExtensions
    {
        /// <summary>
        /// Rotation model shared by every non-solar object; GetLocalRotation evaluates it at the
        /// requested JD.
        /// </summary>
        public static RotationModel starRotation = new SimpleRotationModel(0, 90, 25.05f, true);
        /// <summary>
        /// True only for a SolarObject whose base-object orbit at jd has the Stationary orbit type;
        /// any other SkyObject gives false.
        /// </summary>
        public static bool IsStationarSolarObject(this SkyObject obj, double jd)
        {
            if (obj is SolarObject)
            {
                return (obj as SolarObject).baseObject.OrbitByJD(jd).orbitType == SolarOrbit.OrbitType.Stationary;
            }
            return false;
        }
        /// <summary>
        /// True only when the trajectory orbit that a SolarObject follows at jd uses
        /// LaunchBodyMath; non-solar objects give false.
        /// </summary>
        public static bool IsSolarObjectAtLaunch(this SkyObject obj, double jd)
        {
            if (obj is SolarObject)
            {
                return (obj as SolarObject).TrajectoryObject.TrajectoryOrbit(jd).bodyMath is LaunchBodyMath;
            }
            return false;
        }

        public static QuaternionD GetLocalRotation(this SkyObject obj, double jd)
        {
            if (obj is SolarObject)
            {
                return (obj as SolarObject).baseObject.GetLocalRotation(jd);
            }
            // Non-solar objects all use starRotation: the spin is multiplied with the equator
            // orientation, the product is conjugated and then passed through QuaternionD.Rh2Lh2.
            QuaternionD equa = starRotation.ComputeEquatorOrientation(jd);
            QuaternionD spin = starRotation.ComputeSpin(jd);
            return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(spin * equa));
        }
        public static string GetIconName(this SkyObject obj)
        {
            // Missions prefer an icon supplied by MissionDataProvider; a null or empty result
            // falls back to the object's own IconName, as every other type does.
            if (obj is MissionSolarObject)
            {
                string icon = MissionDataProvider.Instance.GetIcon(obj);
                if (string.IsNullOrEmpty(icon))
                {
                    return obj.IconName;
                }
                return icon;
            }
            return obj.IconName;
        }
        /// <summary>
        /// Reads the trajectory at TimeManager's current JD rather than at a given one, and returns
        /// null for non-solar objects.
        /// </summary>
        public static IBodyMath GetBodyMath(this SkyObject obj)
        {
            if (obj is SolarObject)
            {
                return (obj as SolarObject).TrajectoryObject.TrajectoryOrbit(TimeManager.Instance.JD).bodyMath;
            }
            return null;
        }
        /// <summary>
        /// Parent lookup goes through SkyCore.solar. Non-solar objects have no parent, which ends a
        /// parent chain.
        /// </summary>
        public static SkyObject GetParent(this SkyObject obj, double jd)
        {
            if (!(obj is SolarObject))
            {
                return null;
            }
            return SkyCore.solar.GetParentSolarObject(obj as SolarObject , jd);
        }
        /// <summary>
        /// Solar objects compute a heliocentric ecliptic position for jd; other objects ignore jd
        /// and return their stored realPosition.
        /// </summary>
        public static Vector3D GetScaledRealPosition(this SkyObject obj, double jd)
        {
            if (obj is SolarObject)
            {

                return (obj as SolarObject).baseObject.GetHeliocentricEclipticPosition(jd, true);
            }
            return obj.realPosition;
        }
        /// <summary>
        /// Stars use realPosition; every other type uses position.
        /// </summary>
        public static Vector3D GetPositionForZeroPoint(this SkyObject obj)
        {
            if (obj.type == SkyObjectType.Star)
            {
                return obj.realPosition;
            }
            return obj.position;
        }

        public static string Log(this SkyObject obj)
        {
            return obj != null ? obj.Title : "null";
        }
        /// <summary>
        /// Scratch lists reused by both common-parent methods; each call clears them before
        /// refilling, so their contents only mean something during one call.
        /// </summary>
        static List<SkyObject> parents1 = new List<SkyObject>();
        static List<SkyObject> parents2 = new List<SkyObject>();

        /// <summary>
        /// Builds each object's chain from itself up to the root, obj1's at JD1 and obj2's at JD2,
        /// then returns the first entry of obj1's chain that also appears in obj2's. Example:
        /// chains [A, B, C] and [D, B, C] give B. If obj1 itself lies in obj2's chain, obj1 is
        /// returned; with no shared entry the result is null.
        /// </summary>
        public static SkyObject GetCommonParentWithDifferentJD(this SkyObject obj1, SkyObject obj2, double JD1,double JD2)
        {
            parents1.Clear();
            SkyObject p1 = obj1;
            do
            {
                parents1.Add(p1);
                p1 = p1.GetParent(JD1);
            } while (p1 != null);
            parents2.Clear();
            SkyObject p2 = obj2;
            do
            {
                parents2.Add(p2);
                p2 = p2.GetParent(JD2);
            } while (p2 != null);
            SkyObject result = null;
            for (int i = 0; i < parents1.Count; i++)
            {
                if (parents2.Contains(parents1[i]))
                {
                    result = parents1[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same search as GetCommonParentWithDifferentJD, with both chains taken at TimeManager's
        /// current JD.
        /// </summary>
        public static SkyObject GetCommonParent(this SkyObject obj1, SkyObject obj2)
        {
            parents1.Clear();
            SkyObject p1 = obj1;
            do
            {
                parents1.Add(p1);
                p1 = p1.GetParent(TimeManager.Instance.JD);
            } while (p1 != null);
            parents2.Clear();
            SkyObject p2 = obj2;
            do
            {
                parents2.Add(p2);
                p2 = p2.GetParent(TimeManager.Instance.JD);
            } while (p2 != null);
            SkyObject result = null;
            for (int i = 0; i < parents1.Count; i++)
            {
                if (parents2.Contains(parents1[i]))
                {
                    result = parents1[i];
                    break;
                }
            }
            return result;
        }
        public static bool IsStationar(this SkyObject obj)
        {
            return IsStationarSolarObject( obj, TimeManager.Instance.JD);
        }

        /// <summary>
        /// Stationary or launching objects need a preflight even for a direct flight. Otherwise a
        /// direct flight returns false before the type checks, which require a preflight for
        /// satellites and for missions whose current trajectory uses BodyMath.
        /// </summary>
        public static bool PreflightRequired(this SkyObject obj, double JD, bool directFlight = false)
        {
            if (obj.IsStationarSolarObject(JD) == true)
            {
                return true;
            }
            if (obj.IsSolarObjectAtLaunch(JD) == true)
            {
                return true;
            }
            if (directFlight == true)
            {
                return false;
            }
            if (obj.type == SkyObjectType.Satellite)
            {
                return true;
            }
            // This test reads the trajectory at TimeManager's current JD, not at JD.
            if (obj.type == SkyObjectType.Mission && (obj as SolarObject).TrajectoryObject.TrajectoryOrbit(TimeManager.Instance.JD).bodyMath is Evrerel.Astronomy.BodyMath)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When no premium-access check is set, or the check reports access, nothing is locked.
        /// Otherwise satellites, asteroids, dwarfs, comets, missions and the object named Charon
        /// are locked.
        /// </summary>
        public static bool IsLocked(this SkyObject obj)
        {
            if (Unlocker.PremiumAccessEnabled == null)
                return false;
            if (Unlocker.PremiumAccessEnabled())
                return false;

            switch (obj.type)
            {
                case SkyObjectType.Satellite:
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                case SkyObjectType.Mission:
                    return true;
            }
            if (obj.name == "Charon")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Satellites, asteroids, dwarfs, comets, missions and the planet with id 10 are left out
        /// of the orrery; every other object is enabled.
        /// </summary>
        public static bool IsEnabledInOrrery(this SkyObject obj)
        {
            switch (obj.type)
            {
                case SkyObjectType.Satellite:
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                case SkyObjectType.Mission:
                    return false;
            }
            if (obj.type == SkyObjectType.Planet)
            {
                if (obj.id == 10)
                {
                    return false;
                }
            }
            return true;
        }

    }

}
