/*
 * Packs text for transport: its UTF-8 bytes are gzipped into memory, then Base64-encoded.
 */
using System.IO.Compression;
using System.Text;

namespace Server.System
{
    public class Crypto
    {
        /// <summary>
        /// gzip, then base64
        /// </summary>
        public string Compress(string text)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            // Reads the buffer only after the gzip stream is disposed, which flushes its final
            // block.
            return Convert.ToBase64String(output.ToArray());
        }
    }
}
