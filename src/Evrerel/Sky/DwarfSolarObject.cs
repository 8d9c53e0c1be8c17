/*
 * Represents dwarf-planet bodies. Each one loads a search icon named after the body and falls back
 * to a generic dwarf texture when no named texture exists. On screens with a pixel scale of 2 or
 * more, the "@2x" variant is used.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class DwarfSolarObject : SmallSolarObject
	{
		public DwarfSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject) : base(elliptical, baseObject) { }

		public override string TypeIdentifier { get { return "Dwarfs"; } }

		public override Texture Icon
		{
			get
			{
				string suffix = (Utils.PixelScale(1) >= 2f) ? "@2x" : string.Empty;
				Texture texture = Resources.Load("Textures/Interface/Search/Dwarfs/" + baseObject.Name + suffix) as Texture;
				if (texture == null)
				{
					texture = Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + suffix) as Texture;
				}
				return texture;
			}
		}

		public override string IconName { get { return "Dwarfs/" + baseObject.Name; } }

		public override string DefaultIconName { get { return "Dwarfs/Dwarf"; } }
	}
}
