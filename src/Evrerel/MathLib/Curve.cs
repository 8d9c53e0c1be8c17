namespace Evrerel.MathLib {
    /// <summary>
    /// Easing of an animated value: Linear, or NonLinear (smoothstep ease-in-out).
    /// </summary>
    public enum Curve {
        Linear,
        NonLinear
    }
}
