using System;
using UnityEngine;

namespace Evrerel.MathLib {
    /// <summary>
    /// A value animated from src to target over a duration in seconds, advanced by Update(dt).
    /// Current is always src..target at the eased Progress, so setting target during a run
    /// retargets it and setting src = target fixes the value.
    /// </summary>
    public abstract class AnimatedEntity<T> {
        public delegate void OnFinishDelegate();

        public T src;
        public T target;
        public OnFinishDelegate OnFinish;

        Curve curve = Curve.Linear;
        float duration;
        float time;
        bool processing;

        public bool Processing { get { return processing; } }

        /// <summary>
        /// Elapsed fraction of the duration, 0..1 (1 when there is no animation).
        /// </summary>
        public float Progress { get { return duration > 0 ? Math.Min(1f, time / duration) : 1f; } }

        public T Current {
            get {
                float p = Progress;
                if (curve == Curve.NonLinear)
                    p = p * p * (3 - 2 * p);
                return Interpolate(src, target, p);
            }
        }

        /// <summary>
        /// Starts moving to target from src. A duration of 0 or less sets the value at once and
        /// calls OnFinish before returning.
        /// </summary>
        public void StartAnimation(T target, T src, Curve curve, float duration) {
            this.target = target;
            this.src = src;
            this.curve = curve;
            this.duration = duration;
            time = 0;
            processing = true;
            if (duration <= 0)
                Finish();
        }

        public void StopAnimation() {
            processing = false;
        }

        /// <summary>
        /// Advances by dt seconds and returns the current value; OnFinish is called once when the
        /// end is reached.
        /// </summary>
        public T Update(float dt) {
            if (processing) {
                time += dt;
                if (time >= duration)
                    Finish();
            }
            return Current;
        }

        void Finish() {
            time = duration;
            processing = false;
            if (OnFinish != null)
                OnFinish();
        }

        protected abstract T Interpolate(T from, T to, float t);
    }

    public class AnimatedFloat : AnimatedEntity<float> {
        protected override float Interpolate(float from, float to, float t) {
            return from + (to - from) * t;
        }
    }

    public class AnimatedQuaternion : AnimatedEntity<Quaternion> {
        protected override Quaternion Interpolate(Quaternion from, Quaternion to, float t) {
            return Quaternion.Slerp(from, to, t);
        }
    }

    public class AnimatedVector4D : AnimatedEntity<Vector4D> {
        protected override Vector4D Interpolate(Vector4D from, Vector4D to, float t) {
            return new Vector4D(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t,
                from.z + (to.z - from.z) * t, from.w + (to.w - from.w) * t);
        }
    }
}
