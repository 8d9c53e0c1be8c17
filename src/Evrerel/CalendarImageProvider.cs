/*
 * Turns a gallery tag into a list of media through a gallery provider, and chooses the image size
 * and placeholder texture to use for the current screen. The tag lookup comes in two forms: one
 * uses callbacks through the provider's async requests, the other calls the provider directly.
 * Either way the caller gets an empty list, not null, when the tag or folder is missing.
 * imageAttachment picks a size from the picture's available sizes and returns it as
 * "WIDTHxHEIGHT". dummyResourcePath maps a pixel size to one of four placeholder texture paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Evrerel;
using Evrerel.MathLib;

namespace Evrerel
{
	public class CalendarImageProvider: PictureProvider
    {
		public CalendarImageProvider(GalleryProvider galleryProvider)
        {
			this.galleryProvider = galleryProvider;
        }

        /// <summary>
        /// Being private, the parameterless constructor lets outside code create this provider only
        /// with a gallery provider.
        /// </summary>
        private CalendarImageProvider(){}

        public void MediaListByObjectTag (string tag, Action<List<string>> mediaListUpdated)
		{
			// Fetches the tag-to-folder map first, then fetches the media of the folder that the
			// tag maps to, so the callback fires after both requests finish.
			galleryProvider.RequestGalleryTags (delegate(Dictionary<string, string> tags) {
				if (tags.ContainsKey (tag)) {
					galleryProvider.RequestGalleryFolderMedia (tags [tag], delegate (List<string> mediaList) {
						mediaListUpdated (mediaList);
					});
				} else {
					mediaListUpdated (new List<string> ());
				}
			});
		}

		public List<string> MediaListByObjectTag (string tag)
		{
			// When the tag has no folder id, or the provider returns no media, the result falls
			// back to an empty list.
			List<string> mediaList = null; 
			var folderId = galleryProvider.getFolderId (tag);
			if (folderId != null) {
				mediaList = galleryProvider.getFolderMedia (folderId);
			}
			if (mediaList == null) mediaList = new List<string> ();

			return mediaList;

		}

        /// <summary>
        /// Target pixel width for the thumbnail pass; at 1 that pass favours the narrowest sizes.
        /// </summary>
        public int targetThumbWidth = 1;

        protected override string imageAttachment(GalleryPictureData picData, bool isThumb)
        {
            // closestSize is the best match on both aspect ratio and width, and scaledSize is the
            // best match on width alone.
            Vector2I? closestSize = null, scaledSize = null;
            int width = Math.Max(Screen.width, Screen.height);
            float ratio = 16.0f / 9.0f;
            foreach (Vector2I size in picData.sizes)
            {
                int widthDif = Math.Abs(size.x - width);
                float ratioDif = Math.Abs((float)size.x / (float)size.y - ratio);

                // A size replaces the current pick only if it is no worse in both ratio and width.
                // With a 1920x1080 screen and sizes 1280x720 and 1920x1080, both have ratio
                // difference 0, and 1920x1080 wins on width difference 0.
                if (closestSize == null || (ratioDif <= Math.Abs((float)closestSize.Value.x / (float)closestSize.Value.y - ratio) && widthDif <= Math.Abs(closestSize.Value.x - width)))
                    closestSize = size;

                if (scaledSize != null && widthDif >= Math.Abs(scaledSize.Value.x - width))
                    continue;
                scaledSize = size;
            }
            if (closestSize == null)
                closestSize = scaledSize;

            // closestSize is not cleared here, so the full-size pick is the first candidate, and
            // the target ratio becomes its own ratio. With a target of 1, 1280x720 replaces
            // 1920x1080 because its width difference is 1279 against 1919.
            if (isThumb)
            {
                ratio = (float)closestSize.Value.x / (float)closestSize.Value.y;
                width = targetThumbWidth;
                foreach (Vector2I size in picData.sizes)
                {
                    int widthDif = Math.Abs(size.x - width);
                    float ratioDif = Math.Abs((float)size.x / (float)size.y - ratio);

                    if (closestSize == null || (ratioDif <= Math.Abs((float)closestSize.Value.x / (float)closestSize.Value.y - ratio) && widthDif <= Math.Abs(closestSize.Value.x - width)))
                        closestSize = size;

                    if (scaledSize != null && widthDif >= Math.Abs(scaledSize.Value.x - width))
                        continue;
                    scaledSize = size;
                }
                if (closestSize == null)
                    closestSize = scaledSize;
            }

            return closestSize.Value.x.ToString() + "x" + closestSize.Value.y.ToString();
        }

        public override string dummyResourcePath(bool isThumb)
        {
            // Thumbnails use 200 scaled pixels, and full images use the larger screen side; for
            // example, 1920 selects dummy_1024 and 300 selects dummy_210.
            float size = isThumb ? Utils.PixelScale(1) * 200f : Math.Max(Screen.width, Screen.height);
            if (size < 158) return "Textures/Gallery/dummy_" + 142;
            else if (size < 320) return "Textures/Gallery/dummy_" + 210;
            else if (size < 768) return "Textures/Gallery/dummy_" + 480;
            else return "Textures/Gallery/dummy_" + 1024;
        }
    }
}
