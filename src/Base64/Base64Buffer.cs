namespace Base64
{
    /// <summary>
    /// reusable buffers of TransformBase64Stream: the Base64 text not yet decoded and the decoded bytes
    /// </summary>
    public class Base64Buffer
    {
        public byte[] Input { get; } = new byte[PooledBase64Buffer.BufferSize];
        public byte[] Output { get; } = new byte[PooledBase64Buffer.BufferSize];

        /// <summary>
        /// number of Base64 bytes waiting in Input
        /// </summary>
        public int Count { get; set; }

        public void Reset()
        {
            Count = 0;
        }
    }
}
