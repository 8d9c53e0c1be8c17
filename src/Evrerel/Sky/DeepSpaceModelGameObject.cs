/*
 * Renders a deep-sky object as a mesh whose point scale and orientation are passed to the shader
 * as material properties. Start doubles the local scale and seeds the shader's minimum scale and
 * rotation. Update derives the same size measure S as the image objects and grows the points with
 * it. It passes the object's rotation relative to the viewer and multiplies the body alpha by
 * brightnessCorrection, which subclasses may set before calling base.Update.
 */
namespace Evrerel.Sky
{
  using MathLib;
  using UnityEngine;

  public class DeepSpaceModelGameObject : DeepSpaceGameObject
  {
    public MeshFilter meshFilter = null;
    public float pointSize = 18.0f;
    public float fadeSizeRate = 4.0f;
    protected LodResource<Mesh> lodMesh = null;
    public float brightnessCorrection = 1.0f;

    protected override void Start()
    {
      base.Start();
      transform.localScale *= 2;
      meshRenderer.material.SetFloat("_MinScale", StarsScript.MinRadius);
      meshRenderer.material.SetMatrix("_Rotation", Matrix4x4.identity);
    }

    protected override void Update()
    {
      base.Update();
      SkyCoreBase.UpdateMatrix(ref mvp1, Vector3D.zero, transform.localToWorldMatrix, 0.5, 1);
      UpdateTransform(meshRenderer);
      float S = (SkyCoreBase.Viewer.PixelSize(dso) - (fadePointColorRate + 1) * dso.MinPixelSize) / dso.MinPixelSize;
      // Points grow linearly from zero to full pointSize as S goes from 0 to fadeSizeRate. For
      // example, S = 2 with fadeSizeRate 4 gives half of pointSize.
      float size = Mathf.Clamp01(S / fadeSizeRate);
      meshRenderer.material.SetFloat("_Scale", size * pointSize * Utils.PixelScale(1));
      // Removes the viewer's rotation, so the shader receives the object's orientation in the
      // viewer's frame.
      QuaternionD r = (QuaternionD.Inverse(SkyCoreBase.Viewer.Rotation) * transform.rotation);
      meshRenderer.material.SetMatrix("_Rotation", Matrix4x4.TRS(Vector3.zero, r, Vector3.one));
      float m = Mathf.Clamp01(S / fadeColorRate);
      m *= bodyOpacity;
      float visible = !SkyCoreBase.IsBusy(dso) ? Mathf.Clamp01((S + fadePointColorRate) / fadePointColorRate) : 1.0f;
      float p = visible - m;
      UpdateColor(color, p, m * brightnessCorrection);
    }
  }
}
