/*
 * Builds planets and moons from a PlanetObject record and wraps their position math in a
 * BaseSolarObject linked to the parent's base object. It sets selectability, fake scale factors
 * and minimum on-screen pixel sizes. It overrides Saturn's angular size and the rise/set
 * correction. Apparent magnitude is computed from per-body formulas keyed by id, which combine the
 * phase angle toward the Sun with the observer and Sun distances. Icons, localized comments,
 * figure kinds and info values are then specialised by name or tag.
 */
using System;
using Evrerel.MathLib;
using UnityEngine;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class PlanetSolarObject : SolarObject
	{
		/// <summary>
		/// Both distances in GetMagnitude are divided by this, so r and d enter the formulas in AU
		/// units.
		/// </summary>
		private const double AU = 23481.065876628472;

		/// <summary>
		/// A null parent gives a base object with no parent base.
		/// </summary>
		public PlanetSolarObject(PlanetObject planet, SolarObject parent, IBodyMath objectMath, bool isMoon) : base(planet.id, SkyObjectType.Planet, planet.name,
			new BaseSolarObject(planet.name, objectMath, parent != null ? parent.baseObject : null, planet.radius, true, 1.0), isMoon)
		{
			IsSelectable = planet.selectable;
			HasMissions = planet.hasMissions;
			ObjectModelType = (ModelType)planet.hasModel;

			_fakeRadiusScale = planet.fakeRadiusScale;
			_fakeOrbitScale = planet.fakeOrbitScale;
			// Here the orbit scale compounds with the parent's, for example 2 × 3 gives 6.
			if (id == 91)
			{
				_fakeOrbitScale *= parent.FakeOrbitScale;
			}

			_fakeGlobalScale = planet.fakeGlobalScale;

			// Moons get 6 and other selectable bodies get 10, multiplied by the pixel scale (12
			// and 20 at scale 2). Unselectable bodies skip this.
			if (IsSelectable)
			{
				if (IsMoon)
				{
					MinAllowablePixelSize = 6.0f * Utils.NotRoundedPixelScale(1);
				}
				else
				{
					MinAllowablePixelSize = 10.0f * Utils.NotRoundedPixelScale(1);
				}
			}

			// Applied after the block above, so id 0 always ends at 12 × pixel scale.
			if (id == 0)
			{
				MinAllowablePixelSize = 12.0f * Utils.NotRoundedPixelScale(1);
			}
		}

		public override string TypeIdentifier { get { return "Planets"; } }

		public override double AngularSize
		{
			get
			{
				// For Saturn, atan2 of a fixed constant over the distance from the navigator
				// centre replaces the base size. GetValueForKey reports this as the "with rings"
				// diameter.
				if (name == "Saturn")
				{
					Vector3D position = baseObject.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter);
					return Math.Atan2(22.03578716057134, position.magnitude);
				}
				return base.AngularSize;
			}
		}

		private const double DifractionAngle = 34D / 60D;
		/// <summary>
		/// Half the spheroid size. The Sun adds 34/60° ≈ 0.00989 rad.
		/// </summary>
		protected override double RiseSetCorrection
		{
			get
			{
				double result = SpheroidAngularSize / 2;
				if (this.name == "Sun")
				{
					result += DifractionAngle * Math.PI / 180.0;
				}
				return result;
			}
		}

		/// <summary>
		/// The observer sits at navigator position plus centre. r is observer-to-body and d is
		/// body-to-Sun, both in AU. For Jupiter with d=5 and r=4: constTerm = 5·log10(20) ≈ 6.51,
		/// so the result is −8.93 + 6.51 ≈ −2.42.
		/// </summary>
		public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
		{
			// Illumating angle
			double phase = UnsignedPhaseAngle(sun);
			double phase_grad = phase * MathUtils.rad2grad;

			Vector3D position = navigator.Position(JD) + navigator.Center(JD);

			Vector3D z = sun.realPosition;
			// Earth to our planet
			double r = Vector3D.Distance(realPosition, position) / AU;
			// Our planet to sun
			double d = Vector3D.Distance(realPosition, z) / AU;

			double constTerm = 5 * System.Math.Log10(d * r);
			switch (id)
			{
				case 0: // Sun
					double r2 = r / 206264.806;
					return (float)(4.83 + 5 * (Math.Log10(r2) - 1));
				case 1: // Mercury
					// The quadratic is centred at 50°. At a phase of 50°, b2=0 and the result is
					// 1.16 + constTerm.
					double b2 = phase_grad - 50;
					return (float)(1.16 + constTerm + 2.838E-2 * b2 + 1.0230E-4 * b2 * b2);
				case 2: // Venus
					return (float)(-4 + constTerm + 1.322E-2 * phase_grad + 4.247E-7 * phase_grad * phase_grad * phase_grad);
				case 31: // Earth's Moon
					double cosPhase = Math.Cos(phase);
					Vector3D center = navigator.Center(JD);
					double rs = Vector3D.Distance(ref center, ref z) / AU;

					double rs2 = r * r;
					double d2 = d * d;
					double rs2a = rs * rs;
					double cosa = Vector3D.Dot(realPosition, center);

					// Mbm scales the light for shadowing and stays 1 unless cosa exceeds rs². Then
					// b1 ≥ the lunar radius gives 1e-9, which keeps log10 finite. A b1 within
					// ±radius gives a partial fraction.
					double Mbm = 1;
					double rze = 6371; // radius Zemli
					double rlbm = baseObject.Radius; // лунный радиус
					double r3;
					if (cosa > rs2a)
					{
						double RZA = 109 * rze / AU;
						double RZAminRze = RZA - rze / AU;
						double cos1 = cosa / rs2a;
						double b1 = RZA - RZAminRze * cos1 - Math.Sqrt((1 - RZAminRze / rs) * (d2 - cosa * cos1));
						if (b1 >= rlbm)
						{
							Mbm = 1e-9;
						}
						else if (b1 > -rlbm)
						{
							r3 = b1 / rlbm;
							// r3 lies in (−1,1). r3=0 gives 0.5.
							Mbm = 0.5 - (Math.Asin(r3) + r3 * Math.Sqrt(1 - r3 * r3)) / Math.PI;
						}
					}

					double f1 = Math.Sqrt(1 - cosPhase * cosPhase);
					// At phase 0 mp=1, and at π it is 0.
					double mp = (1 - phase / Math.PI) * cosPhase + f1 / Math.PI;
					double br = rlbm / AU;
					double pa1 = 0.136;
					double xt = 2 * pa1 * br * br * mp / (3 * rs2 * d2) * Mbm;
					// The relative flux xt becomes a magnitude offset from −26.73.
					return (float)(-26.73 - 2.5 * Math.Log10(xt));
				case 4: // Mars
					return (float)(-1.3 + constTerm + 1.486E-2 * phase_grad);
				case 5: // Jupiter
					return (float)(-8.93 + constTerm);
				case 6: // Saturn
					double t = (JD - MathUtils.jd0) / MathUtils.cy; // Centuries from January 1.5 2000
					// The iz and aw polynomials are converted to radians. zq combines them with
					// the direction from the navigator centre. ib = −2.6|zq| + 1.25zq², so zq=0.4
					// gives −0.84.
					double iz = 0.017453292519943295 * ((4E-6 * t - 1.2998E-2) * t + 28.075216);
					double aw = 0.017453292519943295 * ((4.12E-4 * t + 1.394681) * t + 169.50847);
					Vector3D posSaturn = navigator.Center(JD);
					Vector3D posr = this.realPosition - posSaturn;
					double dax = Math.Atan2(posr.z, posr.x);
					double dey = Math.Atan2(-posr.y, Math.Sqrt(posr.x * posr.x + posr.z * posr.z));
					double zq = Math.Sin(iz) * Math.Cos(dey) * Math.Sin(dax - aw) - Math.Cos(iz) * Math.Sin(dey);
					double ib = -2.6 * Math.Abs(zq) + 1.25 * zq * zq;
					return (float)(-8.68 + constTerm + 4.4E-2 * phase_grad + ib);
				case 7: // Uranus
					return (float)(-6.85 + constTerm);
				case 8: // Neptune
					return (float)(-7.05 + constTerm);
				case 91:
					return (float)(-1 + constTerm);
				default:
					// Ids with no formula use the base magnitude.
					return base.GetMagnitude(sun, JD, navigator);
			}
		}

		public override string Comment
		{
			get
			{
				// A result is cached only when Localize returns something other than the key.
				// Otherwise comment stays null and the lookup repeats on each read. Pluto is never
				// looked up.
				if (comment == null && name != "Pluto")
				{
					string key = "syn_" + tag, result = Localization.Localize(key, "name");
					comment = (key != result) ? result : null;
				}
				return comment;
			}
		}

		public override Texture Icon
		{
			get
			{
				string suffix = (Utils.PixelScale(1) >= 2f) ? "@2x" : string.Empty;
				return Resources.Load("Textures/Interface/Search/Planets/" + baseObject.Name + suffix) as Texture;
			}
		}

		public override string IconName { get { return "Planets/" + baseObject.Name; } }

		public override string GetFiguresKind()
		{
			// Tags are checked in order. Any other tag falls back to "planet_moons" for moons or
			// "planet" otherwise.
			if (this.tag == "Sun")
			{
				return "sun";
			}
			if (this.tag == "Moon")
			{
				return "moon";
			}
			if (this.tag == "Earth")
			{
				return "earth";
			}
			if (this.tag == "Ninth")
			{
				return "ninth";
			}
			return IsMoon ? "planet_moons" : "planet";
		}

		public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
		{
			string result = base.GetValueForKey(key, JD, sun, navigator);
			// Shows the spheroid diameter followed by the ring-inclusive diameter. Both radii are
			// doubled and converted to degrees.
			if (key == "APPARENT_DIAMETER" && name == "Saturn")
			{
				result = FormatUtils.DegreeToString(2 * SpheroidAngularSize * Mathf.Rad2Deg, false) + " (" + Localization.Localize("with_rings") + ": " + FormatUtils.DegreeToString(2 * AngularSize * Mathf.Rad2Deg, false) + ")";
			}
			if (key == "SATELLITES" && string.IsNullOrEmpty(result))
			{
				result = "-";
			}

			// For "Ninth", every earlier result is discarded. A per-key "_TAG_VALUE_Ninth" info
			// string is used instead, or "---" when it is untranslated.
			if (this.tag == "Ninth")
			{
				string _key = key + "_TAG_VALUE_" + this.tag;
				string _result = Localization.Localize(_key, "info");
				if (_key != _result)
				{
					return _result;
				}
				return "---";
			}

			return result;
		}

		/// <summary>
		/// Only these three tags report an atlas.
		/// </summary>
		public override bool AtlasAvailability { get { return (tag == "Venus" || tag == "Moon" || tag == "Mars"); } }
	}
}
