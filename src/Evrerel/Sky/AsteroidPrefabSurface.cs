/*
 * Prefab surface for asteroids: it points its loader at the asteroid surface folder with the
 * body's level of detail, and gives every material the light direction in this surface's local
 * frame.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.Sky {
    public class AsteroidPrefabSurface : PrefabSurface {
        protected override void ConfigureLoader() {
            base.ConfigureLoader();
            var folderPath = PathManager.AsteroidSurfacePathPrefix();
            prefabLoader.sourcePath =
                Path.Combine(folderPath, prefabLoader.sourcePath + "_");
            prefabLoader.NeededLOD = baseBody.LODNumber;
        }

        protected override void UpdateMaterial() {
            // InverseTransformDirection turns the world light direction into this transform's
            // local axes, ignoring position.
            Vector3 invertLight = transform.InverseTransformDirection(baseBody.bodyObject.LightDirection);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform,
                (material) => {
                    material.SetVector("_LightDir", invertLight);
                });
        }
    }
}
