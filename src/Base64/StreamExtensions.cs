using System;
using System.IO;
using System.Text;

namespace Base64
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Base64 text of the stream from its position to its end, read in blocks of whole 3-byte groups
        /// </summary>
        public static string ReadToBase64(this Stream stream)
        {
            var result = new StringBuilder();
            var block = new byte[PooledBase64Buffer.BufferSize / 4 * 3];
            int filled;
            do
            {
                filled = 0;
                int read;
                while (filled < block.Length && (read = stream.Read(block, filled, block.Length - filled)) > 0)
                    filled += read;
                result.Append(Convert.ToBase64String(block, 0, filled));
            } while (filled == block.Length);
            return result.ToString();
        }
    }
}
