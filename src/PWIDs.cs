/// <summary>
/// Two static, writable string identifiers that any code can read or reassign.
/// </summary>
public static class PWIDs
{
	public static string pushwooshID = "EMPTY";
	public static string pushwooshGCM = "EMPTY";
}
