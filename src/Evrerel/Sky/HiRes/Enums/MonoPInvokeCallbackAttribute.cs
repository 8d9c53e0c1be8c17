using System;

namespace Evrerel.Sky.HiRes.Enums
{
	/// <summary>
	/// Marks a static method that native code calls back, naming the delegate type it is called
	/// through (the attribute ahead-of-time compilers look for).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type)
		{
		}
	}
}
