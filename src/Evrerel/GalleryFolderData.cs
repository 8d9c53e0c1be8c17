/*
 * Holds one gallery folder: its id, sort key and name, links to a parent and child folders, and
 * the id split into path parts.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel
{
	public class GalleryFolderData
	{
		public List<string> pathComponents;
		public GalleryFolderData parentFolder;
		public List<GalleryFolderData> subFolders;
		public string id;
		public string sortOrderValue;
		public string name;


		public GalleryFolderData(string id, string sortOrderValue, string name){
			this.id = id;
			this.sortOrderValue = sortOrderValue;
			this.name = name;
			parentFolder = null;
			subFolders = new List<GalleryFolderData> ();
			string uri = Uri.UnescapeDataString (id);
			
			// The id is percent-decoded before the split, so "a%2Fb" gives "a" and "b", and a
			// leading '/' gives an empty first part.
			pathComponents = new List<string> (uri.Split (new char[]{ '/' }));
		}

	}

}
