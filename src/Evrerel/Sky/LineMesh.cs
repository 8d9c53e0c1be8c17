/*
 * Builds a ribbon mesh for a trajectory polyline in which every point becomes four coincident
 * vertices. The neighbouring points are packed into normals and tangents so the material's shader
 * can spread those vertices into screen-space quads of lineWidth and dotWidth. Awake must run
 * first, since it creates the renderer, the filter and the mesh. GenerateBaseMesh stores the
 * geometry relative to basePos, taken from the current position, and then calls RefreshParameters.
 * RefreshParameters places the transform and passes the index range to the material. Update pushes
 * widths, which are scaled by the pixel scale, and alpha-scaled colours every frame.
 */
namespace Evrerel.Sky
{
  using MathLib;
  using UnityEngine;

  public class LineMesh : MonoBehaviour
  {
    public ITrajectoryObject trajectoryObject;

    public IViewer viewer;
    public float lineWidth = 10.0f;
    public float dotWidth = 10.0f;
    public Color lineColor = Color.white;
    public Color dotColor = Color.white;
    public Material material;
    protected MeshFilter meshFilter;
    protected MeshRenderer meshRenderer;
    protected Vector3[] vertices;
    protected Vector3[] normals;
    protected Vector4[] tangents;
    protected Vector2[] uv;
    protected int[] indices;
    protected int firstVertexIndex;
    public float alpha = 1;
    protected Vector3D basePos = Vector3.zero;

    protected void Awake()
    {
      meshRenderer = gameObject.GetComponent<MeshRenderer>();
      if (meshRenderer == null)
      {
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
      }
      meshRenderer.material = material;
      meshFilter = gameObject.GetComponent<MeshFilter>();
      if (meshFilter == null)
      {
        meshFilter = gameObject.AddComponent<MeshFilter>();
      }
      // Each LineMesh owns a fresh Mesh, which GenerateBaseMesh later overwrites in place.
      meshFilter.mesh = new Mesh();
    }
    public virtual void GenerateMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift)
    {
      GenerateBaseMesh(pos, from, firstVisible, lastVisible, current, trajectoryShift);
    }

    protected void GenerateBaseMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift)
    {
      int count = pos.Count;
      // With fewer than two points, the buffers are emptied and the mesh is cleared. basePos and
      // the material parameters are left as they were.
      if (count < 2)
      {
        vertices = new Vector3[0];
        normals = new Vector3[0];
        tangents = new Vector4[0];
        uv = new Vector2[0];
        indices = new int[0];
        meshFilter.mesh.Clear();
        return;
      }
      basePos = current;
      // pos is addressed by absolute index starting at FirstIndex, so loop index i reads pos[i +
      // firstVertexIndex].
      firstVertexIndex = pos.FirstIndex;
      // The vertex, normal and tangent buffers are reallocated only when 4 * count exceeds their
      // length.
      if (vertices == null || 4 * count > vertices.Length)
      {
        vertices = new Vector3[4 * count];
        normals = new Vector3[4 * count];
        tangents = new Vector4[4 * count];
      }
      for (int i = 0; i != count; ++i)
      {
        var position = (Vector3)(pos[i + firstVertexIndex] - basePos);
        vertices[i * 4] = position;
        vertices[i * 4 + 1] = position;
        vertices[i * 4 + 2] = position;
        vertices[i * 4 + 3] = position;
      }

      for (int i = 0; i != count; ++i)
      {
        // A normal carries the previous point. For the first point this is mirrored through the
        // point, 2 * p0 - p1: with p0 = (0,0,0) and p1 = (1,0,0) it is (-1,0,0).
        Vector3 prev = i > 0 ? vertices[i * 4 - 4] : 2 * vertices[i * 4] - vertices[i * 4 + 4];
        normals[i * 4] = prev;
        normals[i * 4 + 1] = prev;
        normals[i * 4 + 2] = prev;
        normals[i * 4 + 3] = prev;
        // A tangent carries the next point in xyz, mirrored the same way for the last point. Its w
        // holds the point's absolute index.
        Vector4 next = (i < count - 1 ? vertices[i * 4 + 4] : 2 * vertices[i * 4] - vertices[i * 4 - 4]);
        next.w = i + firstVertexIndex;
        tangents[i * 4] = next;
        tangents[i * 4 + 1] = next;
        tangents[i * 4 + 2] = next;
        tangents[i * 4 + 3] = next;
      }
      meshFilter.mesh.vertices = vertices;
      meshFilter.mesh.normals = normals;
      meshFilter.mesh.tangents = tangents;

      // The UVs mark the four corners (-1,-1), (-1,1), (1,-1) and (1,1) of each quad. The pattern
      // never changes, so they are rewritten only when the buffer grows.
      if (uv == null || 4 * count > uv.Length)
      {
        uv = new Vector2[4 * count];

        for (int i = 0; i < count; i++)
        {
          {
            uv[i * 4] = new Vector2(-1, -1);
            uv[i * 4 + 1] = new Vector2(-1, 1);
            uv[i * 4 + 2] = new Vector2(1, -1);
            uv[i * 4 + 3] = new Vector2(1, 1);
          }
        }
        meshFilter.mesh.uv = uv;
      }

      // Indices are rebuilt whenever their length differs from 6 * count. Each point gets
      // triangles (0,1,2) and (2,1,3) over its four vertices.
      if (indices == null || 6 * count != indices.Length)
      {
        indices = new int[6 * count];
        for (int i = 0; i != count; ++i)
        {
          indices[6 * i] = 4 * i;
          indices[6 * i + 1] = 4 * i + 1;
          indices[6 * i + 2] = 4 * i + 2;
          indices[6 * i + 3] = 4 * i + 2;
          indices[6 * i + 4] = 4 * i + 1;
          indices[6 * i + 5] = 4 * i + 3;
        }
        meshFilter.mesh.triangles = indices;
      }
      // All four vertices sit on the point itself, so the recalculated bounds cover only the
      // polyline and not the widened ribbon.
      meshFilter.mesh.RecalculateBounds();
      RefreshParameters(from, firstVisible, lastVisible, current, trajectoryShift);
    }

    public virtual void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift)
    {
      // The mesh is placed at basePos + shift. _FromPoint is current relative to basePos: it is
      // zero right after GenerateBaseMesh, but it moves when this is called later with a new
      // current.
      transform.position = (Vector3)(basePos + shift);
      meshRenderer.material.SetInt("_From", from);
      meshRenderer.material.SetInt("_FirstVisible", firstVisible);
      meshRenderer.material.SetInt("_LastVisible", lastVisible);
      meshRenderer.material.SetVector("_FromPoint", (Vector3)(current - basePos));
    }

    public virtual void AllowToBeCycled(bool value)
    {
    }

    private Color ApplyAlpha(Color color, float coef)
    {
      // Scales the colour's own alpha. For example, a colour with alpha 0.5 and coef 0.4 ends up
      // at 0.2.
      color.a = color.a * coef;
      return color;
    }

    public virtual void Update()
    {
      meshRenderer.material.SetFloat("_DotWidth", dotWidth * Utils.PixelScale());
      meshRenderer.material.SetFloat("_LineWidth", lineWidth * Utils.PixelScale());
      meshRenderer.material.SetColor("_DotColor", ApplyAlpha(dotColor, alpha));
      meshRenderer.material.SetColor("_LineColor", ApplyAlpha(lineColor, alpha));
    }
  }
}
