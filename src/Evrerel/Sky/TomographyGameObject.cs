/*
 * Shows a nebula as its image and, in info mode, cross-fades to a tomography view rendered
 * off-screen. Entering info mode starts loading a tomography material and grid mesh. Once both are
 * set, CheckInfoBody creates a render texture and activates tomographyCamera, which draws into it.
 * When the camera reports isReady, the texture goes onto infoBody and showTomography drives fade
 * towards 1. UpdateColor then lowers the image body's alpha by fade. After info mode ends, fade
 * falls back to 0, and only then are the texture, the loaded resources and both objects released
 * or deactivated. Rotate stores tomographyRotation, which is pushed to the camera material every
 * frame while infoBody is active.
 */
namespace Evrerel.Sky
{
  using System;
  using System.IO;
  using MathLib;
  using UnityEngine;

  public class TomographyGameObject : DeepSpaceImageGameObject
  {
    private LodResource<Material> lodMaterial = null;
    private LodResource<Mesh> lodMesh = null;
    private bool lastIsInfoMode = false;

    public DSONebulaInfo info = null;
    public TomographyCamera tomographyCamera = null;
    public GameObject infoBody = null;
    public Renderer infoBodyRenderer = null;
    public RenderTexture renderTexture = null;
    private Quaternion tomographyRotation;

    private bool showTomography = false;

    public float fade = 0;

    protected override void Start()
    {
      base.Start();
    }

    protected override void Update()
    {
      // fade is moved towards 1 or 0 by MathEx.go_to with a step of half the frame time.
      MathEx.go_to(ref fade, showTomography ? 1 : 0, Time.deltaTime / 2);
      // Below quality 2, CheckInfoBody never runs, so info mode never shows tomography.
      if (TomographyAvailability.SupportTomography)
      {
        CheckInfoBody();
      }

      base.Update();
      // infoBody must be assigned, because it is read every frame.
      if(infoBody.gameObject.activeSelf)
      {
        SkyCoreBase.UpdateMatrix(ref mvp1, Vector3D.zero, infoBody.transform.localToWorldMatrix, 0.5, 1);
        UpdateTransform(infoBodyRenderer);
        UpdateTomographyRotation();
      }
    }

    public override void Rotate(QuaternionD rotation)
    {
      if (info != null)
      {
        // tomographyRotation combines the inverse of the object's rotation, the requested rotation
        // and the conjugate of the base rotation. It is ignored until info has been fetched.
        tomographyRotation = Quaternion.Inverse(transform.rotation) * (Quaternion)rotation * Mathfx.Conjugate(info.BaseRotation);
      }
    }

    private void UpdateTomographyRotation()
    {
      // The camera material receives the inverse of tomographyRotation.
      var mat = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(tomographyRotation), Vector3.one);
      tomographyCamera.material.SetMatrix("_Rotation", mat);
    }

