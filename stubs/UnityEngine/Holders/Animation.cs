// Stand-in for UnityEngine.Animation, AnimationState and WrapMode (headless): states are kept and flagged, nothing is animated.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Animation : Behaviour, IEnumerable {
        internal List<AnimationState> states = new List<AnimationState>();

        public IEnumerator GetEnumerator() {
            return states.GetEnumerator();
        }

        /// <summary>
        /// Only enables the named state; unlike Unity, states already playing in the same layer are
        /// not stopped.
        /// </summary>
        public bool Play(string animation) {
            foreach (AnimationState state in states) {
                if (state.name == animation) {
                    state.enabled = true;
                    return true;
                }
            }
            return false;
        }
    }

    public class AnimationState {
        public string name { get; set; }
        public bool enabled { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public enum WrapMode {
        Loop = 2
    }
}
