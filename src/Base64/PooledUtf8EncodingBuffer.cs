using System.Text;

namespace Base64
{
    public static class PooledUtf8EncodingBuffer
    {
        private const int BufferSize = 1024;

        private static readonly ObjectPool<EncodingBuffer> PoolInstance = new ObjectPool<EncodingBuffer>(() => new EncodingBuffer(Encoding.UTF8, BufferSize));

        public static EncodingBuffer GetInstance()
        {
            return PoolInstance.Allocate();
        }

        public static void Free(EncodingBuffer buffer)
        {
            // A writer that threw halfway can leave half a surrogate pair in the encoder.
            buffer.Encoder.Reset();
            PoolInstance.Free(buffer);
        }
    }
}
