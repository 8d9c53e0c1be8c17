/*
 * Table row with two image cells, left and right, each with key and value text, an image sprite, a
 * wait wheel, a content container and an error label. The list fills the texts. Once image loading
 * ends, the list switches each side from its wheel to content or error and fits textures through
 * the static SetSpriteImage. UnloadAssets destroys the textures placed on both sprites' materials.
 */
using UnityEngine;
using System.Linq;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.SolarWalk
{
	public class InfographicsImageRow : InfographicsRow
	{
		[SerializeField]
		private SpriteText _leftKey;

		[SerializeField]
		private SpriteText _leftValue;

		[SerializeField]
		private Sprite _leftImage;

        [SerializeField]
        private SimpleWaitWheel _leftWheel;

        [SerializeField]
        private Control _leftContentContainer;

        [SerializeField]
        private SpriteText _leftError;

        [SerializeField]
		private SpriteText _rightKey;
		
		[SerializeField]
        private SpriteText _rightValue;
		
		[SerializeField]
		private Sprite _rightImage;

        [SerializeField]
        private SimpleWaitWheel _rightWheel;

        [SerializeField]
        private Control _rightContentContainer;

        [SerializeField]
        private SpriteText _rightError;

        public SpriteText LeftKey
		{
			get
			{
				return _leftKey;
			}
		}
		
		public SpriteText LeftValue
		{
			get
			{
				return _leftValue;
			}
		}
		
		public Sprite LeftImage
		{
			get
			{
				return _leftImage;
			}
		}

		public SpriteText RightKey
		{
			get
			{
				return _rightKey;
			}
		}
		
		public SpriteText RightValue
		{
			get
			{
				return _rightValue;
			}
		}
		
		public Sprite RightImage
		{
			get
			{
				return _rightImage;
			}
		}


        /// <summary>
        /// Fits the texture to the sprite's height while keeping the aspect ratio: width becomes
        /// min(sprite width, height × aspect), and extra texture width is cropped equally from both
        /// sides. For a 400×200 texture in a 200×150 sprite: ratio 2, target width 200, pixScale
        /// 1.33, uvWidth 266, uvShiftX 66, size (200,150). A 100×200 texture gives width 75 and
        /// uses the full texture. Returns false and changes nothing if either argument is null.
        /// </summary>
        public static bool SetSpriteImage(Sprite sprite, Texture2D texture)
        {
			if (sprite == null || texture == null)
				return false;

            // Assign the new image
            sprite.SetTexture(texture);

            // Calc UV
            float texWidth = texture.width;
            float texHeight = texture.height;

            Vector2 spriteSize = sprite.size;
            float spriteHeight = spriteSize.y;
            float spriteWidth = spriteSize.x;

            float ratio = texWidth / texHeight;

            float targetWidth = Mathf.Min(spriteWidth, spriteHeight * ratio);
            float pixScale = targetWidth / spriteHeight;

            float uvHeight = texHeight;
            float uvShiftY = (texHeight - uvHeight) / 2.0f;

            // UV width is in texture pixels: the slice whose aspect matches the target size,
            // centred horizontally. The sprite's design width then shrinks to the target, so
            // narrow images are not stretched.
            float uvWidth = uvHeight * pixScale;
            float uvShiftX = (texWidth - uvWidth) / 2.0f;

            // Fix Y
            sprite.uv_top = (int)uvShiftY;
            sprite.uv_height = (int)uvHeight;

            // Fix X
            sprite.uv_left = (int)uvShiftX;
            sprite.uv_width = (int)uvWidth;

            // Fix size
			sprite.DesignSize = new Vector2((int)targetWidth, (int)spriteHeight);

			return true;
        }

        /// <summary>
        /// Each side has three exclusive states: wheel, content and error. These setters switch
        /// only when that side's content container is assigned.
        /// </summary>
        public void SetLeftContentVisible()
        {
            if (_leftContentContainer != null)
            {
                _leftWheel.gameObject.SetActive(false);
                _leftError.gameObject.SetActive(false);
                _leftContentContainer.gameObject.SetActive(true);
            }
        }

        public void SetLeftErrorVisible()
        {
            if (_leftContentContainer != null)
            {
                _leftWheel.gameObject.SetActive(false);
                _leftContentContainer.gameObject.SetActive(false);
                _leftError.gameObject.SetActive(true);
            }
        }

        public void SetRightContentVisible()
        {
            if (_rightContentContainer != null)
            {
                _rightWheel.gameObject.SetActive(false);
                _rightError.gameObject.SetActive(false);
                _rightContentContainer.gameObject.SetActive(true);
            }
        }

        public void SetRightErrorVisible()
        {
            if (_rightContentContainer != null)
            {
                _rightWheel.gameObject.SetActive(false);
                _rightContentContainer.gameObject.SetActive(false);
                _rightError.gameObject.SetActive(true);
            }
        }

        public override void UnloadAssets()
        {
            base.UnloadAssets();

            UnloadTexture(_leftImage);
            UnloadTexture(_rightImage);
        }

        /// <summary>
        /// Detaches the texture from the sprite's shared material before destroying it; with no
        /// renderer or material nothing happens.
        /// </summary>
        private void UnloadTexture(Sprite sprite)
        {
            if (sprite == null) return;

            MeshRenderer meshRendererAsset = sprite.GetComponent<MeshRenderer>();
            if (meshRendererAsset == null) return;

            Material material = meshRendererAsset.sharedMaterial;
            if (material == null) return;

            Texture2D texture = material.mainTexture as Texture2D;
            material.mainTexture = null;

            Destroy(texture);
        }
	}
}
