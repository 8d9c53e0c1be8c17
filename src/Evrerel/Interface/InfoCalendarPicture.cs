/*
 * Shows one picture inside a control, with a blurred, downsampled copy behind it. Setting ImageId
 * first shows the provider's dummy texture, then asks the provider for the thumbnail. ThumbUpdate
 * installs the thumbnail and, when isThumb is false, asks for the full image, which arrives
 * through ImageUpdate. Every texture change rebuilds the blur, sets ImageSize (which reruns
 * OnLayout) and raises imageUpdated. OnLayout crops the picture to fill the control and fades the
 * sharp sprite out as modeProgress rises. The provider must be set through Initialize before any
 * texture request can be made, and ImageMaterial needs it as well.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{

    public class InfoCalendarPicture: Control
    {
        /// <summary>
        /// Divides the source size for the blur target: a 1920x1080 texture gives a 320x180 target,
        /// and integer division drops any remainder.
        /// </summary>
        public int downsample = 6;
        /// <summary>
        /// Each iteration is one vertical pass and one horizontal pass; at 0 the target is only a
        /// downsampled copy.
        /// </summary>
        public int blurIterations = 2;
        /// <summary>
        /// Scaled by the target size in UpdateBlur, so 0.01 on a 320-wide target gives a spread of
        /// 3.2.
        /// </summary>
        public float blurSize = 0.01f;

        protected string imageId;
        private PictureProvider pictureProvider;
        private bool isThumb;
        private ScaleMode imageMode;
        /// <summary>
        /// Expected in 0..1; OnLayout uses it to fade the sharp sprite and to shrink the zoom from
        /// 1.1 to 1.0.
        /// </summary>
        public float modeProgress;
        private Vector2 imageSize;
        private Material imageMaterial;
        [SerializeField]
        private Sprite imageSprite;
        [SerializeField]
        private Sprite blurImageSprite;
        [SerializeField]
        private Shader blurShader;
        private Material blurMaterial;
        private RenderTexture blurTexture;
        public Action<string> OnPictureClick;
        private Action imageUpdatedHandlers;
        /// <summary>
        /// Custom accessors store handlers in imageUpdatedHandlers, which is invoked after each
        /// texture change.
        /// </summary>
        public event Action imageUpdated {
            add {
                imageUpdatedHandlers += value;
            }
            remove {
                imageUpdatedHandlers -= value;
            }
        }

        /// <summary>
        /// The provider is set before ImageId, so the setter can issue its request; passing the
        /// current id again triggers nothing.
        /// </summary>
        public void Initialize(PictureProvider pictureProvider, string imageId) {
            this.pictureProvider = pictureProvider;
            ImageId = imageId;
        }
        
        public String ImageId {
            get {
                return imageId;
            }
            set {
                // A null id still resets to the dummy but requests nothing.
                if (imageId != value) 
                {
                    imageId = value;
                    ResetToDummy();
                    if (imageId != null && pictureProvider != null) {
                        // The true flag asks for the thumbnail, delivered to ThumbUpdate.
                        pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
                    }
                }
            }
        }
        
        public bool HasMedia {
            get {
                return imageId != null && pictureProvider != null && pictureProvider.mediaData(imageId) != null;
            }
        }

        public ScaleMode ImageMode {
            get {
                return imageMode;
            }
            set {
                if (imageMode != value) 
                {
                    imageMode = value;
                    OnLayout();
                }
            }
        }

        public Vector2 ImageSize {
            get {
                return imageSize;
            }
            set {
                if (imageSize != value) 
                {
                    imageSize = value;
                    OnLayout();
                }
            }
        }

        public Material ImageMaterial {
             get {
                // Lazily fetched from the provider, so reading it before Initialize throws a
                // NullReferenceException.
                if (imageMaterial == null) {
                    imageMaterial = pictureProvider.ImageMaterial();
                }
                return imageMaterial;
            }
        }

        /// <summary>
        /// Copies tex into a new downsampled target, then blurs it with ping-pong passes through a
        /// temporary buffer; a null tex leaves blurTexture as it was and returns it.
        /// </summary>
        private RenderTexture UpdateBlur(Texture tex)
        {
            if (tex != null)
            {
                int width = tex.width / downsample;
                int height = tex.height / downsample;
                // A new blur target is made for each image; the previous one is released first.
                if (blurTexture != null) { blurTexture.Release(); Destroy(blurTexture); }
                blurTexture = new RenderTexture(width, height, 0);
                blurTexture.Create();
                Graphics.Blit(tex, blurTexture);
                
                // Scratch target the same size as blurTexture; it is handed back after the loop.
                RenderTexture buffer = RenderTexture.GetTemporary(width, height, 0);
                for (int i = 0; i < blurIterations; i++)
                {
                    // The spread grows by the iteration index, so with a 320-wide target the x
                    // value is 3.2 on pass 0 and 4.2 on pass 1.
                    blurMaterial.SetVector("_Parameter", new Vector4(blurSize * width + i, blurSize * height + i, 0.0f, 1.0f));
                
                    // vertical pass
                    blurMaterial.mainTexture = blurTexture;
                    Graphics.Blit(blurTexture, buffer, blurMaterial, 1);
                    // Tells Unity that rendering into this texture without clearing it first is
                    // intended.
                    blurTexture.MarkRestoreExpected();

                    // horizontal pass    
                    blurMaterial.mainTexture = buffer;
                    Graphics.Blit(buffer, blurTexture, blurMaterial, 2);
                    buffer.MarkRestoreExpected();
                }
                RenderTexture.ReleaseTemporary(buffer);
            }
            return blurTexture;
        }
        public override void Awake () {
            base.Awake();
            // Must exist before ResetToDummy, because UpdateBlur uses its shader passes 1 and 2.
            blurMaterial = new Material(blurShader);
            ResetToDummy();

            // Covers an id that was set before Awake ran.
            if (imageId != null && pictureProvider != null) {
                pictureProvider.GetTextureByMediaId(imageId, true, ThumbUpdate);
            }
        }

        void ResetToDummy() {
            // Frees the previous loaded texture, then shows and blurs the dummy texture so a
            // placeholder is visible until the real picture arrives.
            if (imageSprite != null && pictureProvider != null) {
                DestroyTexture();
                imageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
                imageSprite.SetTexture(pictureProvider.DummyMaterial(isThumb).mainTexture);
                UpdateBlur(pictureProvider.DummyMaterial(isThumb).mainTexture);
                blurImageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
                blurImageSprite.SetTexture(blurTexture);
                // Setting ImageSize from the dummy's size reruns OnLayout before the listeners are
                // told.
                ImageSize = new Vector2(imageSprite.material.mainTexture.width, imageSprite.material.mainTexture.height); 
                if (imageUpdatedHandlers != null)
                    imageUpdatedHandlers ();
            }
        }

        public void DestroyTexture() {
            if (imageSprite != null) {
                var tmp = imageSprite.gameObject.GetComponent<MeshRenderer> ();
                if (tmp != null) {
                    // Only textures on a material whose name starts with the image material's name
                    // are destroyed, so the dummy textures are left alone.
                    if (tmp.material != null && tmp.material.name.StartsWith (ImageMaterial.name) &&
                        tmp.material.mainTexture != null) {
                        Destroy (tmp.material.mainTexture);
                    }
                }
            }
        }
        
        void ImageUpdate(string mediaId, Texture2D texture) {
            // The id check drops late replies for a picture that has since been replaced.
            if (texture != null && imageSprite != null && mediaId == ImageId) {
                texture.wrapMode = TextureWrapMode.Clamp;
                // The material is swapped only when the sprite does not already use the image
                // material, judged by name prefix.
                if (imageSprite.material == null || (imageSprite.material != null && ImageMaterial != null && !imageSprite.material.name.StartsWith(ImageMaterial.name))) {
                    imageSprite.SetMaterial(ImageMaterial);
                }
                imageSprite.SetTexture(texture);
                UpdateBlur(texture);
                blurImageSprite.SetMaterial(ImageMaterial);
                blurImageSprite.SetTexture(blurTexture);
                ImageSize = new Vector2(texture.width, texture.height); 
                if (imageUpdatedHandlers != null)
                    imageUpdatedHandlers ();
            }
        }
        
        void ThumbUpdate(string mediaId, Texture2D texture) {
            if (texture != null && imageSprite != null && mediaId == ImageId) {
                texture.wrapMode = TextureWrapMode.Clamp;
                if (imageSprite.material == null || (imageSprite.material != null && ImageMaterial != null && !imageSprite.material.name.StartsWith(ImageMaterial.name))) {
                    imageSprite.SetMaterial(ImageMaterial);
                }
                imageSprite.SetTexture(texture);
                UpdateBlur(texture);
                blurImageSprite.SetMaterial(ImageMaterial);
                blurImageSprite.SetTexture(blurTexture);
                ImageSize = new Vector2(texture.width, texture.height); 
                if (imageUpdatedHandlers != null)
                    imageUpdatedHandlers ();
                // Once the thumbnail is shown, the full-size picture is requested and arrives
                // through ImageUpdate.
                if (! isThumb && pictureProvider != null) {
                    // смена на нормальный скриншот
                    pictureProvider.GetTextureByMediaId(imageId, isThumb, ImageUpdate);
                }
            }
        }

		public override void OnClick(Vector2 pos)
		{
            Debug.Log("OnClick !!!");
            if (OnPictureClick != null) {
                OnPictureClick(imageId);
            }
        }

        /// <summary>
        /// Crops for aspect fill: with a 1600x900 image in a 400x400 control, fullWidth is 4 and
        /// fullHeight is 2.25, so canScale is (1.78, 1) times 1.1, about (1.96, 1.1), and uv_left
        /// is 0.48, centring the crop.
        /// </summary>
        public override void OnLayout()
        {
            if (imageSprite != null && imageSprite.material != null && imageSize != Vector2.zero)
            {
                float fullWidth = 0.0f;
                float fullHeight = 0.0f;
                float toScale;
                Vector2 canScale;

                    fullWidth = ImageSize.x / size.x;
                    fullHeight = ImageSize.y / size.y;
                
                toScale = Math.Min(fullWidth, fullHeight);

                // The zoom factor is 1.1 at modeProgress 0 and 1.0 at 1.
                canScale = new Vector2(fullWidth / toScale, fullHeight / toScale) * (1.1f - 0.1f * modeProgress);

                imageSprite.uv_size = canScale;
                imageSprite.uv_left = (canScale.x - 1.0f) / 2;
                imageSprite.uv_top = (canScale.y - 1.0f) / 2;
                imageSprite.Anchor = new[] { Control.anchor.CENTER, Control.anchor.CENTER };
                // Dividing the image size by the ratios gives back the control size, in design
                // units.
                imageSprite.DesignSize = new Vector2 (ImageSize.x / fullWidth, ImageSize.y / fullHeight) / PixelScale;
                imageSprite.alpha = 1.0f - this.modeProgress;
                imageSprite.UpdateMesh();
                imageSprite.alpha = 1.0f - this.modeProgress;

                // blur
                if (blurImageSprite != null && blurImageSprite.material != null)
                {
                    // The blur copies the sharp sprite's geometry but stays fully opaque, so it
                    // shows through as the sharp sprite fades.
                    blurImageSprite.uv_size = imageSprite.uv_size;
                    blurImageSprite.uv_left = imageSprite.uv_left;
                    blurImageSprite.uv_top = imageSprite.uv_top;
                    blurImageSprite.Anchor = imageSprite.Anchor;
                    blurImageSprite.DesignSize = imageSprite.DesignSize;
                    blurImageSprite.UpdateMesh();
                    blurImageSprite.alpha = 1.0f;
                }
            }
        }
    }
}
