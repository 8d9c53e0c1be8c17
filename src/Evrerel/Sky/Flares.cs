/*
 * Draws a lens-flare mesh whose screen placement, size and opacity follow the camera that is
 * drawing it. At startup the items are baked into a single mesh of quads. A handler on the body's
 * main-surface render event stores, for each camera id, the latest render info. When the renderer
 * is about to draw, OnWillRenderObject looks that record up, checks that the flare is inside the
 * viewport and not blocked by a collider, and passes position, angle, distance-based size and
 * opacity to the material. Update advances each camera's fade animation, so visibility changes
 * blend over a quarter second.
 */
namespace Evrerel.Sky {
    public class Flares : UnityEngine.MonoBehaviour {
        /// <summary>
        /// Must be assigned before Start, which subscribes to its main-surface render event.
        /// </summary>
        public BaseBody baseBody;
        public System.Collections.Generic.List<FlareItem> items = new System.Collections.Generic.List<FlareItem>();
        public float opacity = 0.5f;

        // additionalStuff
        UnityEngine.Material material;
        UnityEngine.MeshFilter meshFilter;
        UnityEngine.MeshRenderer meshRenderer;

        /// <summary>
        /// Per-camera state: the last render info received, the angle kept for when the flare sits
        /// at screen centre, and the fade value that is multiplied into opacity.
        /// </summary>
        class RenderInfo {
            internal BaseBody.WillRenderInfo info;
            internal float lastAngle;
            internal Evrerel.MathLib.AnimatedFloat visibilityAnim = new Evrerel.MathLib.AnimatedFloat();
            internal RenderInfo(Flares f) {
                // Starts at 0 with zero duration, so a newly seen camera begins with the flare
                // hidden and fades it in.
                visibilityAnim.StartAnimation(0, 0, Evrerel.MathLib.Curve.NonLinear, 0);
            }
        }
        /// <summary>
        /// Keyed by camera id. The list holds the same objects so Update can advance them without
        /// enumerating the dictionary. Entries are never removed.
        /// </summary>
        System.Collections.Generic.Dictionary<int, RenderInfo> cameras = new System.Collections.Generic.Dictionary<int, RenderInfo>();
        System.Collections.Generic.List<RenderInfo> renderInfoList
            = new System.Collections.Generic.List<RenderInfo>();
        /// <summary>
        /// One band of a piecewise-linear distance table: between prevDistance and distance,
        /// opacity and size are interpolated from the previous entry's values to this entry's
        /// values.
        /// </summary>
        class VisibilityInfo {
            internal float prevDistance;
            internal float distance;
            internal float opacity;
            internal float size;
            internal float prevOpacity;
            internal float prevSize;
            internal float GetOpacity(float d) {
                // InverseLerp clamps to 0..1, so a distance outside the band yields the nearest
                // end value. Example: 15500 falls in the 23500 band (prev 7500, 0.08, 0.3), giving
                // a = 0.5, opacity 0.19 and size 0.225.
                var a = UnityEngine.Mathf.InverseLerp(prevDistance, distance, d);
                return UnityEngine.Mathf.Lerp(prevOpacity, opacity, a);
            }
            internal float GetSize(float d) {
                var a = UnityEngine.Mathf.InverseLerp(prevDistance, distance, d);
                return UnityEngine.Mathf.Lerp(prevSize, size, a);
            }
        }

        /// <summary>
        /// Distances must ascend, because the lookup takes the first entry whose distance exceeds
        /// the query. The first entry's prev fields stay 0, so below 5000 opacity is 0 and size
        /// grows from 0 toward 0.3.
        /// </summary>
        VisibilityInfo[] visibilityArray = new VisibilityInfo[] {
            new VisibilityInfo(){
                distance = 5000,
                opacity = 0,
                size = 0.3f,
            },
            new VisibilityInfo() {
                distance = 7500,
                opacity = 0.08f,
                size = 0.3f
            },
            new VisibilityInfo() {
                distance = 23500,
                opacity = 0.3f,
                size = 0.15f
            },
            new VisibilityInfo() {
                distance = 936677,
                opacity = 0.2f,
                size = 0.1f
            },
            new VisibilityInfo() {
                distance = 10000000,
                opacity = 0.15f,
                size = 0.1f
            },
        };
        /// <summary>
        /// Used instead of the normal table while orrery mode is on; its distances must also
        /// ascend.
        /// </summary>
        VisibilityInfo[] visibilityArrayOrrery = new VisibilityInfo[] {
            new VisibilityInfo() {
                distance = 5000,
                opacity = 0,
                size = 0.3f
            },
            new VisibilityInfo() {
                distance = 7500,
                opacity = 0.1f,
                size = 0.2f
            },
            new VisibilityInfo() {
                distance = 15000,
                opacity = 0.2f,
                size = 0.15f
            },
            new VisibilityInfo() {
                distance = 40000,
                opacity = 0.15f,
                size = 0.1f
            },
        };
        /// <summary>
        /// Copies each entry's predecessor values into its prev fields. This must run before any
        /// interpolation, which is why Start calls it for both tables. Index 0 is skipped and keeps
        /// zeros.
        /// </summary>
        void InitArray(VisibilityInfo[] arr) {
            for(int i = 1; i < arr.Length; ++i) {
                var prevInfo = arr[i-1];
                var info = arr[i];
                info.prevDistance = prevInfo.distance;
                info.prevOpacity = prevInfo.opacity;
                info.prevSize = prevInfo.size;
            }
        }

