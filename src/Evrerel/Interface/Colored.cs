using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>A control with a colour, set from Styles through colorTag (UIUtils).</summary>
	public class Colored : Control
	{
		public string colorTag;
		public Color color = Color.white;
		public Color finalColor = Color.white;

		public override void OnLayout()
		{
			finalColor = color;
			finalColor.a *= finalAlpha;
			base.OnLayout();
		}
	}

	public class SpriteBase : Colored
	{
	}

	/// <summary>
	/// An image: a texture on the sprite's own material, showing the sub-rectangle uv_left, uv_top,
	/// uv_size (uv_width, uv_height) of it.
	/// </summary>
	public class Sprite : SpriteBase
	{
		public Texture optionalTexture;
		public float uv_left;
		public float uv_top;
		public Vector2 uv_size = Vector2.one;
		Material _material;

		public float uv_width {
			get { return uv_size.x; }
			set { uv_size.x = value; }
		}

		public float uv_height {
			get { return uv_size.y; }
			set { uv_size.y = value; }
		}

		public Material material {
			get {
				if (_material == null) {
					_material = new Material(Shader.Find("Unlit/Transparent"));
					if (optionalTexture != null)
						_material.mainTexture = optionalTexture;
				}
				return _material;
			}
		}

		public Texture texture {
			get { return material.mainTexture; }
		}

		public void SetMaterial(Material m)
		{
			_material = m;
			UpdateMesh();
		}

		public void SetTexture(Texture t)
		{
			material.mainTexture = t;
			UpdateMesh();
		}

		public void SetTexture(string resourceFolder, string name)
		{
			SetTexture(Resources.Load<Texture2D>(resourceFolder + "/" + name));
		}

		public Vector2 ScaledUVSize()
		{
			return uv_size;
		}

		// Headless there is no mesh to rebuild: the sub-rectangle is kept in the fields.
		public void UpdateMesh()
		{
		}
	}

	/// <summary>A nine-slice image: corners keep their size and the middle stretches.</summary>
	public class Sprite9 : SpriteBase
	{
	}

	/// <summary>
	/// Text. Its size comes from characterSize (design units, set from Styles through
	/// characterSizeTag); text is measured as a fixed-pitch font, half as wide as high, and wraps
	/// at the expected width when one is set.
	/// </summary>
	public class SpriteText : Colored
	{
		public string characterSizeTag;
		public float characterSize = 16;
		public int finalScaleType;
		public float relativeScale;
		public Material textMaterial;

		[SerializeField]
		string text = "";
		string displayString = "";
		float expectedWidth;
		float expectedHeight;
		Vector2 initialSize;
		bool initialised;

		static readonly Regex markup = new Regex("<[^>]*>|\\[[0-9a-fA-F]{6}\\]|\\[-\\]");

		public override void Awake()
		{
			base.Awake();
			Init();
		}

		void Init()
		{
			if (!initialised) {
				initialised = true;
				initialSize = DesignSize;
				Rebuild();
			}
		}

		public string Text {
			get { return text; }
			set {
				Init();
				text = value ?? "";
				Rebuild();
			}
		}

		public string DisplayString {
			get { return displayString; }
		}

		public Vector2 InitialSize {
			get { Init(); return initialSize; }
		}

		public Material TextMaterial {
			get { return textMaterial; }
			set { textMaterial = value; }
		}

		float CharWidth {
			get { return characterSize * 0.5f; }
		}

		float LineHeight {
			get { return characterSize * 1.25f; }
		}

		public float RealTextWidth {
			get { return Width(displayString); }
		}

		public float GetTextWidth(string s)
		{
			return Width(Plain(s));
		}

		public Vector2 GetTextSizeSimple(string s)
		{
			string p = Plain(s);
			return new Vector2(Width(p), p.Split('\n').Length * LineHeight);
		}

		public void SetExpectedWidth(float w)
		{
			expectedWidth = w;
			expectedHeight = 0;
			Rebuild();
		}

		public void SetExpectedWidthAndHeight(float w, float h)
		{
			expectedWidth = w;
			expectedHeight = h;
			Rebuild();
		}

		public void SetCharacterSize(float s)
		{
			characterSize = s;
			Rebuild();
		}

		static string Plain(string s)
		{
			return s == null ? "" : markup.Replace(s, "");
		}

		float Width(string s)
		{
			int longest = 0;
			foreach (string line in s.Split('\n'))
				longest = Mathf.Max(longest, line.Length);
			return longest * CharWidth;
		}

		/// <summary>Wraps the text at the expected width; the height follows unless it was given.</summary>
		void Rebuild()
		{
			string plain = Plain(text);
			if (expectedWidth <= 0) {
				displayString = plain;
				return;
			}
			int perLine = Mathf.Max(1, (int)(expectedWidth / CharWidth));
			List<string> lines = new List<string>();
			foreach (string paragraph in plain.Split('\n')) {
				StringBuilder line = new StringBuilder();
				foreach (string word in paragraph.Split(' ')) {
					if (line.Length > 0 && line.Length + 1 + word.Length > perLine) {
						lines.Add(line.ToString());
						line.Length = 0;
					}
					if (line.Length > 0)
						line.Append(' ');
					line.Append(word);
				}
				lines.Add(line.ToString());
			}
			displayString = string.Join("\n", lines);
			DesignSize.x = expectedWidth;
			DesignSize.y = expectedHeight > 0 ? expectedHeight : plain.Length == 0 ? 0 : lines.Count * LineHeight;
		}
	}

	/// <summary>A one-line text that scrolls when it is wider than its control.</summary>
	public class ScrollingText : SpriteText
	{
	}
}
