/*
 * Hands out Base64Buffer objects from one static ObjectPool whose factory builds fresh buffers;
 * callers pair GetInstance with Free, which resets each buffer before giving it back.
 */
namespace Base64
{
    public class PooledBase64Buffer
    {
        public const int BufferSize = 4096;

        private static readonly ObjectPool<Base64Buffer> PoolInstance = CreatePool();

        private static ObjectPool<Base64Buffer> CreatePool()
        {
            return new ObjectPool<Base64Buffer>(() => new Base64Buffer());
        }

        public static Base64Buffer GetInstance()
        {
            return PoolInstance.Allocate();
        }

        public static void Free(Base64Buffer buffer)
        {
            // Reset comes first so the next caller of GetInstance does not see this caller's
            // leftover state.
            buffer.Reset();
            PoolInstance.Free(buffer);
        }
    }
}
