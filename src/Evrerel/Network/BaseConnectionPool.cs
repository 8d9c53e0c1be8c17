/*
 * Runs an HTTP GET or JSON POST as a task and lets a Unity coroutine poll it frame by frame, so
 * the parser and the completion callback always run on the coroutine's thread. A thrown request
 * error, a non-success status or a parser exception all end in complete(Failed, null). On success
 * the parser alone decides when and how complete is called.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Evrerel.Network {
    /// <summary>
    /// Base of the request helpers: SendRequest is a routine (run with StartCoroutine or
    /// Dispatcher.Add) that waits for the answer and hands its text to the parser.
    /// </summary>
    public class BaseConnectionPool {
        public enum RequestStatus {
            Received,
            Failed,
        }

        public delegate void CompleteDelegate(RequestStatus status, IDictionary data);

        protected static IEnumerator SendRequest(string url, string postData, CompleteDelegate complete, Action<string, CompleteDelegate> parser) {
            Task<string> task = Request(url, postData);
            // Yielding null resumes on the next frame, so the wait never blocks the main thread.
            while (!task.IsCompleted)
                yield return null;

            if (task.IsFaulted || task.Result == null) {
                Debug.Log("BaseConnectionPool: request failed: " + url + (task.IsFaulted ? " " + task.Exception.GetBaseException().Message : ""));
                if (complete != null)
                    complete(RequestStatus.Failed, null);
                yield break;
            }
            try {
                parser(task.Result, complete);
            } catch (Exception e) {
                Debug.Log("BaseConnectionPool: can't parse answer of " + url + ": " + e.Message);
                if (complete != null)
                    complete(RequestStatus.Failed, null);
            }
        }

        static async Task<string> Request(string url, string postData) {
            HttpResponseMessage response;
            // A null postData selects GET; any other string, even an empty one, is POSTed as UTF-8
            // JSON.
            if (postData == null)
                response = await DownloadFile.Client.GetAsync(url);
            else
                response = await DownloadFile.Client.PostAsync(url, new StringContent(postData, Encoding.UTF8, "application/json"));
            using (response) {
                // Non-success statuses become null, which SendRequest treats like a fault.
                if (!response.IsSuccessStatusCode)
                    return null;
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
