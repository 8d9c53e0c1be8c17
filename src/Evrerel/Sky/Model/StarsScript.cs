using System.Collections.Generic;
using UnityEngine;

// Named by `using StarMesh;` (OrbitTrajectoryObject.cs); the star mesh itself is StarsScript.StarMesh.
namespace StarMesh {
}

namespace Evrerel.Sky {
    // Draws the stars of the catalogue as a few meshes ("buffers"), brightest first: each star is a
    // quad of four vertices at its scene position with its size in uv2 and its colour in colors.
    // The meshes are built at Start under the child "Meshes" (or this object).
    public class StarsScript : MonoBehaviour {
        // One buffer of stars.
        public class StarMesh : MonoBehaviour {
            public MeshRenderer meshRenderer;
            public float scale = 1.0f;
            public float Alpha = 1.0f;
        }

        // Radius in pixels above which a star's drawn radius grows more slowly.
        public static float MinRadius = 3.0f;

        // Buffers hold stars up to these magnitudes; the last one the rest.
        private static readonly float[] BufferMagnitudes = { 1.0f, 2.5f, float.MaxValue };
        private static readonly Vector2[] Corners = { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(1, 1) };

        public StarMesh[] stars;
        public Mesh[] starMeshes;
        public int[] starCounts;
        // By star id: buffer << 14 | index in the buffer.
        public int[] bufferMap;

        private List<Star>[] buffers;
        // The constellations' figures, by constellation.
        private Dictionary<Constellation, StarGraph> graphs = new Dictionary<Constellation, StarGraph>();

        protected virtual void Start() {
            List<Star> all = new List<Star>();
            foreach (SkyObject obj in Objects.Instance.map[SkyObjectType.Star])
                all.Add((Star)obj);
            all.Sort((a, b) => a.magnitude.CompareTo(b.magnitude));

            int maxId = 0;
            foreach (Star star in all)
                maxId = Mathf.Max(maxId, star.id);
            bufferMap = new int[maxId + 1];

            buffers = new List<Star>[BufferMagnitudes.Length];
            for (int i = 0; i < buffers.Length; i++)
                buffers[i] = new List<Star>();
            foreach (Star star in all) {
                int b = 0;
                while (star.magnitude > BufferMagnitudes[b])
                    b++;
                bufferMap[star.id] = (b << 14) | buffers[b].Count;
                buffers[b].Add(star);
            }

            Transform parent = transform.Find("Meshes");
            if (parent == null)
                parent = transform;
            Material material = Resources.Load<Material>("Materials/Stars");
            stars = new StarMesh[buffers.Length];
            starMeshes = new Mesh[buffers.Length];
            starCounts = new int[buffers.Length];
            for (int b = 0; b < buffers.Length; b++) {
                GameObject go = new GameObject("Stars" + b);
                go.transform.SetParent(parent, false);
                go.AddComponent<MeshFilter>().mesh = starMeshes[b] = BuildMesh(buffers[b]);
                StarMesh starMesh = go.AddComponent<StarMesh>();
                starMesh.meshRenderer = go.AddComponent<MeshRenderer>();
                starMesh.meshRenderer.sharedMaterial = material;
                stars[b] = starMesh;
                starCounts[b] = buffers[b].Count;
            }

            // A figure for each constellation of the database, set from its stars.
            foreach (SkyObject obj in Objects.Instance.map[SkyObjectType.Constellation]) {
                GameObject go = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/StarGraph"));
                go.name = obj.name;
                go.transform.SetParent(transform, false);
                graphs[(Constellation)obj] = go.GetComponent<StarGraph>();
                graphs[(Constellation)obj].Set((Constellation)obj);
            }
        }

        private static Mesh BuildMesh(List<Star> list) {
            Vector3[] vertices = new Vector3[list.Count * 4];
            Vector2[] uv2 = new Vector2[list.Count * 4];
            Color[] colors = new Color[list.Count * 4];
            int[] triangles = new int[list.Count * 6];
            for (int i = 0; i < list.Count; i++) {
                Star star = list[i];
                float radius = star.MagnitudeIndex / 4.0f;
                for (int c = 0; c < 4; c++) {
                    vertices[4 * i + c] = (Vector3)star.realPosition;
                    uv2[4 * i + c] = Corners[c] * radius;
                    colors[4 * i + c] = star.color;
                }
                int[] quad = { 0, 1, 2, 2, 1, 3 };
                for (int t = 0; t < 6; t++)
                    triangles[6 * i + t] = 4 * i + quad[t];
            }
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv2 = uv2;
            mesh.colors = colors;
            mesh.triangles = triangles;
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(float.MaxValue, float.MaxValue, float.MaxValue));
            return mesh;
        }

        public Star GetStar(int buffer, int index) {
            return buffers[buffer][index];
        }

        // Sets the size multiplier of the buffers from the given one on.
        public void SetStarParameters(float scale, int fromBuffer) {
            for (int i = fromBuffer; i < stars.Length; i++)
                stars[i].scale = scale;
        }

        // Radii above MinRadius grow with the square root.
        public float FirstShaderRadius(float radius) {
            return MinRadius + Mathf.Sqrt(radius - MinRadius);
        }

        protected virtual void Update() {
            BaseUpdate();
        }

        // Stars fade with the info mode; the material gets the size and the fade.
        protected void BaseUpdate() {
            foreach (StarMesh who in stars) {
                who.Alpha = InfoState.infoFade;
                Material material = who.meshRenderer.material;
                material.SetFloat("_Scale", who.scale);
                material.SetFloat("_Alpha", who.Alpha);
                SetAdditionalParams(who);
            }
        }

        protected virtual void SetAdditionalParams(StarMesh who) {
        }

        // The figure of the constellation selected or shown in info is shown (its image too in info
        // mode) and the others fade out; its stars grow with the stars' magnitude factor.
        protected void UpdateGraphs(float magnitude) {
            foreach (KeyValuePair<Constellation, StarGraph> pair in graphs) {
                bool shown = pair.Key == InfoState.skyObject;
                pair.Value.UpdateParameters(shown || pair.Key == SkyCoreBase.SelectedObject, shown && InfoState.isInfoMode, magnitude);
            }
        }
    }

    // Marks the selected star: keeps at its position and grows in when selected.
    public class StarSelectedGameObject : MonoBehaviour {
        public Star CurrentStar;
        public float growTime = 0.3f;
        protected float selectionTime;

        protected virtual Vector3 GetStarPositionForMesh(Star currentStar) {
            return (Vector3)currentStar.position;
        }

        protected virtual void Update() {
            if (CurrentStar == null)
                return;
            transform.localPosition = GetStarPositionForMesh(CurrentStar);
            float grow = Mathf.Clamp01((Time.realtimeSinceStartup - selectionTime) / growTime);
            transform.localScale = Vector3.one * grow;
        }
    }
}
