// Stand-in for UnityEngine.MeshFilter (headless): holds the mesh; .mesh makes the filter its own copy the first time, like Unity.
namespace UnityEngine {
    public class MeshFilter : Component {
        Mesh _sharedMesh;
        Mesh _ownMesh;
        int _ownerId;   // who made _ownMesh: a copy made by Instantiate makes its own again

        public Mesh sharedMesh {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        public Mesh mesh {
            get {
                if (_sharedMesh == null) {
                    _sharedMesh = new Mesh();
                } else if (!ReferenceEquals(_sharedMesh, _ownMesh) || _ownerId != GetInstanceID()) {
                    _sharedMesh = _sharedMesh.Duplicate();
                }
                _ownMesh = _sharedMesh;
                _ownerId = GetInstanceID();
                return _sharedMesh;
            }
            set {
                _sharedMesh = value;
                _ownMesh = value;
                _ownerId = GetInstanceID();
            }
        }
    }
}
