using System;
using System.IO;
using Evrerel.Cache;
using Evrerel.Network;

namespace Evrerel.Download {
    /// <summary>
    /// A download kept in the file cache: a copy younger than maxAge is used as it is, an older or
    /// missing one is fetched again. done gets the file path, or null when there is no copy at
    /// all; a failed fetch falls back to the old copy. done runs on the frame loop.
    /// </summary>
    public static class CachedDownload {
        public static void Get(Uri url, string path, TimeSpan maxAge, Action<string> done) {
            if (FileCache.IsFresh(path, maxAge)) {
                Dispatcher.Add(() => done(path));
                return;
            }
            DownloadFile.Load(url, path, status => {
                done(status == DownloadFile.DownloadStatus.NoError || File.Exists(path) ? path : null);
            }, false);
        }
    }
}
