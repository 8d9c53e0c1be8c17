/*
 * Comet prefab surface: the loader source path goes under the comet prefix with a trailing
 * underscore and requests the body's LOD, and each material update sends the local-space light
 * direction to every prefab material.
 */
using UnityEngine;
using System.IO;

namespace Evrerel.Sky
{
	public class CometPrefabSurface : PrefabSurface
	{
		public CometPrefabSurface()
		{
		}

		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();

			string cometsPath = PathManager.CometSurfacePathPrefix();
			prefabLoader.sourcePath = Path.Combine(cometsPath, prefabLoader.sourcePath + "_");
			prefabLoader.NeededLOD = baseBody.LODNumber;
		}

		protected override void UpdateMaterial()
		{
			Vector3 invertLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
			Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetVector("_LightDir", invertLight));
		}
	}
}
