/*
 * Turns gallery media ids into textures: GetTextureByMediaId asks galleryProvider for the
 * picture's data, lets imageAttachment pick a size, fetches that attachment through CachedDownload
 * into the gallery's cache path and decodes the cached bytes into a new texture. Materials are
 * made lazily: ImageMaterial loads the shared gallery material once, and DummyMaterial copies it
 * per thumb flag with the placeholder texture from dummyResourcePath. galleryProvider must be set
 * before any method that uses it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evrerel.Download;
using UnityEngine;

namespace Evrerel {
    /// <summary>
    /// Gallery pictures as textures: picks the attachment size (subclasses decide), downloads it
    /// through the gallery's file cache and loads it. Placeholders come from Resources.
    /// </summary>
    public abstract class PictureProvider {
        protected GalleryProvider galleryProvider;

        /// <summary>
        /// One placeholder material per thumb flag; an entry whose material has been destroyed
        /// compares equal to null and is rebuilt.
        /// </summary>
        readonly Dictionary<bool, Material> dummyMaterials = new Dictionary<bool, Material>();
        Material imageMaterial;

        public GalleryPictureData mediaData(string mediaId) {
            return galleryProvider.GetMediaData(mediaId);
        }

        /// <summary>done(mediaId, texture) on the frame loop; the texture is null when the picture can't be had.</summary>
        public void GetTextureByMediaId(string mediaId, bool isThumb, Action<string, Texture2D> done) {
            galleryProvider.RequestMediaData(mediaId, data => {
                // An empty sizes array is reported as null here, which also keeps imageAttachment
                // from reading sizes[0] of an empty array.
                if (data == null || data.sizes.Length == 0) {
                    done(mediaId, null);
                    return;
                }
                string attachment = imageAttachment(data, isThumb);
                CachedDownload.Get(galleryProvider.AttachmentUrl(data, attachment), GalleryProvider.AttachmentCachePath(data, attachment), GalleryProvider.MaxAge, path => {
                    if (path == null) {
                        done(mediaId, null);
                        return;
                    }
                    // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                    // decoded picture.
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(path));
                    done(mediaId, texture);
                });
            });
        }

        public Material DummyMaterial(bool isThumb) {
            Material material;
            if (!dummyMaterials.TryGetValue(isThumb, out material) || material == null) {
                material = new Material(ImageMaterial());
                material.mainTexture = Resources.Load<Texture2D>(dummyResourcePath(isThumb));
                dummyMaterials[isThumb] = material;
            }
            return material;
        }

        public Material ImageMaterial() {
            if (imageMaterial == null)
                imageMaterial = Resources.Load<Material>("Materials/Interface/GalleryImage");
            return imageMaterial;
        }

        public virtual string dummyResourcePath(bool isThumb) {
            return "Textures/Gallery/dummy_480";
        }

        /// <summary>Attachment id ("1920x1080") to load; by default the largest size.</summary>
        protected virtual string imageAttachment(GalleryPictureData picData, bool isThumb) {
            // Only a strictly wider size replaces best, so ties keep the first: sizes 640x480,
            // 1920x1080, 1920x1200 give "1920x1080".
            var best = picData.sizes[0];
            foreach (var size in picData.sizes)
                if (size.x > best.x)
                    best = size;
            return best.x + "x" + best.y;
        }
    }
}
