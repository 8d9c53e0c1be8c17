/*
 * Describes a meteor shower as a sky object that other code reads through keyed lookups, a cached
 * search term, a cached date-range comment and an icon. GetValueForKey turns each supported key
 * into a display string from position, magnitude, constellation, activity days, speed or rating.
 * Search and Comment build their values on first access and return that same value afterwards. The
 * nested Light type holds per-streak positions, deltas, alpha, time and speed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using vec3 = UnityEngine.Vector3;

using Evrerel.Astronomy;

namespace Evrerel.Sky {
	public class Meteor : StaticObject, IInfoObject {

		/// <summary>
		/// Per-streak state: head and tail positions, start and finish points, offsets of head and
		/// tail from the target, plus alpha, elapsed time and speed.
		/// </summary>
		public class Light {
			public vec3 tailPosition;
			public vec3 headPosition;
			public vec3 startPosition;
			public vec3 finishPosition;
			public vec3 headToTargetDelta;
			public vec3 tailToTargetDelta;
			public float alpha;
			public float time;
			public float speed;
		}

		public bool visible = false;
		public List<Light> lights;

		public float speed { get; set; }
		public int rating { get; set; }
		/// <summary>
		/// startDay, finishDay and peakDay are day offsets; Comment adds start and finish to 1
		/// January of the current year.
		/// </summary>
		public int startDay { get; set; }
		public int finishDay { get; set; }
		public int peakDay { get; set; }

		public override SkyObjectType type {
			get {
				return SkyObjectType.MeteorShower;
			}
		}
		public override double targetFov {
			get {
				return 45;
			}
		}

		// --- public API ---

		public string[] GetFactsIdentifiers() {
			return new string[]{
				tag, "Meteors"
			};
		}

		public string GetFiguresKind() {
			return "meteor";
		}

		public string GetInfographicsKind() {
			return null;
		}

		/// <summary>
		/// Any key not listed returns null, and CONSTELLATION gives null when no constellation is
		/// set, so callers must handle null.
		/// </summary>
		public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator) {
			if(key == "RA") {
				return FormatUtils.HourToString(ra);
			} 
			else if(key == "DEC") {
				return FormatUtils.DegreeToString(dec, true);
			}
			else if(key == "VISUAL_MAGNITUDE") {
				return magnitude.ToString();
			}
			else if(key == "AZM") {
				return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
			}
			else if(key == "ALT") {
				return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
			}
			else if(key == "CONSTELLATION") {
				if(constellation == null) return null;
				return Localization.Localize("name_" + constellation, "name");
			}
			else if(key == "METEOR_BEGIN") {
				return FormatUtils.FormatDay(startDay);
			}
			else if(key == "METEOR_END") {
				return FormatUtils.FormatDay(finishDay);
			}
			else if(key == "METEOR_PEAK") {
				return FormatUtils.FormatDay(peakDay);
			}
			else if(key == "METEOR_SPEED") {
				return FormatUtils.FormatSpeed(speed);
			}
            else if (key == "METEOR_RATING") {
                // The rating becomes part of the localization key, for example rating 3 looks up
                // "MeteorRating3".
                return Localization.Localize("MeteorRating" + rating);
            }
			else return null;
		}

		public string galleryTag {
			get {
				return tag;
			}
		}

		public bool Allowed3D {
			get {
				return false;
			}
		}

		public bool AtlasAvailability {
			get {
				return false;
			}
		}

		public List<string> Missions {
			get {
				return null;
			}
		}

		public override IList<string> Search { 
			get {
				// Built once and cached, so later changes to Title are not reflected.
				if(search == null) {
					search = new List<string>();
					// A hyphen at index 1 drops the first two characters, for example "a-Foo"
					// gives "Foo"; any other title is used whole.
					if(Title.IndexOf("-") == 1) {
						search.Add(Title.Substring(2, Title.Length - 2));
					} else {
						search.Add(Title);
					}
				}
				return search;
			}
		}

		public override string Comment { 
			get {
				if(comment == null) {
					// The year comes from the current time at first access, and the cached text
					// keeps that year's dates afterwards.
					AstroDate date = new AstroDate(TimeManager.Instance.NowJD, 0);
					AstroDate yearStart = new AstroDate(date.year, 1, 1);
					DateTime d1 = TimeUtils.LocalDate((double)yearStart + startDay);
					DateTime d2 = TimeUtils.LocalDate((double)yearStart + finishDay);
					comment = d1.ToString("d MMMM") + " - " + d2.ToString("d MMMM");
				}
				return comment;
			}
		}

		public override Texture Icon {
			get {
				// A pixel scale of 2 or more loads the "@2x" texture variant.
				string highResPostfix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
				return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + highResPostfix) as Texture;
			}
		}
		
		public override string IconName {
			get {
				return "Other/MeteorShower";
			}
		}
	}
}
