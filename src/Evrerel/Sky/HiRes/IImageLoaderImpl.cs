using System.Runtime.InteropServices;

namespace Evrerel.Sky.HiRes
{
	/// <summary>
	/// Platform side of an ImageLoader: decodes images for the loader slot of the given index.
	/// </summary>
	public interface IImageLoaderImpl
	{
		void RegisterOnDataLoadedCallback(int index, GCHandle handle, string delegateFunction);
		bool LoadImageData(int index, string textureName);
		bool LoadTexture(int index, int textureID);
		void Destroy(int index);
	}
}
