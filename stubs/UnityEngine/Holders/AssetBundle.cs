// Stand-in for UnityEngine.AssetBundle (headless): a bundle holds nothing, LoadAsset gives null (callers fall back to Resources).
using System;

namespace UnityEngine {
    public class AssetBundle : Object {
        public Object LoadAsset(string name, Type type) {
            return null;
        }
    }
}
