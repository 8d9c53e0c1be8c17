/*
 * Bridges the image-loader interface to a Java plugin on Android. Each instance creates a named
 * GameObject with a dispatcher that survives scene loads, gets the plugin's shared Java instance,
 * and asks it to create a loader under the given index. Later calls pass that index on with a
 * texture name or native texture ID.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;
using Evrerel.Sky.HiRes;

namespace Evrerel.Sky.HiRes.Android
{
	public class ImageLoaderImpl : IImageLoaderImpl
	{
		public GameObject go;

		private AndroidJavaObject HDSurfaceLoaderPlugin;
		private string gameObjectName = "HDLoaderGameObject";


		public ImageLoaderImpl(int loaderIndex)
		{
			// A new instance starts with go null, so each loader gets its own object; index 3
			// gives the name HDLoaderGameObject3.
			if (go == null)
			{
				go = new GameObject();
				gameObjectName += loaderIndex;
				go.name = gameObjectName;
				go.AddComponent<HDSurfaceLoaderDispatcher>();
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
			
			using (AndroidJavaClass jc = new AndroidJavaClass ("com.renranix.solarwalk.HDSurfaceLoader")) 
			{
				HDSurfaceLoaderPlugin = jc.CallStatic<AndroidJavaObject>("instance");
			}
			HDSurfaceLoaderPlugin.Call("CreateImageLoader",loaderIndex);
		}

		public void Destroy(int index)
		{
			HDSurfaceLoaderPlugin.Call("Destroy", index);
		}

		
		public bool LoadImageData(int index , string textureName)
		{
			HDSurfaceLoaderPlugin.Call("LoadImageData", index, textureName);        
			// True is returned whatever the plugin call does.
			return true;
		}

		public bool LoadTexture(int index, int textureID)
		{
			HDSurfaceLoaderPlugin.Call("LoadImageTexture", index,textureID);        
			return true;
		}


		public bool FreeTexture(int textureID)
		{
			HDSurfaceLoaderPlugin.Call("FreeImageTexture");        
			return true;
		}
		
		public void RegisterOnDataLoadedCallback(int index, GCHandle handle ,string delegateFunction)
		{
			// Index and handle go unused here; the per-index GameObject name is what tells the
			// plugin which loader to notify.
			HDSurfaceLoaderPlugin.Call("SetDataLoadedCallback",gameObjectName,delegateFunction);
		}
		
		public void RegisterOnTextureLoadedCallback(int index, GCHandle handle , string delegateFunction)
		{
		}

		public static bool FreeTextureMemory(int textureID)
		{
			
			return true;
		}
	}
}
