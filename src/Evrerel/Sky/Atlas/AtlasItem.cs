/*
 * Plain data record for an atlas entry, possibly a group.
 */
namespace Evrerel.Sky.Atlas {
	public class AtlasItem {
		public string Title;
	    public string Comment;

		public bool IsGroup;
		public bool IsSelectable;

		public UnityEngine.Texture Icon;
	}
}
