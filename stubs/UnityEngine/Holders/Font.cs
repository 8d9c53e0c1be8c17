// Stand-in for UnityEngine.Font (headless): no glyph atlas, so textureRebuilt never fires.
using System;

namespace UnityEngine {
    public class Font : Object {
        public static event Action<Font> textureRebuilt;
    }
}
