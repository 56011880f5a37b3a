using System;
using System.Buffers;
using System.IO;

namespace Base64
{
    /// <summary>
    /// write-only stream that takes Base64 text (as UTF-8 bytes) and writes the decoded bytes into the inner stream;
    /// the last block is decoded when the stream is disposed
    /// </summary>
    public class TransformBase64Stream : Stream
    {
        private readonly Stream _inner;
        private readonly Base64Buffer _buffer;
        private readonly bool _leaveOpen;

        public TransformBase64Stream(Stream inner, Base64Buffer buffer, bool leaveOpen)
        {
            _inner = inner;
            _buffer = buffer;
            _leaveOpen = leaveOpen;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int end = offset + count; offset < end; offset++)
            {
                // White space, such as the line breaks that Base64FormattingOptions.InsertLineBreaks gives, is skipped, as Convert does.
                if (buffer[offset] is (byte)' ' or (byte)'\t' or (byte)'\r' or (byte)'\n')
                    continue;
                _buffer.Input[_buffer.Count++] = buffer[offset];

                // The last whole block is kept back: it may hold the padding, which only a final block may have.
                if (_buffer.Count == _buffer.Input.Length)
                    Decode(_buffer.Count - 4);
            }
        }

        private void Decode(int length)
        {
            var status = System.Buffers.Text.Base64.DecodeFromUtf8(_buffer.Input.AsSpan(0, length), _buffer.Output, out int consumed, out int written, true);
            if (status != OperationStatus.Done)
                throw new FormatException("The input is not a valid Base-64 string.");
            _inner.Write(_buffer.Output, 0, written);
            Array.Copy(_buffer.Input, consumed, _buffer.Input, 0, _buffer.Count - consumed);
            _buffer.Count -= consumed;
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_buffer.Count > 0)
                    Decode(_buffer.Count);
                if (!_leaveOpen)
                    _inner.Dispose();
            }
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
