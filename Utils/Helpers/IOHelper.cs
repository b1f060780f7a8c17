using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Text;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    public static class IOHelper
    {
        /// <summary>
        /// Gzips the UTF-8 bytes of <paramref name="text"/> and returns them as base64.
        /// </summary>
        public static string CompressString(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Un-gzips <paramref name="gzBytes"/> (the content of a .gz file) and reads it as UTF-8 text.
        /// </summary>
        public static string DecompressGzFile(byte[] gzBytes)
        {
            using (var input = new GZipStream(new MemoryStream(gzBytes), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes <paramref name="filePaths"/> into a new zip package at <paramref name="zipPath"/>
        /// (replacing any file there), each file as a part named after its file name.
        /// </summary>
        public static void ZipFiles(string zipPath, CompressionOption compressionOption, string[] filePaths)
        {
            using (var package = Package.Open(zipPath, FileMode.Create))
            {
                foreach (var filePath in filePaths)
                {
                    var partUri = PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(filePath), UriKind.Relative));
                    var part = package.CreatePart(partUri, System.Net.Mime.MediaTypeNames.Application.Octet, compressionOption);
                    using (var source = File.OpenRead(filePath))
                    using (var target = part.GetStream())
                    {
                        source.CopyTo(target);
                    }
                }
            }
        }
    }
}
