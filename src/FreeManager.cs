/*
 * Locking check for sky objects; IsObjectLocked always returns false.
 */
using UnityEngine;
using Evrerel.Sky;

public class FreeManager {

	public FreeManager() {
	}

	public static bool IsObjectLocked(SkyObject obj)
	{
		return false;
	}
}
