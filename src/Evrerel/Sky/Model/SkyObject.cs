using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using SQLite;
using UnityEngine;

namespace Evrerel.Sky {
    // Root of every selectable thing in the sky. Scene unit is one Earth radius; realPosition is the
    // absolute (heliocentric ecliptic, orrery-scaled) position and position is realPosition less the
    // viewer's zero point (floating origin).
    public abstract class SkyObject {
        public int id { get; set; }
        public string name { get; set; }

        public Vector3D position;
        public Vector3D realPosition;

        protected SkyObjectType _type;
        protected string _tag;
        protected string title;
        protected string comment;
        protected IList<string> search;

        [Ignore]
        public ITrajectoryObject TrajectoryObject { get; protected set; }

        public virtual SkyObjectType type {
            get { return _type; }
        }

        public virtual string tag {
            get { return _tag != null ? _tag : name; }
        }

        public string idString {
            get { return id.ToString(); }
        }

        public bool IsElliptical {
            get { return type == SkyObjectType.Asteroid || type == SkyObjectType.Dwarf || type == SkyObjectType.Comet; }
        }

        public virtual string Title {
            get {
                if (title == null) {
                    string key = "name_" + tag;
                    string result = Localization.Localize(key, "name");
                    title = (result != key) ? result : name;
                }
                return title;
            }
        }

        public virtual string ShortTitle {
            get {
                string key = "shortname_" + idString;
                string result = Localization.Localize(key, "name");
                return (result != key) ? result : Title;
            }
        }

        public virtual string Comment {
            get { return comment; }
        }

        public virtual IList<string> Search {
            get {
                if (search == null) {
                    search = new List<string>();
                    string t = Title;
                    if (t != null)
                        search.Add(t);
                    if (name != null && name != t)
                        search.Add(name);
                }
                return search;
            }
        }

        public virtual string IconName {
            get { return null; }
        }

        public virtual string DefaultIconName {
            get { return IconName; }
        }

        public virtual Texture Icon {
            get { return null; }
        }

        // Degrees of field of view that frame the object.
        public virtual double targetFov {
            get { return 10; }
        }

        public virtual double TargetFov(Vector3D from, double JD) {
            return targetFov;
        }

        // Scene distance at which a fixed celestial-sphere object is placed.
        public virtual double fakeDistance {
            get { return 1e12; }
        }

        public virtual float GetMagnitude(SkyObject sun, double JD, INavigator navigator) {
            return float.NaN;
        }

        public virtual Vector3D GetDirection(IViewer viewer) {
            return GetDirection(viewer.Position);
        }

        public Vector3D GetDirection(Vector3D from) {
            return (position - from).normalized;
        }

        // Absolute (unscaled) position at JD, used for the observer's view of the object.
        protected virtual Vector3D AbsolutePosition(double JD) {
            return realPosition;
        }

        // Right ascension in hours as seen from an absolute observer position.
        public double GetRa(Vector3D observer) {
            return SkyUtils.WorldToRaDec(realPosition - observer).x;
        }

        // Declination in degrees as seen from an absolute observer position.
        public double GetDec(Vector3D observer) {
            return SkyUtils.WorldToRaDec(realPosition - observer).y;
        }

        public double GetAzimuth(double JD, INavigator navigator) {
            Vector3D dir = AbsolutePosition(JD) - (navigator.Center(JD) + navigator.Position(JD));
            return SkyUtils.Azimuth(dir, navigator.LookRotation(JD));
        }

        public double GetAltitude(double JD, INavigator navigator) {
            Vector3D dir = AbsolutePosition(JD) - (navigator.Center(JD) + navigator.Position(JD));
            return SkyUtils.Altitude(dir, navigator.Up(JD));
        }
    }
}
