using System.IO;
using System.IO.Compression;

/// <summary>Unpacks downloaded archives: gzip files (satellite catalogues) and zip archives (infographics).</summary>
public static class Zip {
    /// <summary>Decompresses the gzip file gzPath into the file destPath, replacing it.</summary>
    public static void UnzipFile(string gzPath, string destPath) {
        Directory.CreateDirectory(Path.GetDirectoryName(destPath));
        string part = destPath + ".part";
        using (var input = File.OpenRead(gzPath))
        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
        using (var output = File.Create(part)) {
            gzip.CopyTo(output);
        }
        File.Move(part, destPath, true);
    }

    /// <summary>Extracts every entry of the zip archive into destDir, replacing files already there.</summary>
    public static void ExtractFiles(string zipPath, string destDir) {
        Directory.CreateDirectory(destDir);
        ZipFile.ExtractToDirectory(zipPath, destDir, true);
    }
}
