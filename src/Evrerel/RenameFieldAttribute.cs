using System;

namespace Evrerel
{
	/// <summary>
	/// Shows a serialized field under another name in the editor; it changes nothing at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RenameFieldAttribute : Attribute
	{
		public RenameFieldAttribute(string name)
		{
		}
	}
}
