using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The interface strings. They come from StreamingAssets/Localization/&lt;language&gt;.json, an object of
/// tables (the second argument of Localize, "main" when none is given), each mapping keys to text.
/// A key that no table holds comes back as it is.
/// </summary>
public static class Localization
{
	public const string DefaultTable = "main";
	public static string systemLanguage = "English";
	public static string activeLanguage = "English";

	static Dictionary<string, Dictionary<string, string>> tables;

	public static string activeLanguageShort {
		get { return activeLanguage == "English" ? "en" : activeLanguage.Substring(0, 2).ToLowerInvariant(); }
	}

	public static string Localize(string key, string table = DefaultTable)
	{
		if (key == null)
			return null;
		if (tables == null)
			Load();
		Dictionary<string, string> strings;
		string text;
		if (tables.TryGetValue(table ?? DefaultTable, out strings) && strings.TryGetValue(key, out text))
			return text;
		foreach (Dictionary<string, string> other in tables.Values)
			if (other.TryGetValue(key, out text))
				return text;
		return key;
	}

	/// <summary>Reads the strings of the active language again (after it changed or the data moved).</summary>
	public static void Load()
	{
		tables = new Dictionary<string, Dictionary<string, string>>();
		string file = Path.Combine(Application.streamingAssetsPath, "Localization", activeLanguage + ".json");
		if (!File.Exists(file)) {
			Debug.Log("Localization: no strings file " + file);
			return;
		}
		tables = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file));
	}
}
