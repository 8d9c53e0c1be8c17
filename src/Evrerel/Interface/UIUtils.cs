using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>Applies Styles' colour tags (and text size tags) to every control below a transform.</summary>
	public static class UIUtils
	{
		public static void ChangeStyleRecursively(Transform root, Func<string, Color> colorByKey, Func<string, int> fontSizeByKey)
		{
			ColorizeRecursively(root, colorByKey);
			foreach (SpriteText text in root.GetComponentsInChildren<SpriteText>(true)) {
				if (string.IsNullOrEmpty(text.characterSizeTag))
					continue;
				int fontSize = fontSizeByKey(text.characterSizeTag);
				if (fontSize > 0)
					text.SetCharacterSize(fontSize);
			}
		}

		public static void ColorizeRecursively(Transform root, Func<string, Color> colorByKey)
		{
			foreach (Colored c in root.GetComponentsInChildren<Colored>(true))
				if (!string.IsNullOrEmpty(c.colorTag))
					c.color = colorByKey(c.colorTag);
		}

		static readonly Regex href = new Regex("<a href=\"?([^\">]*)\"?>(.*?)</a>");

		/// <summary>Shows each link's text in the "linkColor" colour.</summary>
		public static string ColorizeHrefs(string text, Func<string, Color> colorByKey)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			Color c = colorByKey("linkColor");
			string hex = string.Format("{0:X2}{1:X2}{2:X2}", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255));
			return href.Replace(text, "<color=#" + hex + ">$2</color>");
		}
	}

	public static class ControlExtensions
	{
		/// <summary>The first control of type T named childName below parent, at any depth.</summary>
		public static T GetChild<T>(this Control parent, string childName) where T : Control
		{
			foreach (T c in parent.GetComponentsInChildren<T>(true))
				if (c.name == childName && c != parent)
					return c;
			return null;
		}

		public static Vector2 size(this Control c)
		{
			return c.size;
		}
	}

	public class UserInterfaceManager
	{
		public enum DesignScale { }

		/// <summary>
		/// Pixels per design unit: the screen density over 160 dpi in half steps, at least 1 (1 when
		/// the density is unknown).
		/// </summary>
		public static float Scale {
			get {
				float dpi = Screen.dpi;
				return dpi <= 0 ? 1 : Mathf.Max(1, Mathf.Round(dpi / 160 * 2) / 2);
			}
		}
	}
}
