/*
 * Describes one gallery picture: its id, its available sizes, a content type per size id, and its
 * text fields. It turns a stored content type into a file extension or a MIME type, and falls back
 * to JPEG when the stored type is empty.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel
{
	public class GalleryPictureData
	{
		public string id;
		public Vector2I[] sizes;

		public Dictionary<string, string> types;

		public string name;
		public string description;

		public string copyright;

		public GalleryPictureData (string id, Vector2I[] sizes, Dictionary<string,string> types, string name, string description, string copyrightURL){
			this.id = id;
			// The sizes array and the types dictionary are new instances, so later changes to the
			// caller's array or dictionary don't reach this object.
			this.sizes = new Vector2I[sizes.Length];
			for (int i = 0; i < sizes.Length; i++) {
				this.sizes [i] = sizes [i];
			}
			this.types = new Dictionary<string, string> ();
			foreach (string sizeId in types.Keys) {
				this.types [sizeId] = types [sizeId];
			}
			this.name = name;
			this.description = description;
			this.copyright = copyrightURL;
		}

		public string Extension(string attachmentId){
			string extension = String.Empty;

			// A size id missing from types throws here, as it does in ContentType.
			string contentType = types [attachmentId];

			// Traced: "image/png" gives ".png", "video/mp4" gives ".mp4", "" gives ".jpeg", and
			// any other type gives an empty string.
			if(contentType.StartsWith("video/")){
				extension = contentType.Replace("video/" ,".");
			}else if(contentType.StartsWith("image/")){
				extension = contentType.Replace("image/" , ".");
			}else if(contentType.Equals(String.Empty)){
				extension = ".jpeg";
			}

			return extension;
		}

		public string ContentType(string attachmentId){
			if (String.IsNullOrEmpty (types [attachmentId])) {
				return "image/jpeg";
			} else {
				return types [attachmentId];
			}
		}


	}
}
