/*
 * Builds Unity matrices for a pure translation, rotation or scaling by passing identity values for
 * the other two TRS parts; combine them by multiplying.
 */
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Single-transform matrices, to be multiplied together.
	/// </summary>
	public static class Matrix4x4Extensions
	{
		public static Matrix4x4 Translation(Vector3 position)
		{
			return Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
		}

		public static Matrix4x4 Rotation(Quaternion rotation)
		{
			return Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
		}

		public static Matrix4x4 Scaling(Vector3 scale)
		{
			return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);
		}
	}
}