        void Start() {
            // The material is created first because RegenerateMeshes assigns its texture.
            material = Helper.CreateTempMaterial("Evrerel/Flares");
            meshFilter = Helper.GetOrAddComponent<UnityEngine.MeshFilter>(gameObject, true);
            meshRenderer = Helper.GetOrAddComponent<UnityEngine.MeshRenderer>(gameObject, true);
            meshRenderer.material = material;
            RegenerateMeshes();
            baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            InitArray(visibilityArray);
            InitArray(visibilityArrayOrrery);
        }

        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj) {
            RenderInfo ri;
            // The first event for a camera creates its state and adds it to the list, so Update
            // starts animating it. Later events only replace the stored info.
            if(!cameras.ContainsKey(obj.cameraId)) {
                RenderInfo a = new RenderInfo(this);
                cameras[obj.cameraId] = a;
                ri = a;
                renderInfoList.Add(ri);
            } else {
                ri = cameras[obj.cameraId];
            }
            ri.info = obj;
        }

        VisibilityInfo GetVisibilityInfoByDistance(float distance) {
            // Walks the active table in ascending order and picks the first band whose limit the
            // distance falls below.
            foreach(var item in Evrerel.SolarWalk.States.isOrreryMode ? visibilityArrayOrrery : visibilityArray) {
                if(distance < item.distance) {
                    return item;
                }
            }
            // Past the last band, the normal table's final entry is returned in either mode. For
            // example, an orrery distance of 50000 clamps to that entry's start values: opacity
            // 0.2, size 0.1.
            return visibilityArray[visibilityArray.Length-1];
        }

        void OnWillRenderObject() {
            float size = 0.15f;
            float opacity = 0f;
            // A camera never reported by the surface event falls through with opacity 0, hiding
            // the flare. The lookup depends on the event's cameraId equalling the camera's
            // instance ID.
            if(cameras.ContainsKey(UnityEngine.Camera.current.GetInstanceID())) {
                var ri = cameras[UnityEngine.Camera.current.GetInstanceID()];
                if(ri.info != null) { // we have a light source
                    var cam = UnityEngine.Camera.current;
                    var flarePosition = transform.position;
                    var cameraPosition = cam.transform.position;
                    // Viewport coordinates: x and y lie in 0..1 on screen, and z is positive in
                    // front of the camera. The next line maps x and y to -1..1, so the screen
                    // centre becomes zero.
                    var sourcePosition = cam.WorldToViewportPoint(flarePosition);
                    var sunPositionXY = (UnityEngine.Vector2)sourcePosition*2f - UnityEngine.Vector2.one;
                    bool visible = sourcePosition.z > 0 && sourcePosition.x >= 0 && sourcePosition.y >= 0 && sourcePosition.x <= 1f && sourcePosition.y <= 1f;
                    if(visible) { // do raycasting fine-check
                        var ray = new UnityEngine.Ray(cameraPosition, (flarePosition - cameraPosition).normalized);
                        // Any collider hit along the ray counts as blocking, with no distance
                        // limit.
                        bool blocked = UnityEngine.Physics.Raycast(ray);
                        if(blocked) {
                            visible = false;
                        }
                    }
                    material.SetVector("_SunPosition", sunPositionXY);
                    material.SetFloat("_CameraAspect", cam.aspect);
                    // At exact screen centre there is no direction, so the previous frame's angle
                    // is reused. Otherwise the angle is the direction from centre plus 45 degrees;
                    // for example, a point straight to the right gives π/4.
                    if(sunPositionXY == UnityEngine.Vector2.zero) {
                        material.SetFloat("_Angle", ri.lastAngle);
                    } else {
                        ri.lastAngle = UnityEngine.Mathf.Atan2(sunPositionXY.y, sunPositionXY.x) + UnityEngine.Mathf.PI/4;
                        material.SetFloat("_Angle", ri.lastAngle);
                    }
                    float dist = (cameraPosition - flarePosition).magnitude;
                    var visInfo = GetVisibilityInfoByDistance(dist);
                    size = visInfo.GetSize(dist);
                    opacity = visInfo.GetOpacity(dist);
                    material.SetFloat("_Size", size);
                    float visibility = visible ? 1f : 0f;
                    // The fade restarts only when its target flips. It then runs linearly from the
                    // current value for 0.25, so a visibility change blends instead of popping.
                    if(!UnityEngine.Mathf.Approximately(ri.visibilityAnim.target, visibility)) {
                        ri.visibilityAnim.StartAnimation(visibility, ri.visibilityAnim.Current, Evrerel.MathLib.Curve.Linear, 0.25f);
                    }
                } else {
                    // Without render info the flare fades out; opacity is already 0 on this path.
                    if(!UnityEngine.Mathf.Approximately(ri.visibilityAnim.target, 0)) {
                        ri.visibilityAnim.StartAnimation(0, ri.visibilityAnim.Current, Evrerel.MathLib.Curve.Linear, 0.25f);
                    }
                }
                // Scales the distance-based opacity by the fade value, which Update advances each
                // frame.
                opacity *= ri.visibilityAnim.Current;
            }
            // Reached for every camera, so an unknown camera gets the default size 0.15 and zero
            // opacity.
            material.SetFloat("_Size", size);
            material.SetFloat("_Opacity", opacity);
        }

