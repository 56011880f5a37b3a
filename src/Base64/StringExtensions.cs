/*
 * Converts strings to and from UTF-8 Base64. Short inputs use the framework's Convert and Encoding
 * calls directly. Longer inputs are written through a pooled UTF-8 encoding buffer into a memory
 * stream, and decoding also passes them through a TransformBase64Stream. The pooled buffers are
 * taken at the start and returned in finally blocks, so they go back to their pools even when a
 * conversion throws.
 */
using System;
using System.IO;
using System.Text;

namespace Base64
{
    /// <summary>
    /// string to string (utf-8) base64 extensions
    /// </summary>
    public static class StringExtensions
    {
        public static string ToUtf8Base64String(this string input)
        {
            // Inputs under 160 chars take the direct path, for example a 10-char string becomes
            // one byte array and then one Base64 string.
            if (input.Length < 160)
            {
                var inputBytes = Encoding.UTF8.GetBytes(input);
                return System.Convert.ToBase64String(inputBytes);
            }

            var bb = PooledUtf8EncodingBuffer.GetInstance();
            try
            {
                using (var ms = MemoryStreamFactory.Create(nameof(ToUtf8Base64String)))
                {
                    using (var bs = new BufferedStreamWriter(ms, bb, true))
                    {
                        bs.Write(input);
                        bs.Flush();
                    }

                    // Writing leaves the position at the end, so rewinding lets ReadToBase64 start
                    // at the first byte written.
                    ms.Position = 0;
                    return ms.ReadToBase64();
                }
            }
            finally
            {
                // Freeing and putting back EncodingBuffer to pool, 'normally' not needed, but for public method, is SAFER IMHO
                PooledUtf8EncodingBuffer.Free(bb);
            }
        }

        public static string FromUtf8Base64String(this string base64)
        {
            // Base64 under 1024 chars is decoded in one call; longer text goes through the stream
            // chain below.
            if (base64.Length < 1024)
            {
                var outputBytes = System.Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(outputBytes);
            }

            var bb = PooledUtf8EncodingBuffer.GetInstance();
            var bufferedBase64 = PooledBase64Buffer.GetInstance();

            try
            {
                using (var ms = MemoryStreamFactory.Create(nameof(FromUtf8Base64String)))
                {
                    using (var ts = new TransformBase64Stream(ms, bufferedBase64, true))
                    {
                        // Text written to bs is encoded with bb, passed through ts, and lands in
                        // ms.
                        using (var bs = new BufferedStreamWriter(ts, bb, true))
                        {
                            bs.Write(base64);
                            bs.Flush();
                        }
                    }

                    // The exposed array can be longer than the data, so only Count bytes from
                    // Offset are decoded as text.
                    ms.TryGetBuffer(out ArraySegment<byte> buf);
                    return Encoding.UTF8.GetString(buf.Array!, buf.Offset, buf.Count);
                }
            }
            finally
            {
                // Freeing and putting back EncodingBuffer to pool, 'normally' not needed, but for public method, is SAFER IMHO
                PooledUtf8EncodingBuffer.Free(bb);
                PooledBase64Buffer.Free(bufferedBase64);
            }
        }
    }
}
