// Stand-in for the SevenZipSharp library (namespace SevenZip), which is not served here and whose
// native 7z.dll is Windows-only. It keeps only the members that ExecutaBackup calls and hands the
// real work to the 7z program (Debian's p7zip-full), which writes a real .7z archive.
using System;
using System.Diagnostics;
using System.IO;

namespace SevenZip
{
    public enum CompressionLevel { Normal = 5 }

    public enum CompressionMode { Create }

    public enum CompressionMethod { Lzma2 }

    public abstract class SevenZipBase
    {
        /// <summary>
        /// The 7z program finds its own codecs, so the library path is not needed.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }

    public class SevenZipCompressor : SevenZipBase
    {
        public CompressionLevel CompressionLevel { get; set; }
        public CompressionMode CompressionMode { get; set; }
        public CompressionMethod CompressionMethod { get; set; }
        public bool FastCompression { get; set; }

        /// <summary>
        /// Packs the files of directory, without the folder itself, into the archive.
        /// </summary>
        public void CompressDirectory(string directory, string archiveName)
        {
            var arguments = "a -t7z -bd -mx=" + (int)CompressionLevel + " -m0=" + CompressionMethod
                            + " \"" + Path.GetFullPath(archiveName) + "\" \""
                            + Path.Combine(Path.GetFullPath(directory), "*") + "\"";
            var startInfo = new ProcessStartInfo("7z", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException("7z failed (" + process.ExitCode + "): " + output);
            }
        }
    }
}
