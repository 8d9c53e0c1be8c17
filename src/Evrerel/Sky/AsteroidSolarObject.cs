/*
 * Represents asteroids in the sky search under the "Asteroids" type identifier. Its search icon is
 * named after the underlying object, and the doubled-resolution variant is used when the pixel
 * scale is 2 or more.
 */
using UnityEngine;

using Evrerel;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;


namespace Evrerel.Sky
{
public class AsteroidSolarObject : SmallSolarObject
{
	public AsteroidSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject)
		: base(elliptical, baseObject) {
	}

	public override string TypeIdentifier {
		get { return "Asteroids"; }
	}
	
	override public Texture Icon
	{
		get {
			string sufix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
			
			var texture = Resources.Load("Textures/Interface/Search/Asteroids/" + baseObject.Name + sufix) as Texture;
			// Resource loading yields null when no texture matches the object's name, so unnamed
			// asteroids share the generic asteroid icon, with the same resolution suffix.
			if (texture == null) {
				texture = Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + sufix) as Texture;
			}
			return texture;
		}
	}

	override public string IconName {
		get { return "Asteroids/" + baseObject.Name; }
	}

	override public string DefaultIconName {
		get { return "Asteroids/Asteroid"; }
	}
}
}
