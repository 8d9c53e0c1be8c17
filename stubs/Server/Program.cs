// Stand-in web server for the app's placeholder hosts (*.example): it listens on 127.0.0.1 only and
// answers GET/HEAD from files under www/<host>/<path> (the query is ignored, but for a search: below).
// A file named `search` under a `-` folder holds the rows of a CouchDB-style search (`-/search`): the
// answer is the rows whose key lies in the query's start_key..end_key (both ends included), from skip
// on, at most limit of them. Requests come either
// proxy-style (GET http://host.example/path, with HTTP_PROXY=http://127.0.0.1:PORT) or plain (Host header).
// If-Modified-Since is honoured (304). Port: first argument, else SERVER_PORT, else 8765.
// Usage: dotnet run --project stubs/Server [PORT] [WWW_FOLDER]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

static class Program {
    static string root;

    static int Main(string[] args) {
        int port = 8765;
        string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SERVER_PORT");
        if (!string.IsNullOrEmpty(portText) && !int.TryParse(portText, out port)) {
            Console.Error.WriteLine("bad port: " + portText);
            return 2;
        }
        root = args.Length > 1 ? Path.GetFullPath(args[1]) : FindWww();
        if (root == null || !Directory.Exists(root)) {
            Console.Error.WriteLine("no www folder found");
            return 2;
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + port + "/");
        while (true) {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client));
        }
    }

    // The www folder beside Server.csproj, looked for above the program and the current folder.
    static string FindWww() {
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
            for (string dir = Path.GetFullPath(start); dir != null; dir = Path.GetDirectoryName(dir)) {
                foreach (string candidate in new[] { dir, Path.Combine(dir, "stubs", "Server") }) {
                    if (File.Exists(Path.Combine(candidate, "Server.csproj")) && Directory.Exists(Path.Combine(candidate, "www")))
                        return Path.Combine(candidate, "www");
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Each connection serves one request and is closed; unlike a usual HTTP/1.1 server, there is
    /// no keep-alive.
    /// </summary>
    static void Serve(TcpClient client) {
        using (client)
        using (var stream = client.GetStream()) {
            try {
                var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, true);
                string requestLine = reader.ReadLine();
                if (string.IsNullOrEmpty(requestLine))
                    return;
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine())) {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                string[] parts = requestLine.Split(' ');
                if (parts.Length < 3 || (parts[0] != "GET" && parts[0] != "HEAD")) {
                    Answer(stream, 405, "Method Not Allowed", null, null, false);
                    return;
                }
                Uri uri;
                string host;
                if (Uri.TryCreate(parts[1], UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https")) {
                    host = uri.Host;
                } else {
                    headers.TryGetValue("Host", out host);
                    host = (host ?? "").Split(':')[0];
                    uri = new Uri("http://" + (host.Length > 0 ? host : "localhost") + parts[1]);
                }
                string file = Resolve(host, Uri.UnescapeDataString(uri.AbsolutePath));
                if (file == null || !File.Exists(file)) {
                    Log(parts[0], uri, 404);
                    Answer(stream, 404, "Not Found", null, null, parts[0] == "HEAD");
                    return;
                }
                DateTime modified = File.GetLastWriteTimeUtc(file);
                modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
                string since;
                DateTime sinceDate;
                if (headers.TryGetValue("If-Modified-Since", out since)
                    && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out sinceDate)
                    && modified <= sinceDate) {
                    Log(parts[0], uri, 304);
                    Answer(stream, 304, "Not Modified", null, null, true);
                    return;
                }
                byte[] body = File.ReadAllBytes(file);
                if (uri.AbsolutePath.EndsWith("/-/search"))
                    body = Search(body, uri.Query);
                Log(parts[0], uri, 200);
                Answer(stream, 200, "OK", body, modified.ToString("R"), parts[0] == "HEAD", ContentType(file));
            } catch (Exception e) {
                Console.Error.WriteLine("error: " + e.Message);
            }
        }
    }

    static byte[] Search(byte[] file, string query) {
        var args = new Dictionary<string, string>();
        foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
            int eq = pair.IndexOf('=');
            if (eq > 0)
                args[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
        }
        string value;
        // The keys are JSON strings ("ISS").
        string start = args.TryGetValue("start_key", out value) ? JsonNode.Parse(value).GetValue<string>() : null;
        string end = args.TryGetValue("end_key", out value) ? JsonNode.Parse(value).GetValue<string>() : null;
        int skip = args.TryGetValue("skip", out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        int limit = args.TryGetValue("limit", out value) ? int.Parse(value, CultureInfo.InvariantCulture) : int.MaxValue;
        JsonArray all = JsonNode.Parse(file)["rows"].AsArray();
        JsonNode[] rows = all.Where(row => {
            string key = (string)row["key"];
            // Keys compare by ordinal code units. CouchDB orders strings by its Unicode collation,
            // which sorts lowercase before uppercase, so ranges over mixed-case keys can differ.
            return (start == null || string.CompareOrdinal(key, start) >= 0) && (end == null || string.CompareOrdinal(key, end) <= 0);
        }).Skip(skip).Take(limit).Select(row => row.DeepClone()).ToArray();
        // offset is the skip given, while CouchDB reports the view index of the first row
        // returned, which also counts the rows before start_key. total_rows counts every row in
        // the file.
        var answer = new JsonObject { ["total_rows"] = all.Count, ["offset"] = skip, ["rows"] = new JsonArray(rows) };
        return Encoding.UTF8.GetBytes(answer.ToJsonString());
    }

    // www/<host>/<path>, refusing anything that leaves the folder.
    static string Resolve(string host, string path) {
        if (string.IsNullOrEmpty(host) || host.Contains("..") || host.IndexOfAny(new[] { '/', '\\' }) >= 0)
            return null;
        string full = Path.GetFullPath(Path.Combine(root, host, path.TrimStart('/')));
        return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
    }

    static void Answer(Stream stream, int code, string reason, byte[] body, string lastModified, bool headOnly, string type = "text/plain") {
        var head = new StringBuilder();
        head.Append("HTTP/1.1 ").Append(code).Append(' ').Append(reason).Append("\r\n");
        head.Append("Date: ").Append(DateTime.UtcNow.ToString("R")).Append("\r\n");
        if (lastModified != null)
            head.Append("Last-Modified: ").Append(lastModified).Append("\r\n");
        if (code != 304) {
            head.Append("Content-Type: ").Append(type).Append("\r\n");
            head.Append("Content-Length: ").Append(body == null ? 0 : body.Length).Append("\r\n");
        }
        head.Append("Connection: close\r\n\r\n");
        byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
        stream.Write(bytes, 0, bytes.Length);
        if (body != null && !headOnly)
            stream.Write(body, 0, body.Length);
    }

    static string ContentType(string file) {
        switch (Path.GetExtension(file).ToLowerInvariant()) {
            case ".json": return "application/json";
            case ".zip": return "application/zip";
            case ".gz": return "application/gzip";
            case ".png": return "image/png";
            case ".jpeg":
            case ".jpg": return "image/jpeg";
            default: return "text/plain; charset=utf-8";
        }
    }

    static void Log(string method, Uri uri, int code) {
        Console.WriteLine(code + " " + method + " " + uri);
    }
}
