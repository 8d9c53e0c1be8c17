/*
 * Gives the content server addresses: a fixed CouchDB address and a server address read from
 * PlayerPrefs, with a built-in default. UpdateServerURL can replace that address from a downloaded
 * text file.
 */
using System;
using System.IO;
using UnityEngine;
using Evrerel.Network;

public class Paths
{
    static Uri serverURL = null;
    
    static string serverURLKey = "ServerUrl";
    static string serverURLFileURL = "http://content-host.example/static.txt";
    
    
    public static string CouchServerURL
    {
        get 
        {
			return "http://couchdb.content-host.example";
        }
    }
    
    public static Uri ServerURL
    {
        get 
        {
            // Read lazily once; a later PlayerPrefs change shows here only when serverURL is
            // assigned directly.
            if (null == serverURL)
            {
                serverURL = new Uri (PlayerPrefs.GetString (serverURLKey, "http://static.content-host.example"));
            }
            return serverURL;
        }
    }
    
    static void UpdateServerURL()
    {
        string path = Path.Combine (Application.temporaryCachePath, Path.GetFileName (serverURLFileURL));
        // The file is saved under the temporary cache path with the same file name. On OK, its
        // text is parsed as a Uri, used at once and stored in PlayerPrefs for later runs. A read
        // or parse failure is logged and leaves the old address.
        DownloadFile.LoadWithDate (new Uri (serverURLFileURL), path, (status) => 
        {
            if (status == DownloadFile.DownloadStatus.OK)
            {
                try
                {
                    serverURL = new Uri (Utils.ReadAllText (path));
                    Debug.Log ("serverURL updated: " + serverURL);
                    PlayerPrefs.SetString (serverURLKey, serverURL.ToString ());
                }
                catch
                {
                    Debug.Log ("can't update serverURL");
                }
            }
        }, false);
    }
}
