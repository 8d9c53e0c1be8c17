// Stand-in for UnityEngine.Sprite (headless): just the texture it cuts from.
namespace UnityEngine {
    public class Sprite : Object {
        public Texture2D texture { get; internal set; }
    }
}
