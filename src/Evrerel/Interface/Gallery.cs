using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A full-screen picture viewer. ShowImage grows the picture from a thumbnail (its lower-left
	/// corner and size, design units within this view) to the whole view; a tap asks the owner to
	/// close (CloseDelegate), CloseImage shrinks it back and hides the view. A sideways swipe shows
	/// the next or previous picture.
	/// </summary>
	public class BigGalleryView : Control
	{
		public delegate void Close();

		public ScaleMode ImageScaleMode = ScaleMode.ASPECT_FIT;
		public PictureProvider PictureProvider;
		public Close CloseDelegate;
		public string[] pictures = new string[0];
		public int index;
		public float animationTime = 0.3f;

		Sprite image;
		Vector2 fromPos, fromSize;
		float progress;
		int direction;
		float swipe;

		public BigGalleryView()
		{
			MouseControl = true;
		}

		Sprite Image {
			get {
				if (image == null) {
					Sprite[] found = GetComponentsInChildren<Sprite>(true);
					if (found.Length > 0) {
						image = found[0];
					} else {
						GameObject go = new GameObject("Image");
						go.transform.parent = transform;
						image = go.AddComponent<Sprite>();
					}
					image.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.MIN_SIDE };
				}
				return image;
			}
		}

		public void ShowImage(int index, Vector2 pos, Vector2 size)
		{
			this.index = index;
			fromPos = pos;
			fromSize = size;
			direction = 1;
			Load();
		}

		public void CloseImage(Vector2 pos, Vector2 size)
		{
			fromPos = pos;
			fromSize = size;
			direction = -1;
		}

		void Load()
		{
			if (PictureProvider == null || index < 0 || index >= pictures.Length)
				return;
			Sprite target = Image;
			string id = pictures[index];
			PictureProvider.GetTextureByMediaId(id, false, (mediaId, texture) => {
				if (target != null && index < pictures.Length && pictures[index] == mediaId)
					target.SetTexture(texture);
			});
		}

		/// <summary>The picture's place at full size: fitted or filling the view by ImageScaleMode.</summary>
		void FullRect(out Vector2 pos, out Vector2 size)
		{
			Vector2 view = DesignSize;
			size = view;
			Texture t = Image.texture;
			if (t != null && t.width > 0 && t.height > 0 && ImageScaleMode != ScaleMode.SCALE_FILL) {
				float k = ImageScaleMode == ScaleMode.ASPECT_FIT
					? Mathf.Min(view.x / t.width, view.y / t.height)
					: Mathf.Max(view.x / t.width, view.y / t.height);
				size = new Vector2(t.width * k, t.height * k);
			}
			pos = (view - size) / 2;
		}

		public override void OnLayout()
		{
			if (direction != 0) {
				progress = Mathf.Clamp01(progress + direction * Time.deltaTime / animationTime);
				if (progress == 0 && direction < 0) {
					direction = 0;
					SetActive(false);
				} else if (progress == 1) {
					direction = 0;
				}
			}
			Vector2 pos, size;
			FullRect(out pos, out size);
			Image.DesignSize = Vector2.Lerp(fromSize, size, progress);
			Image.BorderMin = Vector2.Lerp(fromPos, pos, progress);
			Image.BorderMin.x += swipe;
			base.OnLayout();
		}

		public override bool IsScrollable()
		{
			return true;
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			swipe += deltaPos.x / PixelScale;
		}

		public override void OnEnd()
		{
			int next = index + (swipe < -DesignSize.x / 4 ? 1 : swipe > DesignSize.x / 4 ? -1 : 0);
			swipe = 0;
			if (next != index && next >= 0 && next < pictures.Length) {
				index = next;
				Load();
			}
		}

		public override void OnClick(Vector2 pos)
		{
			if (CloseDelegate != null)
				CloseDelegate();
			else
				CloseImage(fromPos, fromSize);
		}
	}
}