    private void CheckInfoBody()
    {
      // Loading is started only on the transition into info mode, not on every frame in it.
      if (InfoState.isInfoMode != lastIsInfoMode)
      {
        lastIsInfoMode = InfoState.isInfoMode;
        if (InfoState.isInfoMode)
        {
          LoadInfoResources();
        }
      }
      // The inactive-camera test keeps this setup to once per activation. lodMesh is read
      // alongside lodMaterial because the load callback sets both together.
      if (InfoState.isInfoMode && lodMaterial != null && !tomographyCamera.gameObject.activeSelf)
      {
        if (info == null)
        {
          info = ObjectsDB.GetDSONebulaInfo(dso.id);
        }
        tomographyRotation = Mathfx.Conjugate(info.BaseRotation);
        int rwidth = (TomographyAvailability.SupportFullTomographyTexture ? 256 : 128);
        // The render texture is a square of 256 or 128 pixels, with no depth buffer.
        renderTexture = new RenderTexture(rwidth, rwidth, 0);
        tomographyCamera.material = lodMaterial.Asset;
        tomographyCamera.mesh = lodMesh.Asset;
        tomographyCamera.renderTexture = renderTexture;
        tomographyCamera.isReady = false;
        // With the full grid mesh, the shader fade is half of info.fade.
        tomographyCamera.material.SetFloat("_Fade", TomographyAvailability.SupportFullTomographyGrid ? info.fade / 2.0f : info.fade);
        UpdateTomographyRotation();
        tomographyCamera.gameObject.SetActive(true);
      }
      // The texture is shown only after the camera has drawn into it. The body starts with a clear
      // colour so that UpdateColor fades it in.
      if (InfoState.isInfoMode && lodMaterial != null && tomographyCamera.gameObject.activeSelf && !infoBody.gameObject.activeSelf && tomographyCamera.isReady)
      {
        infoBodyRenderer.material.SetTexture("_MainTex", renderTexture);
        infoBody.transform.localScale = Vector3.one * info.scale;
        infoBody.transform.position = info.position;
        infoBodyRenderer.material.SetColor("_Color", Color.clear);
        infoBody.gameObject.SetActive(true);
        showTomography = true;
      }
      // Re-entering info mode while the body is still shown resumes the fade-in.
      if (InfoState.isInfoMode && infoBody.gameObject.activeSelf && !showTomography)
      {
        showTomography = true;
      }
      // Leaving info mode only reverses the fade; cleanup waits below until fade is exactly 0.
      if (!InfoState.isInfoMode && fade != 0 && showTomography)
      {
        showTomography = false;
      }
      if (!InfoState.isInfoMode && fade == 0 && !showTomography)
      {
        lodMaterial = null;
        lodMesh = null;
        infoBody.gameObject.SetActive(false);
        infoBodyRenderer.material.SetTexture("_MainTex", null);
        tomographyCamera.gameObject.SetActive(false);
        tomographyCamera.material = null;
        tomographyCamera.mesh = null;
        tomographyCamera.renderTexture = null;
        if (renderTexture != null)
        {
          // The texture is released and then destroyed, and the camera's reference to it is
          // cleared first.
          renderTexture.Release();
          UnityEngine.Object.Destroy(renderTexture);
        }
        renderTexture = null;
      }
    }

    public override void UpdateColor(Color color, float pointAlpha, float bodyAlpha)
    {
      base.UpdateColor(color, pointAlpha, bodyAlpha);
      // Cross-fades only while tomography is active. For example, fade 0.25 gives the info body
      // 0.25 alpha and the image 0.75, the latter only once the camera is ready.
      if (lodMaterial != null && tomographyCamera.gameObject.activeSelf)
      {
        tomographyCamera.material.SetColor("_Color", color);
        infoBodyRenderer.material.SetColor("_Color", new Color(1, 1, 1, fade) * color);
        if (tomographyCamera.isReady)
        {
          meshRenderer.material.SetColor("_Color", new Color(1, 1, 1, 1 - fade) * color);
        }
      }
    }

    private void LoadInfoResources()
    {
      string resourcePathPrefix = PathManager.DSOPathPrefix();

      // Model
      string mainTextureName = Path.Combine("DSOTomography/Main", dso.name);
      // High quality loads the "GridFull" mesh; otherwise it loads "Grid".
      string lodMeshName = Path.Combine("DSOTomography/Mesh", "Grid" + (TomographyAvailability.SupportFullTomographyGrid ? "Full" : string.Empty));
      string lodMaterialName = "TomographyModel";
      var textureParams = new System.Collections.Generic.Dictionary<string, LodMaterialTextureLoadParams>();
      textureParams["Main"] = new LodMaterialTextureLoadParams { CustomFullName = Path.Combine(resourcePathPrefix, mainTextureName) };
      var meshParams = new LodMeshLoadParams { CustomFullName = Path.Combine(resourcePathPrefix, lodMeshName) };

      ResourceSourceType resourceSource = ResourceSourceType.LocalAssetBundle;
      var onModelLoaded = new Action<LodMeshAndMaterial>((meshAndMatRes) =>
      {
        // Results arriving after info mode has ended, or while point is null, are dropped.
        bool canApply = meshAndMatRes != null && point != null && InfoState.isInfoMode;
        if (canApply)
        {
          lodMaterial = meshAndMatRes.LodMaterial;
          lodMesh = meshAndMatRes.LodMesh;
        }
      });
      LodResourceLoadWork<LodMeshAndMaterial> loadingModelWork = LodResourceLoader.MainLoader
        .EnqueueLoadMeshAndMaterialAsyncWithParams(lodMaterialName, resourceSource, meshParams,
          new LodMaterialLoadParams { MaterialTextureNameToParams = textureParams }, onModelLoaded);
      // Work that has already finished runs its callback here, so setup can proceed on the next
      // CheckInfoBody pass.
      if (loadingModelWork.IsCompleted)
      {
        onModelLoaded(loadingModelWork.LoadedResource);
      }
    } 
  }
}
