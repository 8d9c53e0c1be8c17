/*
 * Represents comets in the sky search under the "Comets" type identifier; every comet shares one
 * icon name and one texture, loaded in its @2x variant when the pixel scale is 2 or more.
 */
using UnityEngine;

using Evrerel;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;


namespace Evrerel.Sky
{
public class CometSolarObject : SmallSolarObject
{
	public CometSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject) : base(elliptical, baseObject) {
	}

	public override string TypeIdentifier {
		get { return "Comets"; }
	}
	
	override public Texture Icon
	{
		get {
			string sufix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
			
			return Resources.Load("Textures/Interface/Search/Other/Comet" + sufix) as Texture;
		}
	}

	override public string IconName
	{
		get { return "Other/Comet"; }
	}
}
}
