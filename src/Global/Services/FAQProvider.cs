using System;
using System.Collections.Generic;
using System.IO;
using Evrerel.Cache;
using Evrerel.Download;
using Evrerel.Lang;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The FAQ shown from the menu: downloaded from Host + path and kept in the file cache for a day.
/// The file holds the questions by language: {"en": [{"question": .., "answer": ..}], "ru": [..]};
/// Entries are those of the active language, else English.
/// </summary>
public static class FAQProvider {
    public static string Host = "http://faq.example/";
    public static readonly TimeSpan MaxAge = TimeSpan.FromDays(1);

    public static List<KeyValuePair<string, string>> Entries = new List<KeyValuePair<string, string>>();
    public static event Action Updated;

    public static void PrepareFAQ(string path) {
        string file = FileCache.PathFor("FAQ", path.Replace('/', '_'));
        CachedDownload.Get(new Uri(new Uri(Host), path), file, MaxAge, local => {
            if (local != null)
                Load(local);
        });
    }

    static void Load(string file) {
        try {
            var byLanguage = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object>;
            if (byLanguage == null)
                return;
            object list;
            if (!byLanguage.TryGetValue(Language.Short, out list) && !byLanguage.TryGetValue(Language.Default, out list))
                return;
            var entries = new List<KeyValuePair<string, string>>();
            foreach (var item in (List<object>)list) {
                var d = (Dictionary<string, object>)item;
                entries.Add(new KeyValuePair<string, string>(d["question"] as string, d["answer"] as string));
            }
            Entries = entries;
            if (Updated != null)
                Updated();
        } catch (Exception e) {
            Debug.LogError("FAQProvider: can't read " + file + ": " + e.Message);
        }
    }
}
