using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Evrerel.Network {
    /// <summary>
    /// Downloads a URL to a local file off the frame loop and reports the status through the
    /// Dispatcher. The HttpClient uses the system proxy (HTTP_PROXY), the one setting through
    /// which the placeholder hosts are reached.
    /// </summary>
    public static class DownloadFile {
        // Callers name success differently; all these names are one value.
        public enum DownloadStatus {
            NoError = 0,
            OK = 0,
            Success = 0,
            Received = 0,
            Complete = 0,
            NotModified = 1,
            LoadingError = 2,
            WriteError = 3,
        }

        public delegate void CompleteDelegate(DownloadStatus status);

        internal static readonly HttpClient Client = CreateClient();

        static HttpClient CreateClient() {
            var handler = new HttpClientHandler();
            handler.UseProxy = true;
            handler.Proxy = HttpClient.DefaultProxy;
            var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(30);
            return client;
        }

        /// <summary>Downloads url to path. The last argument is not used.</summary>
        public static void Load(Uri url, string path, CompleteDelegate complete, bool background) {
            Start(url, path, complete, false);
        }

        /// <summary>
        /// Conditional download: when path exists, the request carries its write time as
        /// If-Modified-Since and a 304 answer gives NotModified, leaving the file as it is.
        /// </summary>
        public static void LoadWithDate(Uri url, string path, CompleteDelegate complete, bool background) {
            Start(url, path, complete, true);
        }

        static void Start(Uri url, string path, CompleteDelegate complete, bool withDate) {
            Task.Run(async () => {
                DownloadStatus status = await Fetch(url, path, withDate);
                if (status != DownloadStatus.NoError && status != DownloadStatus.NotModified)
                    Debug.Log("DownloadFile: " + status + " " + url);
                if (complete != null)
                    Dispatcher.Add(() => complete(status));
            });
        }

        static async Task<DownloadStatus> Fetch(Uri url, string path, bool withDate) {
            byte[] data;
            try {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url)) {
                    if (withDate && File.Exists(path))
                        request.Headers.IfModifiedSince = new DateTimeOffset(File.GetLastWriteTimeUtc(path));
                    using (var response = await Client.SendAsync(request)) {
                        if (response.StatusCode == HttpStatusCode.NotModified)
                            return DownloadStatus.NotModified;
                        if (!response.IsSuccessStatusCode)
                            return DownloadStatus.LoadingError;
                        data = await response.Content.ReadAsByteArrayAsync();
                    }
                }
            } catch (Exception e) {
                Debug.Log("DownloadFile: " + url + ": " + e.Message);
                return DownloadStatus.LoadingError;
            }
            try {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                // Written beside the target and moved over it, so readers never see half a file.
                string part = path + ".part";
                File.WriteAllBytes(part, data);
                File.Move(part, path, true);
            } catch (Exception e) {
                Debug.Log("DownloadFile: " + path + ": " + e.Message);
                return DownloadStatus.WriteError;
            }
            return DownloadStatus.NoError;
        }
    }
}
