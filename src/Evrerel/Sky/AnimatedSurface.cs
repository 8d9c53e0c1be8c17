/*
 * A surface exposing a privately set Progress value and an animationEnded callback.
 */
using System;

namespace Evrerel.Sky {
    public class AnimatedSurface:BaseSurface {
        public virtual float Progress { get; private set;}

        public Action animationEnded;
    }
}
