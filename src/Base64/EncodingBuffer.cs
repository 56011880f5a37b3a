using System.Text;

namespace Base64
{
    /// <summary>
    /// reusable cache used for fast encoding Stream to Base64 String
    /// and Base64 String to Stream convenience methods
    /// </summary>
    public class EncodingBuffer
    {
        public EncodingBuffer(Encoding encoding, int bufferSize)
        {
            Encoding = encoding;
            Encoder = encoding.GetEncoder();
            CharBuffer = new char[bufferSize];
            // Sized with GetMaxByteCount, so encoding a completely full CharBuffer always fits in
            // ByteBuffer, whatever characters it holds.
            ByteBuffer = new byte[encoding.GetMaxByteCount(bufferSize)];
		}

        public Encoding Encoding { get; }
        public Encoder Encoder { get; }

        public byte[] ByteBuffer { get; }
        public char[] CharBuffer { get; }
    }
}
