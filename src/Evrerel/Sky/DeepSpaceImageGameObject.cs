/*
 * Draws a deep-sky object as a flat textured image and cross-fades it between its point form and
 * its body form, using its on-screen size and the viewer's field of view. LoadResources queues two
 * asynchronous loads from the local asset bundle, one for the main texture and one for the alpha
 * texture. Each callback keeps only the first texture it receives, and only while point is
 * non-null. UpdateTextures binds both textures to the material and reports ResourcesLoaded only
 * once both are present. Update recomputes the matrix and the two alphas every frame.
 */
namespace Evrerel.Sky
{
  using System;
  using System.IO;
  using MathLib;
  using UnityEngine;

  public class DeepSpaceImageGameObject : DeepSpaceGameObject
  {
    protected LodResource<Texture> lodTexture = null;
    protected LodResource<Texture> lodAlphaTexture = null;
    public float fadeFovRate = 40f;
    public float fadeFovMax = 0.7f;

    protected override void Start()
    {
      base.Start();
    }

    protected override void Update()
    {
      base.Update();
      SkyCoreBase.UpdateMatrix(ref mvp1, Vector3D.zero, transform.localToWorldMatrix, 0.5, 1);
      UpdateTransform(meshRenderer);
      // S counts how many MinPixelSize units the object's pixel size lies above
      // (fadePointColorRate + 1) * MinPixelSize. For example, with fadePointColorRate 1,
      // MinPixelSize 10 and a pixel size of 50, S = (50 - 20) / 10 = 3.
      float S = (SkyCoreBase.Viewer.PixelSize(dso) - (fadePointColorRate + 1) * dso.MinPixelSize) / dso.MinPixelSize;
      // The body alpha rises from 0 at S = 0 to 1 at S = fadeColorRate, and is then scaled by
      // bodyOpacity.
      float m = Mathf.Clamp01(S / fadeColorRate);
      m *= bodyOpacity;
      // Point visibility rises from 0 at S = -fadePointColorRate to 1 at S = 0. It is pinned to 1
      // while the sky core reports the object as busy.
      float visible = !SkyCoreBase.IsBusy(dso) ? Mathf.Clamp01((S + fadePointColorRate) / fadePointColorRate) : 1.0f;
      // The point takes whatever visibility the body does not use, so p + m equals visible.
      float p = visible - m;
      // The field-of-view fade applies only once the main texture is stored. With fadeFovRate 40
      // and fadeFovMax 0.7, a field of view of 60 gives 1 - 0.5 = 0.5, a view of 68 or wider
      // bottoms out at 0.3, and a view of 40 or narrower gives 1.
      float fovVisible = lodTexture != null ? 1.0f - Mathf.Clamp((float)(SkyCoreBase.Viewer.UniversalFieldOfView - fadeFovRate) / fadeFovRate, 0.0f, fadeFovMax) : 1.0f;
      UpdateColor(color, p * fovVisible, m * fovVisible);
    }

    public override void Rotate(QuaternionD rotation)
    { }

    protected override void LoadResources()
    {
      string resourcePathPrefix = PathManager.DSOPathPrefix();

      // DSO Texture
      string lodMainTextureName = Path.Combine(resourcePathPrefix, Path.Combine("DSO/Main", dso.name));
      ResourceSourceType resourceSource = ResourceSourceType.LocalAssetBundle;
      LodTextureLoadParams mainTextureParams = new LodTextureLoadParams
      {
        CustomFullName = lodMainTextureName
      };
      var onDsoTextureLoaded = new Action<LodResource<Texture>>((texture) =>
      {
        // The lodTexture == null test makes a second delivery of the callback, whether direct or
        // from the loader, leave the stored texture unchanged.
        bool canApply = texture != null && lodTexture == null && point != null;
        if (canApply)
        {
          lodTexture = texture;
          UpdateTextures();
        }
      });
      LodResourceLoadWork<LodResource<Texture>> loadingTextureWork = LodResourceLoader.MainLoader
        .EnqueueLoadTextureAsyncWithParams(resourceSource, mainTextureParams, onDsoTextureLoaded);
      // Work that has already finished has its callback run here, so the texture can be applied in
      // the same frame.
      if (loadingTextureWork.IsCompleted)
      {
        onDsoTextureLoaded(loadingTextureWork.LoadedResource);
      }

      // DSO Alpha texture
      string lodAlphaTextureName = Path.Combine(resourcePathPrefix, Path.Combine("DSO/Alpha", dso.name));
      LodTextureLoadParams alphaTextureParams = new LodTextureLoadParams
      {
        CustomFullName = lodAlphaTextureName
      };
      var onAlphaTextureLoaded = new Action<LodResource<Texture>>((alphaTexture) =>
      {
        bool canApply = alphaTexture != null && lodAlphaTexture == null && point != null;
        if (canApply)
        {
          lodAlphaTexture = alphaTexture;
          UpdateTextures();
        }
      });
      loadingTextureWork = LodResourceLoader.MainLoader
        .EnqueueLoadTextureAsyncWithParams(resourceSource, alphaTextureParams, onAlphaTextureLoaded);
      if (loadingTextureWork.IsCompleted)
      {
        onAlphaTextureLoaded(loadingTextureWork.LoadedResource);
      }
    }

    protected void UpdateTextures()
    {
      // The material is touched only when both textures are present, so whichever load finishes
      // last triggers the binding.
      if (lodTexture != null && lodAlphaTexture != null)
      {
        meshRenderer.material.SetTexture("_MainTex", lodTexture.Asset);
        meshRenderer.material.SetTexture("_AlphaTex", lodAlphaTexture.Asset);
        ResourcesLoaded();
      }
    }
  }
}
