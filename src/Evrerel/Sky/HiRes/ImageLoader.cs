/*
 * Loads a named image through a platform loader and hands back a Unity texture. Each instance
 * takes the next number from a static counter, is stored under it in a static dictionary, and is
 * tied to a native loader with the same index, so static callbacks from native code can find it.
 * Load records the name and handler and requests the image data. The data callback then creates a
 * texture of the reported size and format and has the native side fill it. On iOS or Android it
 * then completes at once.
 */
using UnityEngine;
using Evrerel.Sky.HiRes;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using Evrerel.Sky.HiRes.Enums;

namespace Evrerel.Sky.HiRes
{
	public class ImageLoader
	{	
		private IImageLoaderImpl _impl;

		public delegate void OnImageDataLoadedCallback(int index , int width , int height , int isGrayscale);
		public delegate void OnLoadingFinished (Texture2D t);
		private OnLoadingFinished _currentHandler;
		private string _currentLoadName;
		private Texture2D _texture;

		private int selfIndex = -1;

		private static int texCounter = 0;

		/// <summary>
		/// This counter only ever increases, so an index is not reused after Destroy.
		/// </summary>
		private static int instanceCounter = 0;

		private static Dictionary<int, ImageLoader> _instancesDict;

		private System.Runtime.InteropServices.GCHandle pinned ;

		public ImageLoader()
		{
			CreateInstance();
			selfIndex = instanceCounter;
			pinned = System.Runtime.InteropServices.GCHandle.Alloc(this,GCHandleType.Normal);
			_impl = new Evrerel.Sky.HiRes.Android.ImageLoaderImpl(selfIndex);
			_impl.RegisterOnDataLoadedCallback(selfIndex,pinned,"ReadTextureDataCallback");
			_instancesDict.Add(instanceCounter,this);
			instanceCounter++;

		}
		
		public static void CreateInstance()
		{
			if (ImageLoader._instancesDict == null)
			{
				ImageLoader._instancesDict = new Dictionary<int, ImageLoader>();
			}
		}

		public void Destroy()
		{
			_impl.Destroy(selfIndex);
			_instancesDict.Remove(selfIndex);
		}

		public static void PrintTextureCounter()
		{
			Debug.Log("Print texture counter: "+ texCounter);
		}

		public bool Load(string name,OnLoadingFinished handler)
		{
			// A load still in progress is only logged; its name and handler are overwritten, so
			// the earlier handler is never called.
			if(_currentLoadName != (string)null)
			{
				Debug.Log("Image loader error");
			}
			_currentLoadName = name;
			_currentHandler = handler;
			_impl.LoadImageData(selfIndex, _currentLoadName);
			return true;
		}


		public static bool FreeTextureMemory(int textureID)
		{
			
			Evrerel.Sky.HiRes.Android.ImageLoaderImpl.FreeTextureMemory(textureID);
			
			// False is returned whatever the platform call returns.
			return false;
		}


		public static void DeleteTexture(Texture2D tex)
		{
			FreeTextureMemory(tex.GetNativeTextureID());
			UnityEngine.Object.DestroyImmediate((UnityEngine.Object)tex);
			texCounter--;
		}

		[MonoPInvokeCallbackAttribute(typeof(OnImageDataLoadedCallback))]
		public static void OnImageDataLoadedStatic(int index , int width, int height, int grayscale )
		{
			// Throws KeyNotFoundException if no loader was created with this index or it has been
			// destroyed.
			_instancesDict[index].OnImageDataLoadedPrivate(width,height,grayscale);
		}

		public static void OnImageTextureLoadedStatic(int index)
		{
			_instancesDict[index].OnImageTextureLoadedPrivate();
		}


		private void OnImageTextureLoadedPrivate()
		{
			OnLoadingFinished tempHandler = this._currentHandler;
			// State is cleared before the handler runs, so the handler can start another Load
			// without hitting the error log.
			this._currentLoadName = (string) null;
			this._currentHandler = (OnLoadingFinished) null;
			tempHandler(this._texture);
		}

		private void OnImageDataLoadedPrivate(int width, int height,int grayscale)
		{

			TextureFormat format = TextureFormat.RGB24;
			// A grayscale value of 1 gives single-channel Alpha8; any other value keeps
			// three-channel RGB24.
			if( grayscale == 1 )
			{
				format = TextureFormat.Alpha8;
			}
			_texture = new Texture2D(width, height, format, false);
			texCounter++;
			_impl.LoadTexture(selfIndex, _texture.GetNativeTextureID());
			
			if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				OnImageTextureLoadedPrivate();
			}
		}

	}
}
