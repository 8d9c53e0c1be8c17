/*
 * Points the LOD loader's mesh and texture paths at one folder: the comet prefix, then the type
 * identifier, then Default, or the object's tag for Custom models.
 */
using UnityEngine;
using System.IO;

namespace Evrerel.Sky
{
	public class CometSurface : SmallSurface
	{
		public CometSurface()
		{
		}

		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();

			string cometsPath = PathManager.CometSurfacePathPrefix();
			lodLoader.meshPath = Path.Combine(cometsPath, Path.Combine(solarObject.TypeIdentifier, solarObject.ObjectModelType != ModelType.Custom ? "Default" : solarObject.tag));
			lodLoader.texturesPath = Path.Combine(cometsPath, Path.Combine(solarObject.TypeIdentifier, solarObject.ObjectModelType != ModelType.Custom ? "Default" : solarObject.tag));
		}
	}
}
