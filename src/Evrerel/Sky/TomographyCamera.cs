/*
 * After the attached camera renders, draws the assigned mesh with the material's first pass into
 * renderTexture, after clearing it to transparent colour. It then leaves isReady set, which
 * TomographyGameObject waits for before showing that texture. Start fixes the camera at z = -2,
 * looking along +z, with a square aspect.
 */
namespace Evrerel.Sky
{
  using UnityEngine;

  public class TomographyCamera : MonoBehaviour
  {
    public Material material = null;
    public Mesh mesh = null;
    public RenderTexture renderTexture = null;
    public bool isReady = false;

    void Start()
    {
      transform.position = new Vector3(0, 0, -2);
      transform.rotation = Quaternion.LookRotation(Vector3.forward);
      GetComponent<Camera>().aspect = 1.0f;
    }

    void OnPostRender()
    {
      // Nothing is drawn, and isReady stays unchanged, until both material and mesh are assigned.
      if (material != null && mesh != null)
      {
        isReady = true;
        Graphics.SetRenderTarget(renderTexture);
        GL.Clear(false, true, Color.clear);
        material.SetPass(0);
        Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
      }
    }
  }
}
