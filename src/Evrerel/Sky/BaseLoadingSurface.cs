/*
 * Ties a surface to a resource loader component that is found lazily on the same object. Loading
 * and unloading are delegated to that loader, readiness mirrors it, and material updates run each
 * frame only once it is ready.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class BaseLoadingSurface : BaseSurface
	{
		protected BaseResourceLoaderObject loader
		{
			get
			{
				if (_loader == null)
				{
					_loader = gameObject.GetComponent<BaseResourceLoaderObject>();
				}

				return _loader;
			}
		}

		private BaseResourceLoaderObject _loader;
		
		protected virtual void LoadingComplete(int lod)
		{
			UpdateTransformation();
			UpdateMaterial();
		}

		
		protected override void Update()
		{
			base.Update();
			if (loader.IsReady)
			{
				UpdateMaterial();
			}
		}

		
		public override void LoadResources()
		{
			loader.LoadResources();
		}

		public override void UnloadResources()
		{
			loader.UnloadResources();
		}

		public override bool IsReady => loader.IsReady;
	}
}
