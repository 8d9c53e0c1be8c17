/*
 * Configures selectable small solar-system bodies from an orbital-element record, normalising
 * scale factors and a minimum on-screen size. Dwarf bodies build on it.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class SmallSolarObject : SolarObject
	{
		public SmallSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject) : base(elliptical.id, elliptical.type, elliptical.name, baseObject, false)
		{
			IsSelectable = true;
			ObjectModelType = (ModelType)elliptical.hasModel;
			Albedo = elliptical.albedo;

			_fakeRadiusScale = elliptical.fakeRadiusScale;
			// A zero radius scale is read as unset and becomes 1.
			if (_fakeRadiusScale == 0.0f) _fakeRadiusScale = 1.0f;
			_fakeOrbitScale = 1.0f;
			_fakeGlobalScale = 1.0f;

			MinAllowablePixelSize = 8.0f * Utils.NotRoundedPixelScale(1);
		}

		public override string GetFiguresKind()
		{
			return "sso";
		}
	}
}
