// Stand-in for UnityEngine.Renderer and MeshRenderer (headless): holds the materials and enabled; .material makes the renderer its own copy the first time, like Unity.
namespace UnityEngine {
    public class Renderer : Component {
        // Arrays are replaced, never changed in place (a copy made by Instantiate may share them).
        Material[] _materials = new Material[0];
        Material[] _own = new Material[0];   // slot i holds the material if this renderer made it its own
        int _ownerId;                        // whose _own it is: a copy made by Instantiate makes its own again

        public Renderer() {
            enabled = true;
        }

        public bool enabled { get; set; }

        public Material sharedMaterial {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { SetSlot(0, value, false); }
        }

        // Setting it makes it this renderer's own (later gets return it, not a copy).
        public Material material {
            get { return Own(0); }
            set { SetSlot(0, value, true); }
        }

        public Material[] materials {
            get {
                Material[] result = new Material[_materials.Length];
                for (int i = 0; i < result.Length; i++) {
                    result[i] = Own(i);
                }
                return result;
            }
            set {
                Material[] own = Owned();
                Material[] newOwn = new Material[value.Length];
                for (int i = 0; i < value.Length; i++) {
                    if (System.Array.IndexOf(own, value[i]) >= 0) newOwn[i] = value[i];
                }
                _materials = (Material[])value.Clone();
                _own = newOwn;
            }
        }

        Material Own(int i) {
            if (i >= _materials.Length || _materials[i] == null) return null;
            if (!ReferenceEquals(_materials[i], Owned()[i])) {
                Material copy = new Material(_materials[i]);
                copy.name = _materials[i].name + " (Instance)";
                SetSlot(i, copy, true);
            }
            return _materials[i];
        }

        void SetSlot(int i, Material m, bool own) {
            Material[] materials = new Material[System.Math.Max(_materials.Length, i + 1)];
            Material[] owned = new Material[materials.Length];
            _materials.CopyTo(materials, 0);
            Owned().CopyTo(owned, 0);
            materials[i] = m;
            owned[i] = own ? m : null;
            _materials = materials;
            _own = owned;
        }

        Material[] Owned() {
            if (_ownerId != GetInstanceID()) {
                _own = new Material[_materials.Length];
                _ownerId = GetInstanceID();
            }
            return _own;
        }
    }

    public class MeshRenderer : Renderer {
    }
}