        void Update() {
            // Advances the fade of every camera seen so far, whether or not that camera rendered
            // this frame.
            for(int i = 0; i != renderInfoList.Count; ++i) {
                renderInfoList[i].visibilityAnim.Update(UnityEngine.Time.deltaTime);
            }
        }

        void RegenerateMeshes() {
            UnityEngine.Texture tex = null;
            // calculate max size
            var maxSize = 0f;
            // Item sizes are normalized by the largest one; for example, sizes 2 and 0.5 become 1
            // and 0.25.
            foreach(var item in items) {
                if(item.size > maxSize)
                    maxSize = item.size;
            }

            Evrerel.UnityLib.ProceduralMesh.Clear();
            for(int i =0 ;i<items.Count;i++){
                var item = items[i];
                var uv = Helper.CalculateSpriteUV(item.sprite);
                // Each item adds four vertices. The four normals give the corner offsets and pair
                // in order with the four UV corners taken from the sprite rect.
                Evrerel.UnityLib.ProceduralMesh.PushPosition(item.size/maxSize, item.position, 0, 4);
                Evrerel.UnityLib.ProceduralMesh.PushColor(item.color, 4);
                Evrerel.UnityLib.ProceduralMesh.PushNormal(-1f,1f,0);
                Evrerel.UnityLib.ProceduralMesh.PushNormal(1f,1f,0);
                Evrerel.UnityLib.ProceduralMesh.PushNormal(-1f,-1f,0);
                Evrerel.UnityLib.ProceduralMesh.PushNormal(1f,-1f,0);
                Evrerel.UnityLib.ProceduralMesh.PushCoord1(uv.x,uv.y);
                Evrerel.UnityLib.ProceduralMesh.PushCoord1(uv.z,uv.y);
                Evrerel.UnityLib.ProceduralMesh.PushCoord1(uv.x,uv.w);
                Evrerel.UnityLib.ProceduralMesh.PushCoord1(uv.z,uv.w);
                // Only the last item's sprite texture ends up on the material, so every item
                // samples that one texture.
                tex = item.sprite.texture;
            }
            material.mainTexture = tex;
            Evrerel.UnityLib.ProceduralMesh.SplitQuads(UnityEngine.HideFlags.DontSave);
            // assume we have only one submesh
            for(int i=0, n = Evrerel.UnityLib.ProceduralMesh.Count; i < n; ++i) {
                // Each popped mesh replaces the previous one on the filter, so the last mesh
                // popped is the one drawn.
                var mesh = Evrerel.UnityLib.ProceduralMesh.Pop();
                // Bounds with float.MaxValue extents keep Unity from frustum-culling the mesh.
                mesh.bounds = new UnityEngine.Bounds(UnityEngine.Vector3.zero, new UnityEngine.Vector3(float.MaxValue, float.MaxValue, float.MaxValue));
                meshFilter.mesh = mesh;
            }
        }
    }
}
