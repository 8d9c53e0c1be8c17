/*
 * Builds a calendar category from a JSON-like dictionary whose top level holds "_id" and a nested
 * "data" dictionary. Create picks the subtype from "data": a non-empty "eventType" string gives a
 * CalendarCategoryByType, otherwise a non-empty "object" string gives a CalendarCategoryByObject,
 * and anything else gives null. Only a recognized category gets its id, name, description and
 * media copied in. The by-type subclass falls back to its linked CalendarEventType for any text
 * left empty. The by-object subclass picks a fixed icon rectangle by object ID.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Cache;
using Evrerel.MathLib;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Category for calendar events requests
	/// Could represent any request data containing or having an ID - Types, Categories, Objects etc.
	/// </summary>
	public class CalendarCategory
	{
		/// <summary>
		/// Filled by Create from the record's top-level "_id"; the other three fields come from the
		/// nested "data" dictionary.
		/// </summary>
		protected string _categoryID;
		protected string _name;
		protected string _description;
		protected string _mediaID;
		
		#region Properties
		public virtual string Name
		{ get { return _name; } }
		
		public virtual string Description
		{ get { return _description; } }
		
		/// <summary>
		/// The base category has no icon and returns an empty 0x0 rectangle; subclasses return this
		/// when they have no icon of their own.
		/// </summary>
		public virtual Rect IconRect
		{ get { return new Rect(0,0,0,0); } }
		
		public virtual string MediaID
		{ get { return _mediaID; } }
		
		#endregion
		
		#region Contructor
		public static CalendarCategory Create( IDictionary djson )
		{
			CalendarCategory category = null;
			
			// A "data" value that is not a dictionary becomes null through the "as" cast.
			IDictionary djsonCategory = djson["data"] as IDictionary;
			// detect if the category is for the local calendar (represents the event type)
			if( djsonCategory.Contains( "eventType" ))
			{
				string eventTypeID = djsonCategory["eventType"] as string;
				if( ! string.IsNullOrEmpty( eventTypeID ))
					{
						category = new CalendarCategoryByType( eventTypeID );
					}
			}
			
			// detect if the category is for the global calendar (represents the object id)
			if( category == null && djsonCategory.Contains( "object" ))
			{
				string objectID = djsonCategory["object"] as string;
				if( ! string.IsNullOrEmpty( objectID ))
					{
					category = new CalendarCategoryByObject(objectID);
					}
			}
			
			// recognized category
			if( category != null )
			{
				// Values that are not strings become null through "as", which the subclass getters
				// then treat as empty.
				category._categoryID = djson["_id"] as string;
				category._name = djsonCategory["name"] as string;
				category._description = djsonCategory["description"] as string;
				category._mediaID = djsonCategory["media"] as string;
			}
			
			return category;
		}
		#endregion
	}



/// A category that represents differrent event types
public class CalendarCategoryByType: CalendarCategory 
{
	#region Constructor
	
	public CalendarCategoryByType(string eventTypeID)
	{
		EventTypeID = eventTypeID;
	}
	
	public CalendarCategoryByType(CalendarEventType eventType)
	{
		EventTypeID = eventType.ID;
		this.eventType = eventType;
	}
	
	#endregion
	
	#region Properties
	
	public string EventTypeID { get; private set; }
	
	public CalendarEventType eventType { get; set; }
	
	public override string Name	
	{ get 
		{ 
			// An empty or null server name falls back to the linked event type's name; with no
			// event type linked, the stored value, possibly null, is returned.
			if( string.IsNullOrEmpty(_name) && eventType != null )
			{
				return eventType.Name;
			}
			return _name;
		} 
	}
	
	public override string Description	
	{ get 
		{ 
			if( string.IsNullOrEmpty(_description) && eventType != null )
			{
				return eventType.Description;
			}
			return _description;
		} 
	}
	
	public override string MediaID
	{
		get
		{
			// Unlike Name and Description, this never returns null: with no media of its own and
			// no event type, it gives string.Empty.
			if( string.IsNullOrEmpty( _mediaID ))
			{
				if( eventType != null )
				{
					return eventType.MediaID;
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return _mediaID;
			}
		} 
	}
	
	public override Rect IconRect
	{	get
		{
			// The icon always comes from the linked event type when one is set, ignoring anything
			// stored on the category.
			if( eventType != null )
			{
				return eventType.IconRect;
			}
			return base.IconRect;
		}
	}
	
	#endregion
}

/// <summary>
/// A category that represents different global objects
/// </summary>
public class CalendarCategoryByObject: CalendarCategory {
	
	#region Constructor
	
	public CalendarCategoryByObject(string objectID)
	{
		ObjectID = objectID;
	}
	
	#endregion
	
	#region Properties
	
	public string ObjectID { get; private set; }
	
	public SkyObject skyObject { get; set; }
		
	public override Rect IconRect
	{	get
		{
			// Each listed object ID maps to a fixed 40x40 rectangle; any other ID falls back to
			// the empty base rectangle.
			if (ObjectID == "6-25544" ) return new Rect (40, 120, 40, 40);
			if (ObjectID == "10-199706101" ) return new Rect (120, 120, 40, 40);
			if (ObjectID == "10-201107001" ) return new Rect (80, 120, 40, 40);
			if (ObjectID == "10-200600101" ) return new Rect (0, 160, 40, 40);
			if (ObjectID == "6-20580" ) return new Rect (0, 120, 40, 40);
			return base.IconRect;
		}
	}
	
	#endregion
}
}
