/*
 * Resolves gallery content in three levels, from object tags to folder ids to media ids, and keeps
 * each medium's details in memory. Request methods download a JSON file through CachedDownload
 * with a one-day maximum age, then parse whatever local path comes back. getFolderId and
 * getFolderMedia only read files already in the cache and never download. Parsed tags, folder
 * lists and media accumulate in three dictionaries shared through Instance. AddMedium is the only
 * place media entries are created, whether they come from a folder listing or a single medium
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evrerel.Cache;
using Evrerel.Download;
using Evrerel.MathLib;
using MiniJSON;
using UnityEngine;

namespace Evrerel {
    /// <summary>
    /// Index of the remote media gallery: object tags -> folder ids -> media ids, and each
    /// medium's data (sizes and content types of its attachments). Downloads are kept in the
    /// file cache for a day. Files under Host:
    ///   tags.json                {"tags": {"Mars": "planets/mars", ...}}
    ///   folders/&lt;folderId&gt;.json  {"media": [medium, ...]}   (folder id escaped)
    ///   media/&lt;mediaId&gt;.json     medium
    ///   media/&lt;mediaId&gt;/&lt;attachment&gt;&lt;extension&gt;  the picture
    /// medium: {"id", "name", "description", "copyright", "attachments": [{"id": "1920x1080", "type": "image/jpeg"}]}.
    /// </summary>
    public class GalleryProvider {
        public static string Host = "http://gallery.example/gallery/";
        public static readonly TimeSpan MaxAge = TimeSpan.FromDays(1);

        public static readonly GalleryProvider Instance = new GalleryProvider();

        /// <summary>
        /// Null until a valid tags file is parsed; after that it is replaced only by another valid
        /// one.
        /// </summary>
        Dictionary<string, string> tags;
        readonly Dictionary<string, List<string>> folderMedia = new Dictionary<string, List<string>>();
        readonly Dictionary<string, GalleryPictureData> media = new Dictionary<string, GalleryPictureData>();

        public void RequestGalleryTags(Action<Dictionary<string, string>> done) {
            Fetch("tags.json", path => {
                LoadTags(path);
                // done always receives a dictionary, empty when nothing valid was loaded, and it
                // runs even when the download yields no path.
                done(tags ?? new Dictionary<string, string>());
            });
        }

        public void RequestGalleryFolderMedia(string folderId, Action<List<string>> done) {
            Fetch(FolderFile(folderId), path => {
                LoadFolder(folderId, path);
                List<string> list;
                done(folderMedia.TryGetValue(folderId, out list) ? list : new List<string>());
            });
        }

        public void RequestMediaData(string mediaId, Action<GalleryPictureData> done) {
            // Media already in memory are answered at once, without a download.
            GalleryPictureData data = GetMediaData(mediaId);
            if (data != null) {
                done(data);
                return;
            }
            Fetch("media/" + Uri.EscapeDataString(mediaId) + ".json", path => {
                var d = path == null ? null : ReadJson(path) as Dictionary<string, object>;
                if (d != null)
                    AddMedium(d);
                // done receives null when the file was missing, unreadable or had no id.
                done(GetMediaData(mediaId));
            });
        }

        /// <summary>Folder of a tag from what is loaded or cached, or null.</summary>
        public string getFolderId(string tag) {
            // Reads the cached file only while tags are unloaded; as long as that file stays
            // missing or invalid, every call tries again.
            if (tags == null)
                LoadTags(CachedPath("tags.json"));
            string id = null;
            if (tags != null)
                tags.TryGetValue(tag, out id);
            return id;
        }

        /// <summary>Media of a folder from what is loaded or cached, or null.</summary>
        public List<string> getFolderMedia(string folderId) {
            List<string> list;
            // Only an unknown folder falls back to the cached file, and the result is null when
            // that fails too.
            if (!folderMedia.TryGetValue(folderId, out list)) {
                LoadFolder(folderId, CachedPath(FolderFile(folderId)));
                folderMedia.TryGetValue(folderId, out list);
            }
            return list;
        }

        public GalleryPictureData GetMediaData(string mediaId) {
            GalleryPictureData data;
            // A null id returns null instead of reaching the dictionary, which would throw.
            return mediaId != null && media.TryGetValue(mediaId, out data) ? data : null;
        }

        public Uri AttachmentUrl(GalleryPictureData data, string attachmentId) {
            return new Uri(Host + "media/" + Uri.EscapeDataString(data.id) + "/" + attachmentId + data.Extension(attachmentId));
        }

        public static string AttachmentCachePath(GalleryPictureData data, string attachmentId) {
            return FileCache.PathFor("Gallery", SafeName(data.id) + "_" + attachmentId + data.Extension(attachmentId));
        }

        static string FolderFile(string folderId) {
            return "folders/" + Uri.EscapeDataString(folderId) + ".json";
        }

        static string CachedPath(string file) {
            return FileCache.PathFor("Gallery", SafeName(file));
        }

        /// <summary>
        /// Flattens a relative path into one file name: invalid file name characters, which include
        /// '/', and the '%' left by escaping all become '_'. Example: folders/a%20b.json becomes
        /// folders_a_20b.json.
        /// </summary>
        static string SafeName(string s) {
            foreach (char c in Path.GetInvalidFileNameChars())
                s = s.Replace(c, '_');
            return s.Replace('%', '_');
        }

        void Fetch(string file, Action<string> done) {
            // The download is given the URL, the cache path and the maximum age; the loaders
            // accept either a local path or null in the callback.
            CachedDownload.Get(new Uri(Host + file), CachedPath(file), MaxAge, done);
        }

        static object ReadJson(string path) {
            try {
                // A missing file gives null, and a read or parse failure is logged and also gives
                // null.
                return File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) : null;
            } catch (Exception e) {
                Debug.LogError("GalleryProvider: can't read " + path + ": " + e.Message);
                return null;
            }
        }

        void LoadTags(string path) {
            var d = path == null ? null : ReadJson(path) as Dictionary<string, object>;
            object t;
            // Leaves tags unchanged unless the file holds a tags object; values that are not
            // strings are stored as null.
            if (d == null || !d.TryGetValue("tags", out t) || !(t is Dictionary<string, object>))
                return;
            tags = new Dictionary<string, string>();
            foreach (var pair in (Dictionary<string, object>)t)
                tags[pair.Key] = pair.Value as string;
        }

        void LoadFolder(string folderId, string path) {
            var d = path == null ? null : ReadJson(path) as Dictionary<string, object>;
            object m;
            if (d == null || !d.TryGetValue("media", out m) || !(m is List<object>))
                return;
            var ids = new List<string>();
            foreach (var item in (List<object>)m) {
                var medium = item as Dictionary<string, object>;
                if (medium == null)
                    continue;
                GalleryPictureData data = AddMedium(medium);
                if (data != null)
                    ids.Add(data.id);
            }
            // Replaces the folder's whole list; media without an id are dropped from it.
            folderMedia[folderId] = ids;
        }

        GalleryPictureData AddMedium(Dictionary<string, object> d) {
            string id = Get(d, "id");
            if (id == null)
                return null;
            var sizes = new List<Vector2I>();
            var types = new Dictionary<string, string>();
            object a;
            if (d.TryGetValue("attachments", out a) && a is List<object>) {
                foreach (var item in (List<object>)a) {
                    var att = item as Dictionary<string, object>;
                    string attId = att == null ? null : Get(att, "id");
                    if (attId == null)
                        continue;
                    // Attachment ids must have the form WIDTHxHEIGHT. For example, 1920x1080 gives
                    // a size of 1920 by 1080, while ids such as thumb or 10x20x30 are skipped
                    // entirely, type included.
                    string[] wh = attId.Split('x');
                    int w, h;
                    if (wh.Length != 2 || !int.TryParse(wh[0], out w) || !int.TryParse(wh[1], out h))
                        continue;
                    sizes.Add(new Vector2I { x = w, y = h });
                    // A missing type becomes an empty string. A repeated id keeps its last type
                    // but adds another size.
                    types[attId] = Get(att, "type") ?? string.Empty;
                }
            }
            var data = new GalleryPictureData(id, sizes.ToArray(), types, Get(d, "name"), Get(d, "description"), Get(d, "copyright"));
            // Overwrites any earlier entry with the same id.
            media[id] = data;
            return data;
        }

        static string Get(Dictionary<string, object> d, string key) {
            object v;
            return d.TryGetValue(key, out v) ? v as string : null;
        }
    }
}
