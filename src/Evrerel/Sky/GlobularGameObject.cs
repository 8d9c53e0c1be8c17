/*
 * Loads the model mesh for a globular cluster, picked by the cluster's concentration index from
 * the object database. The callback assigns the mesh to meshFilter and reports ResourcesLoaded. It
 * runs straight away when the loader reports the work already complete. Scaling, fading and
 * rotation come from DeepSpaceModelGameObject.
 */
namespace Evrerel.Sky
{
  using System;
  using System.IO;
  using UnityEngine;

  public class GlobularGameObject : DeepSpaceModelGameObject
  {
    protected override void LoadResources()
    {
      var dsoInfo = ObjectsDB.GetDSOGlobularInfo(dso.id);
      string resourcePathPrefix = PathManager.DSOPathPrefix();

      // DSO Model
      string lodName = Path.Combine(resourcePathPrefix, Path.Combine("DSO/Mesh", "Globular_" + dsoInfo.concentrationIndex));
      ResourceSourceType resourceSource = ResourceSourceType.LocalAssetBundle;
      LodMeshLoadParams meshParams = new LodMeshLoadParams
      {
        CustomFullName = lodName
      };
      var onLodMeshLoaded = new Action<LodResource<Mesh>>((mesh) =>
      {
        if (mesh != null && meshFilter != null)
        {
          lodMesh = mesh;
          meshFilter.mesh = lodMesh.Asset;
          ResourcesLoaded();
        }
      });
      LodResourceLoadWork<LodResource<Mesh>> loadingWork = LodResourceLoader.MainLoader
        .EnqueueLoadMeshAsyncWithParams(resourceSource, meshParams, onLodMeshLoaded);
      if (loadingWork.IsCompleted)
      {
        onLodMeshLoaded(loadingWork.LoadedResource);
      }
    }
  }
}
