using System;
using System.IO;

namespace Base64
{
    /// <summary>
    /// writes text into a stream, encoded chunk by chunk through the buffers of an EncodingBuffer
    /// </summary>
    public class BufferedStreamWriter : IDisposable
    {
        private readonly Stream _stream;
        private readonly EncodingBuffer _buffer;
        private readonly bool _leaveOpen;

        public BufferedStreamWriter(Stream stream, EncodingBuffer buffer, bool leaveOpen)
        {
            _stream = stream;
            _buffer = buffer;
            _leaveOpen = leaveOpen;
        }

        public void Write(string text)
        {
            for (int index = 0; index < text.Length; index += _buffer.CharBuffer.Length)
            {
                int count = Math.Min(_buffer.CharBuffer.Length, text.Length - index);
                text.CopyTo(index, _buffer.CharBuffer, 0, count);
                // flush: false keeps a surrogate pair that is split over two chunks in the encoder
                int bytes = _buffer.Encoder.GetBytes(_buffer.CharBuffer, 0, count, _buffer.ByteBuffer, 0, false);
                _stream.Write(_buffer.ByteBuffer, 0, bytes);
            }
        }

        public void Flush()
        {
            int bytes = _buffer.Encoder.GetBytes(_buffer.CharBuffer, 0, 0, _buffer.ByteBuffer, 0, true);
            _stream.Write(_buffer.ByteBuffer, 0, bytes);
            _stream.Flush();
        }

        public void Dispose()
        {
            if (!_leaveOpen)
                _stream.Dispose();
        }
    }
}
