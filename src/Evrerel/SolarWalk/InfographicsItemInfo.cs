/*
 * Plain data for one infographics entry: name, item type, and localized name and value.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class InfographicsItemInfo
	{	
		public string Name {get; set;}
		public InfographicsItemType Type {get; set;}
		
		public string LocalizedName {get; set;}
		public string LocalizedValue {get; set;}
	}
}
