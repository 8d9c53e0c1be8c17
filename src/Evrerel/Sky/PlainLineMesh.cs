/*
 * Builds a line mesh from a run of trajectory points. Each point becomes a quad of four coincident
 * vertices. The neighbouring points are packed into the normals and tangents, and a corner code
 * goes into uv. The object is moved to the current position so that vertex values stay small. The
 * arrays are reused while they are big enough.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class PlainLineMesh : LineMesh
    {
        public PlainLineMesh()
        {
        }

        public void GenerateMesh(SortedDictionary<int, Vector3D> pos, int from, int n, Vector3D current)
        {
            if (pos.Count == 0)
                return;
            // Vertices are made relative to current in double before the float cast, so large
            // absolute coordinates do not lose precision in the mesh.
            Vector3 cam = current;
            transform.position = cam;

            // Arrays only ever grow, so a shorter run reuses the larger buffers and leaves stale
            // entries past 4·n.
            if (vertices == null || 4 * n > vertices.Length)
            {
                vertices = new Vector3[4 * n];
                normals = new Vector3[4 * n];
                tangents = new Vector4[4 * n];
            }
            for (int i = 0; i < n; ++i)
            {
                // Points are read by key (i + from) % n, and the last slot is always current
                // itself. For example, n = 3 and from = 1 reads keys 1 and 2, then current.
                Vector3 pv = i != n - 1 ? (Vector3)(pos[(i + from) % n] - cam) : (Vector3)(current - cam);
                vertices[i * 4] = pv;
                vertices[i * 4 + 1] = pv;
                vertices[i * 4 + 2] = pv;
                vertices[i * 4 + 3] = pv;
            }
            // Neighbour data needs a second point; with n of 1 the normals and tangents keep
            // whatever the arrays already held.
            if (n > 1)
            {
                for (int i = 0; i < n; ++i)
                {
                    // Normals carry the previous point; the first point has none, so the next
                    // point is mirrored about it (2·v0 − v1).
                    Vector3 vn = i > 0 ? vertices[i * 4 - 4] : 2 * vertices[i * 4] - vertices[i * 4 + 4];
                    normals[i * 4] = vn;
                    normals[i * 4 + 1] = vn;
                    normals[i * 4 + 2] = vn;
                    normals[i * 4 + 3] = vn;
                    // Tangents carry the next point, mirrored from the previous one for the last
                    // point, with the point index stored in w.
                    Vector4 vt = i < n - 1 ? vertices[i * 4 + 4] : 2 * vertices[i * 4] - vertices[i * 4 - 4];
                    vt.w = i;
                    tangents[i * 4] = vt;
                    tangents[i * 4 + 1] = vt;
                    tangents[i * 4 + 2] = vt;
                    tangents[i * 4 + 3] = vt;
                }
            }
            meshFilter.mesh.vertices = vertices;
            meshFilter.mesh.normals = normals;
            meshFilter.mesh.tangents = tangents;
            // The uv pattern is identical for every quad, so it is only rebuilt and assigned when
            // the array has to grow.
            if (uv == null || 4 * n > uv.Length)
            {
                uv = new Vector2[4 * n];
                for (int i = 0; i < n; ++i)
                {
                    uv[i * 4] = new Vector2(-1, -1);
                    uv[i * 4 + 1] = new Vector2(-1, 1);
                    uv[i * 4 + 2] = new Vector2(1, -1);
                    uv[i * 4 + 3] = new Vector2(1, 1);
                }
                meshFilter.mesh.uv = uv;
            }

            // Unlike the other arrays, indices must equal 6·n exactly, because every entry becomes
            // part of a drawn triangle; each quad is the two triangles (0,1,2) and (2,1,3).
            if (indices == null || 6 * n != indices.Length)
            {
                indices = new int[6 * n];
                for (int i = 0; i < n; ++i)
                {
                    indices[6 * i + 0] = 4 * i + 0;
                    indices[6 * i + 1] = 4 * i + 1;
                    indices[6 * i + 2] = 4 * i + 2;
                    indices[6 * i + 3] = 4 * i + 2;
                    indices[6 * i + 4] = 4 * i + 1;
                    indices[6 * i + 5] = 4 * i + 3;
                }
                meshFilter.mesh.triangles = indices;
            }

            meshFilter.mesh.RecalculateBounds();

            meshRenderer.material.SetInt("_From", pos.Count - 1);
            meshRenderer.material.SetInt("_FirstVisible", 0);
            meshRenderer.material.SetInt("_LastVisible", pos.Count - 1);
        }
    }
}
