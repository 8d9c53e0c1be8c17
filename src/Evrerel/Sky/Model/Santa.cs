using System.Collections.Generic;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky {
    // The Christmas sleigh circling the Earth (mission id 0, only in late December). It faces along
    // its path and speeds up for a few seconds when selected.
    public class Santa : MissionSolarObject {
        private const float BoostTime = 3.0f;
        private float accelerateTime = float.NegativeInfinity;

        public Vector3 scale = Vector3.one * 0.0002f;
        public double SurfaceRadius = 0.0005;

        public Santa(MissionData data) : base(data.id, data.name, new BaseSolarObject(data.name, new List<SolarOrbit>(), 10), true) {
            baseObject.orbits = new SantaOrbitBuilder().CreateOrbits(this, data, Objects.earth);
        }

        public void Accelerate() {
            accelerateTime = Time.realtimeSinceStartup;
        }

        // Above 0 for BoostTime seconds after Accelerate, falling from 2 to 0.
        public float boost {
            get {
                float t = Time.realtimeSinceStartup - accelerateTime;
                return t < BoostTime ? 2.0f * (1.0f - t / BoostTime) : 0.0f;
            }
        }

        public QuaternionD rotation {
            get {
                double JD = TimeManager.Instance.JD;
                Vector3D here = baseObject.GetHeliocentricEclipticPosition(JD);
                Vector3D ahead = baseObject.GetHeliocentricEclipticPosition(JD + 1.0 / 1440);
                Vector3D up = here - Objects.earth.baseObject.GetHeliocentricEclipticPosition(JD);
                return QuaternionD.LookRotation((ahead - here).normalized, up.normalized);
            }
        }
    }
}
