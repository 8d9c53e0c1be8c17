/*
 * Displays a galaxy whose model mesh is chosen by galaxy type and whose body brightness depends on
 * how the galaxy's local axes line up with the direction to it. Start reads the galaxy record
 * before anything else, because both LoadResources and Update read info. Update computes
 * brightnessCorrection and then hands over to the model base class.
 */
namespace Evrerel.Sky
{
  using System;
  using System.IO;
  using MathLib;
  using UnityEngine;

  public class GalaxyGameObject : DeepSpaceModelGameObject
  {
    private DSOGalaxyInfo info;

    protected override void Start()
    {
      info = ObjectsDB.GetDSOGalaxyInfo(dso.id);
      base.Start();
      // Halves the scale, cancelling the doubling in DeepSpaceModelGameObject.Start, so galaxies
      // keep their original scale.
      transform.localScale /= 2;
    }

    protected override void Update()
    {
      float mul = 1;
      // Outside types 7 to 10, mul is the absolute alignment between the direction to the galaxy
      // and its local up axis, floored at 0.2. Types 7 to 10 keep mul at 1.
      if ((int)info.Type < 7 || (int)info.Type > 10)
      {
        Vector3D v = dso.position;
        float value1 = Vector3.Dot((Vector3)v.normalized, transform.localRotation * Vector3.up);
        mul = Mathf.Max(Mathf.Abs(value1), 0.2f);
      }
      // Above type 10, mul is also multiplied by the alignment with the local right axis, floored
      // at 0.45. For example, 0.5 * 0.6 = 0.3 becomes 0.45.
      if ((int)info.Type > 10)
      {
        float value2 = Vector3.Dot((Vector3)dso.position.normalized, transform.localRotation * Vector3.right);
        mul = Mathf.Max(mul * Mathf.Abs(value2), 0.45f);
      }
      // The factor is 5 for types up to 6 or from 15, and 2.5 otherwise. For example, type 3 with
      // mul 0.2 gives 0.2 * 5 * 0.1 = 0.1.
      float additional = (int)info.Type <= 6 || (int)info.Type >= 15 ? 5f : 2.5f;
      brightnessCorrection = mul * additional * 0.1f;
      base.Update();
    }

    protected override void LoadResources()
    {
      string resourcePathPrefix = PathManager.DSOPathPrefix();

      // DSO Model
      string lodMeshName = Path.Combine(resourcePathPrefix, Path.Combine("DSO/Mesh", "Galaxy_" + info.type));
      ResourceSourceType resourceSource = ResourceSourceType.LocalAssetBundle;
      LodMeshLoadParams meshParams = new LodMeshLoadParams
      {
        CustomFullName = lodMeshName
      };
      var onLodMeshLoaded = new Action<LodResource<Mesh>>((mesh) =>
      {
        // Without an assigned meshFilter, the loaded mesh is not applied and ResourcesLoaded is
        // not reported.
        if (mesh != null && meshFilter != null)
        {
          lodMesh = mesh;
          meshFilter.mesh = lodMesh.Asset;
          ResourcesLoaded();
        }
      });
      LodResourceLoadWork<LodResource<Mesh>> loadingMeshWork = LodResourceLoader.MainLoader
        .EnqueueLoadMeshAsyncWithParams(resourceSource, meshParams, onLodMeshLoaded);
      if (loadingMeshWork.IsCompleted)
      {
        onLodMeshLoaded(loadingMeshWork.LoadedResource);
      }
    }
  }
}
