namespace Evrerel.MathLib {
    /// <summary>
    /// Integer width and height (picture sizes of the gallery data).
    /// </summary>
    public struct Vector2I {
        public int x;
        public int y;
    }
}
