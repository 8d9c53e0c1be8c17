/*
 * Holds a galaxy row, an id and a type string, and maps that string to the GalaxyType enum through
 * a static table with one key per enum member; Type is derived on each read and kept out of the
 * SQLite mapping.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Sky
{
	public sealed class DSOGalaxyInfo	//Таблица с информацией о галактиках
	{
		public enum GalaxyType 
		{ 
			S0, Sa, Sb, Sc, SBa, SBb, SBc, E0, E1, E2, E3, E4, E5, E6, E7, Irr
		}
		
		public int id { get; set; }
		public string type { get; set; }
		
		//Каждому типу соответствует свой id
		
		public static Dictionary<string, GalaxyType> typeDictionary = new Dictionary<string, GalaxyType>()
		{
			{"S0", GalaxyType.S0},
			{"Sa", GalaxyType.Sa},
			{"Sb", GalaxyType.Sb},
			{"Sc", GalaxyType.Sc},
			{"SBa", GalaxyType.SBa},
			{"SBb", GalaxyType.SBb},
			{"SBc", GalaxyType.SBc},
			{"E0", GalaxyType.E0},
			{"E1", GalaxyType.E1},
			{"E2", GalaxyType.E2},
			{"E3", GalaxyType.E3},
			{"E4", GalaxyType.E4},
			{"E5", GalaxyType.E5},
			{"E6", GalaxyType.E6},
			{"E7", GalaxyType.E7},
			{"Irr", GalaxyType.Irr}
		};
		
		[SQLite.Ignore]
		public GalaxyType Type
		{
			get
			{
				// A type string outside the table's keys, including one with different letter
				// case, throws KeyNotFoundException, and a null type throws ArgumentNullException.
				return typeDictionary[type];
			}
		}
	}
}
