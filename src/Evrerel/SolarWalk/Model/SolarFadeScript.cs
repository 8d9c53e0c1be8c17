using System;
using UnityEngine;

namespace Evrerel.SolarWalk {
    // Fades the space scene out and in around a landing on a planet's surface: alpha goes to 0
    // (space hidden) or 1 over duration seconds, then the callback is told it finished.
    public class SolarFadeScript : MonoBehaviour {
        public float duration = 0.5f;
        // 1 shows space, 0 hides it.
        public float alpha = 1.0f;

        private float target = 1.0f;
        private Action<bool> done;

        public void FadeSpaceInAnimated(Action<bool> finished) {
            Begin(1.0f, finished);
        }

        public void FadeSpaceOutAnimated(Action<bool> finished) {
            Begin(0.0f, finished);
        }

        private void Begin(float to, Action<bool> finished) {
            // A fade still running is cut short: its callback learns it did not finish.
            if (done != null)
                done(false);
            target = to;
            done = finished;
            enabled = true;
        }

        void Update() {
            float step = Time.deltaTime / duration;
            alpha = Mathf.Abs(target - alpha) <= step ? target : alpha + Mathf.Sign(target - alpha) * step;
            if (alpha == target && done != null) {
                Action<bool> finished = done;
                done = null;
                finished(true);
            }
        }
    }
}
