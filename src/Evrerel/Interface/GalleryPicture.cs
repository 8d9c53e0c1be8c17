/*
 * UI control that shows one gallery picture, chosen by media id and loaded through a
 * PictureProvider. Setting ImageId first shows the provider's placeholder and then requests a
 * thumbnail; ThumbUpdate applies it and, when IsThumb is false, chains a full-size request whose
 * result ImageUpdate applies. Each texture change sets ImageSize, which triggers a layout pass in
 * which OnLayout sets the sprite's UV window and design size for the chosen ScaleMode, blending
 * fill and fit layouts by modeProgress. Subscribers to imageUpdated hear about every swap, and a
 * click reports the current id through OnPictureClick.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Evrerel.Interface
{
	public class GalleryPicture:Control
	{
		protected string imageId;
		PictureProvider pictureProvider;


		ScaleMode imageMode;
		/// <summary>
		/// Blend factor for the *_TO_FIT modes: 0 gives the fill layout and 1 gives the fit layout.
		/// Setting this field does not lay the control out again by itself.
		/// </summary>
		public float modeProgress = 0.0f;
		Vector2 imageSize = Vector2.zero;

		Material imageMaterial=null;

		[SerializeField]
		Sprite imageSprite;

		bool isThumb = true;

		/// <summary>
		/// True while the placeholder texture is shown; OnLayout then swaps the chosen mode for a
		/// pixel-perfect one.
		/// </summary>
		protected bool isDummy = true;

		public System.Action<string> OnPictureClick;

		System.Action imageUpdatedHandler;


		/// <summary>
		/// Backed by a private delegate so this class can raise it; it is raised after every
		/// texture swap, whether to the placeholder, a thumbnail or a full image.
		/// </summary>
		public event System.Action imageUpdated {
			add {
                imageUpdatedHandler+=value;
            }
            remove {
                imageUpdatedHandler-=value;
            }
		}

		/// <summary>
		/// The provider is stored before ImageId is set, because the setter only requests a
		/// thumbnail when a provider exists.
		/// </summary>
		public void Initialize(PictureProvider pictureProvider, string imageId){
			this.pictureProvider = pictureProvider;
			ImageId = imageId;
		}

		public string ImageId {
			get {
				return imageId;
			}
			set {
				// Assigning the current id again does nothing; a new id first shows the
				// placeholder, and the thumbnail reply then goes to ThumbUpdate.
				if (imageId != value) {
					imageId = value;

					ResetToDummy ();

					if (imageId != null && pictureProvider != null) {
						pictureProvider.GetTextureByMediaId (imageId, true, ThumbUpdate);
					}
				}
			}
		}

		public bool IsThumb {
			get {
				return isThumb;
			}
			set {
				if (isThumb != value) {
					isThumb = value;

					// Only a switch to full size sends a request; switching back to the thumbnail
					// keeps whatever texture is shown.
					if (imageId != null && !isThumb && pictureProvider != null) {
						pictureProvider.GetTextureByMediaId (imageId, false, ImageUpdate);
					}
				}
			}
		}

		public bool HasMedia{
			get{
				// True only when the provider has media data for the id and that data lists at
				// least one size.
				return imageId != null && pictureProvider!=null && pictureProvider.mediaData (imageId) != null && pictureProvider.mediaData (imageId).sizes.Length > 0;
			}
		}

		public ScaleMode ImageMode {
			get {
				return imageMode;
			}
			set {
				// ImageMode and ImageSize lay the control out again only when the value actually
				// changes.
				if (imageMode != value) {
					imageMode = value;

					Layout (parent);
				}
			}
		}

		public Vector2 ImageSize {
			get {
				return imageSize;
			}
			set {
				if (imageSize != value) {
					imageSize = value;

					Layout (parent);
				}
			}
		}

		public Material ImageMaterial {
			get {
				// Fetched from the provider on first use and then cached, so pictureProvider must
				// be set before the first access.
				if(imageMaterial == null){
					imageMaterial = pictureProvider.ImageMaterial ();
				}
				return imageMaterial;
			}
		}


		public override void Awake ()
		{
			base.Awake ();

			// Shows the placeholder and repeats the thumbnail request for any id and provider
			// already assigned.
			ResetToDummy ();

			if (imageId != null && pictureProvider!=null) {
				pictureProvider.GetTextureByMediaId (imageId, true, ThumbUpdate);
			}
		}

		void ResetToDummy(){
			if (imageSprite != null && pictureProvider!=null) {
				// Destroys a loaded texture before the placeholder replaces it.
				DestroyTexture ();

				imageSprite.SetMaterial (pictureProvider.DummyMaterial (isThumb));
				imageSprite.SetTexture (pictureProvider.DummyMaterial (isThumb).mainTexture);
				
				// isDummy is set before ImageSize because the ImageSize setter lays out, and
				// OnLayout reads isDummy.
				isDummy = true;

				ImageSize = new Vector2 (imageSprite.material.mainTexture.width, imageSprite.material.mainTexture.height);;
				if (imageUpdatedHandler != null) {
					imageUpdatedHandler ();
				}
			}
		}

		public void DestroyTexture(){

			if(imageSprite!=null){
				MeshRenderer renderer =  imageSprite.gameObject.GetComponent<MeshRenderer>();

				// Only a texture on a material whose name starts with the image material's name is
				// destroyed, so a per-renderer copy with a suffixed name still matches and
				// textures on any other material are left alone.
				if(renderer!=null && renderer.material!=null && renderer.material.name.StartsWith(ImageMaterial.name) && renderer.material.mainTexture!=null)
					Destroy(renderer.material.mainTexture);
			}

		}

		void ImageUpdate(string mediaId, Texture2D texture){
			// The id check drops replies for an id that has since been replaced.
			if (texture != null && imageSprite!=null && mediaId == ImageId) {
				texture.wrapMode = TextureWrapMode.Clamp;

				// The sprite is switched back to the image material only when it has none or has a
				// different one, such as after a placeholder.
				if(imageSprite.material==null || (imageSprite.material!=null && ImageMaterial!=null && !imageSprite.material.name.StartsWith(ImageMaterial.name))){
					imageSprite.SetMaterial (ImageMaterial);
				}

				imageSprite.SetTexture (texture);

				// Cleared before ImageSize for the same reason as in ResetToDummy: the layout that
				// follows must use the real mode.
				isDummy = false;

				ImageSize = new Vector2 (texture.width, texture.height);
				if (imageUpdatedHandler != null) {
					imageUpdatedHandler ();
				}
			}


		}

		void ThumbUpdate(string mediaId, Texture2D texture){
			if (texture != null && imageSprite!=null && mediaId == ImageId) {
				texture.wrapMode = TextureWrapMode.Clamp;

				if(imageSprite.material==null ||  (imageSprite.material!=null && ImageMaterial!=null && !imageSprite.material.name.StartsWith(ImageMaterial.name))){
					imageSprite.SetMaterial (ImageMaterial);
				}

				imageSprite.SetTexture (texture);

				isDummy = false;

				ImageSize = new Vector2 (texture.width, texture.height);
				if (imageUpdatedHandler != null) {
					imageUpdatedHandler ();
				}

				// The full-size request is chained after the thumbnail, so the full texture
				// replaces the thumbnail once it arrives.
				if (!isThumb && pictureProvider!=null) {
					pictureProvider.GetTextureByMediaId (imageId, isThumb, ImageUpdate);
				}

			}
		}

		public override void OnClick (Vector2 pos)
		{
			if (OnPictureClick != null) {
				// Sends the current id, which may be null if no picture is assigned.
				OnPictureClick (imageId);
			}
		}


		public override void OnLayout ()
		{
			// Layout waits for a sprite, a material and a non-zero ImageSize, because a zero size
			// would make the ratios below zero and then divide by them.
			if (imageSprite != null && imageSprite.material != null && imageSize != Vector2.zero) {

				ScaleMode mode = ImageMode;
				// The placeholder is never stretched: each listed mode, SCALE_FILL included, maps
				// to ASPECT_FILLPIXELPERF or to its pixel-perfect fill-to-fit counterpart.
				if (isDummy) {
					switch (ImageMode){
					case ScaleMode.SCALE_FILL:
						mode = ScaleMode.ASPECT_FILLPIXELPERF;
						break;
					case ScaleMode.ASPECT_FILL:
						mode = ScaleMode.ASPECT_FILLPIXELPERF;
						break;
					case ScaleMode.ASPECT_FIT:
						mode = ScaleMode.ASPECT_FILLPIXELPERF;
						break;
					case ScaleMode.ASPECT_FILL_TO_FIT:
						mode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT;
						break;
					case ScaleMode.ASPECT_FILL_TO_FIT_CALINFO:
						mode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT_CALINFO;
						break;
					case ScaleMode.ASPECT_FILLPIXELPERF:
						mode = ScaleMode.ASPECT_FILLPIXELPERF;
						break;
					case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT:
						mode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT;
						break;
					case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT_CALINFO:
						mode = ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT_CALINFO;
						break;
					default :
						mode = ImageMode;
						break;
					}
				}

				switch (mode) {
				case ScaleMode.SCALE_FILL:
						imageSprite.uv_size = Vector2.one;
						imageSprite.uv_left = 0;
						imageSprite.uv_top = 0;
						imageSprite.Anchor = new anchor[2]{ anchor.CENTER, anchor.CENTER };
						// Sprite is stretched to fill the tile and is not cropped; e.g. a 200x100
						// image in a 100x100 tile at PixelScale 2 gives 50x50.
						imageSprite.DesignSize = size / PixelScale;
						
		        break;
				case ScaleMode.ASPECT_FILL:
				{
					// Ratios are image pixels per tile pixel. Traced: a 200x100 image in a 100x100
					// tile gives svx 2, svy 1 and svm 1, so uv_size is (2,1), uv_left is 0.5 and
					// uv_top is 0. DesignSize always works out to size/PixelScale, so only the UV
					// values differ from the tile.
					float svx = ImageSize.x / size.x;
					float svy = ImageSize.y / size.y;
					float svm = Mathf.Min (svx, svy);

					Vector2 rawSize = new Vector2 (svx / svm, svy / svm);
					imageSprite.uv_size = rawSize;
					imageSprite.uv_left = (rawSize.x - 1f) / 2f;
					imageSprite.uv_top = (rawSize.y - 1f) / 2f;
					imageSprite.Anchor = new anchor[2] {anchor.CENTER, anchor.CENTER};
					imageSprite.DesignSize = new Vector2(ImageSize.x /svx, ImageSize.y/svy) / PixelScale;
				}
				break;
		case ScaleMode.ASPECT_FIT:
				{
					// Traced: for the same 200x100 image, svm is 2, the UVs cover the whole image
					// and DesignSize is (100,50)/PixelScale.
					float svx = ImageSize.x / size.x;
					float svy = ImageSize.y / size.y;
					float svm = Mathf.Max (svx, svy);

					imageSprite.uv_size = Vector2.one;
					imageSprite.uv_left = 0;
					imageSprite.uv_top = 0;
					imageSprite.Anchor = new anchor[2] {anchor.CENTER, anchor.CENTER};
					imageSprite.DesignSize = (ImageSize / svm) / PixelScale;
				}
				break;
				case ScaleMode.ASPECT_FILL_TO_FIT:
				{
					// At modeProgress 0 this matches ASPECT_FILL, and at 1 it matches ASPECT_FIT.
					// Traced at 0.5 for the 200x100 image: uv_size is (1.5,1), uv_left is 0.25,
					// and DesignSize is (200/2, 100/1.5), about (100,66.7), divided by PixelScale.
					float svx = ImageSize.x / size.x;
					float svy = ImageSize.y / size.y;
					float svmin = Mathf.Min (svx, svy);
					float svmax = Mathf.Max (svx, svy);

					Vector2 rawSize = new Vector2 (svx / svmin, svy / svmin);
					imageSprite.uv_size = rawSize + (Vector2.one - rawSize) * modeProgress;
					imageSprite.uv_left = (rawSize.x - 1f) / 2f * (1f - modeProgress);
					imageSprite.uv_top = (rawSize.y - 1f) / 2f * (1f - modeProgress);
					imageSprite.Anchor = new anchor[2] {anchor.CENTER, anchor.CENTER};
					imageSprite.DesignSize = new Vector2(ImageSize.x /(svx + (svmax - svx)*modeProgress), ImageSize.y/(svy + (svmax - svy)*modeProgress)) / PixelScale;
				}
				break;
				case ScaleMode.ASPECT_FILL_TO_FIT_CALINFO:
				{
					float svx = ImageSize.x / size.x;
					float svy = ImageSize.y / size.y;
					float svmin = Mathf.Min (svx, svy);
					float svmax = Mathf.Max (svx, svy);

					// rawSize is scaled by 1.1 at progress 0, shrinking to 1.0 at progress 1; for
					// the 200x100 image at progress 0 that gives (2.2,1.1), uv_left 0.6 and uv_top
					// 0.05, while DesignSize is unchanged.
					Vector2 rawSize = new Vector2 (svx / svmin, svy / svmin)*(1.1f -0.1f * modeProgress) ;
					imageSprite.uv_size = rawSize + (Vector2.one - rawSize) * modeProgress;
					imageSprite.uv_left = (rawSize.x - 1f) / 2f * (1f - modeProgress);
					imageSprite.uv_top = (rawSize.y - 1f) / 2f * (1f - modeProgress);
					imageSprite.Anchor = new anchor[2] {anchor.CENTER, anchor.CENTER};
					imageSprite.DesignSize = new Vector2(ImageSize.x /(svx + (svmax - svx)*modeProgress), ImageSize.y/(svy + (svmax - svy)*modeProgress)) / PixelScale;
				}
				break;
				case ScaleMode.ASPECT_FILLPIXELPERF:
				{
					// The ratios are not normalized here. Traced: a 50x50 placeholder in a 100x100
					// tile gives uv_size (0.5,0.5), uv_left and uv_top -0.25, and DesignSize
					// (100,100)/PixelScale.
					float svx = ImageSize.x / size.x;
					float svy = ImageSize.y / size.y;

					Vector2 rawSize = new Vector2 (svx, svy);
					imageSprite.uv_size = rawSize;
					imageSprite.uv_left = (rawSize.x - 1f) / 2f;
					imageSprite.uv_top = (rawSize.y - 1f) / 2f;
					imageSprite.Anchor = new anchor[2] {anchor.CENTER, anchor.CENTER};
					imageSprite.DesignSize = new Vector2(ImageSize.x /svx, ImageSize.y/svy) / PixelScale;
				}
				break;
				case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT:
				// Both pixel-perfect fill-to-fit modes share this blend toward full UVs and svmax;
				// the CALINFO variant gets no 1.1 factor here.
				case ScaleMode.ASPECT_FILLPIXELPERF_TO_FIT_CALINFO:
				{
					float svx = ImageSize.x / size.x;
					float svy = ImageSize.y / size.y;
					float svmax = Mathf.Max (svx, svy);

					Vector2 rawSize = new Vector2 (svx, svy);
					imageSprite.uv_size = rawSize + (Vector2.one - rawSize) * modeProgress;
					imageSprite.uv_left = (rawSize.x - 1f) / 2f * (1f - modeProgress);
					imageSprite.uv_top = (rawSize.y - 1f) / 2f * (1f - modeProgress);
					imageSprite.Anchor = new anchor[2] {anchor.CENTER, anchor.CENTER};
					imageSprite.DesignSize = new Vector2(ImageSize.x /(svx + (svmax - svx)*modeProgress), ImageSize.y/(svy + (svmax - svy)*modeProgress)) / PixelScale;
				}
				break;
				}
				// The mesh is rebuilt once, after whichever case ran, so the new UV and size
				// values take effect together.
				imageSprite.UpdateMesh ();

			}

		}

	}

}
