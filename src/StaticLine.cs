/*
 * Builds a line mesh with one quad per input point, all four corners on the point, and packs each
 * point's neighbours into normals (previous) and tangents (next, with an end flag in w). Awake
 * must run first, since it ensures a MeshRenderer with the assigned material and a MeshFilter
 * holding a new mesh. GenerateMesh reuses its arrays across calls, growing vertices, normals,
 * tangents and uv only when too small. It refills colors and indices when their length no longer
 * matches the point count.
 */
using UnityEngine;
using Evrerel.MathLib;

// "Static" - so no dynamic mesh updates
public class StaticLine : MonoBehaviour
{
    public Material material;

    protected MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    protected Vector3[] vertices;
    protected Vector3[] normals;
    protected Vector4[] tangents;
    protected Vector2[] uv;
    protected Color[] colors;
    protected int[] indices;

    public float lineWidth = 10;
    public Color[] lineColors = new Color[] { Color.white, Color.red };
    /// <summary>
    /// Chooses how end neighbours are made: wrapping around, or mirrored past the ends with end
    /// flags in tangent w.
    /// </summary>
    public bool cyclic = true;

    public float? infoFade;

    protected virtual void GenerateMesh(Vector3[] pos)
    {
        // Null or empty input leaves the previous mesh untouched.
        if (null == pos || 0 == pos.Length) 
        {
            return;
        }

        int quadCount = pos.Length; // pos.Length - 1 segments

        if (vertices == null || 4 * quadCount > vertices.Length)
        {
            vertices = new Vector3[4 * quadCount];
            normals = new Vector3[4 * quadCount];
            tangents = new Vector4[4 * quadCount];
        }

        for (int i = 0; i != quadCount; ++i)
        {
            Vector3 p = pos[i];

            vertices[i * 4] = p;
            vertices[i * 4 + 1] = p;
            vertices[i * 4 + 2] = p;
            vertices[i * 4 + 3] = p;
        }

        if (quadCount > 1)
        { 
            // Open ends get a mirrored neighbour: for points (0,0,0), (1,0,0), (3,0,0) the fake
            // previous is (−1,0,0) and the fake next (5,0,0); a cyclic line uses the last and
            // first points instead.
            Vector3 dummyBeg = !cyclic ? 2 * vertices[0] - vertices[4] : vertices[4 * (quadCount - 1)];
            Vector3 dummyEnd = !cyclic ? 2 * vertices[4 * (quadCount - 1)] - vertices[4 * (quadCount - 2)] : vertices[0];

            for (int i = 0; i != quadCount; ++i)
            {
                Vector3 l = (i > 0) ? vertices[i * 4 - 4] : dummyBeg;
                normals[i * 4] = l;
                normals[i * 4 + 1] = l;
                normals[i * 4 + 2] = l;
                normals[i * 4 + 3] = l;
                
                Vector3 r = (i < quadCount - 1) ? vertices[i * 4 + 4] : dummyEnd;
                Vector4 rr = r;
                // w is 1 on the first point and −1 on the last of an open line, 0 everywhere else.
                rr.w = (!cyclic && (i <= 0 || i >= quadCount - 1)) ? ((0 == i) ? 1 : -1) : 0;
                tangents[i * 4] = rr;
                tangents[i * 4 + 1] = rr;
                tangents[i * 4 + 2] = rr;
                tangents[i * 4 + 3] = rr;               
            }
        } // otherwise can skip normals and tangents and get some performance

        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;

        if (colors == null || 4 * quadCount != colors.Length)
        {
            if (colors == null || 4 * quadCount > colors.Length)
            {
                colors = new Color[4 * quadCount];
            }

            for (int i = 0; i != quadCount; ++i)
            {
                // Colours repeat through lineColors by point index, so the defaults alternate
                // white and red.
                Color col = lineColors[Evrerel.MathLib.MathEx.Remainder(i, lineColors.Length)];

                colors[i * 4] = col;
                colors[i * 4 + 1] = col;
                colors[i * 4 + 2] = col;
                colors[i * 4 + 3] = col;
            }

            meshFilter.mesh.colors = colors;
        }


        // UV corners (−1,−1) to (1,1) never depend on the points, so they are written only when
        // the buffer grows.
        if (uv == null || 4 * quadCount > uv.Length)
        {
            uv = new Vector2[4 * quadCount];

            for (int i = 0; i < quadCount; i++)
                {
                uv[i * 4 + 0] = new Vector2(-1, -1);
                uv[i * 4 + 1] = new Vector2(-1, 1);
                uv[i * 4 + 2] = new Vector2(1, -1);
                uv[i * 4 + 3] = new Vector2(1, 1);
            }

            meshFilter.mesh.uv = uv;
        }

        // Assigning triangles also recalculates bounds in Unity, so RecalculateBounds is called
        // only when the indices are left unchanged.
        if (indices == null || 6 * quadCount != indices.Length)
        {
            indices = new int[6 * quadCount];

            for (int i = 0; i != quadCount; ++i)
            {
                indices[6 * i] = i * 4;
                indices[6 * i + 1] = i * 4 + 1;
                indices[6 * i + 2] = i * 4 + 2;
                indices[6 * i + 3] = i * 4 + 2;
                indices[6 * i + 4] = i * 4 + 1;
                indices[6 * i + 5] = i * 4 + 3;
            }

            meshFilter.mesh.triangles = indices;
        }
        else
        { 
            meshFilter.mesh.RecalculateBounds();
        }
    }

    protected virtual void Awake() 
    {
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        // The material asset is assigned as shared rather than instanced per renderer.
        meshRenderer.sharedMaterial = material;

        meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
            meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = new Mesh();
    }
}
