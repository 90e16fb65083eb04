/*
 * Records writes, seeks, position sets, length changes and flushes as queued
 * RecordedStreamOperation items instead of touching any storage. It tracks position and length
 * itself, so callers see the values a real stream would report. GetRecordedOperations drains the
 * queue under the same lock that guards enqueueing and joins adjacent writes through
 * RecordedOperationCompressor. The returned list can be passed to StreamReplayer, which applies
 * the same calls to a real stream in the same order.
 */
using System.Collections.Generic;
using System.IO;

namespace Zendedex.Video.AVBlocks.Common
{
    public class RecordedStream : Stream
    {
        /// <summary>
        /// These are kept locally so that Position, Length and the Seek return value match what the
        /// recorded calls would produce.
        /// </summary>
        private long _length;
        private long _position;

        private readonly object _syncRoot = new object();
        private readonly RecordedOperationCompressor _compressor = new RecordedOperationCompressor();
        private readonly Queue<RecordedStreamOperation> _queue = new Queue<RecordedStreamOperation>();

        /// <summary>
        /// Drains every queued operation in order and folds each run of consecutive writes into
        /// one. For example, Write 4 bytes, Write 6 bytes, Seek, Write 2 bytes yields Write 10,
        /// Seek, Write 2. A later call returns only the operations recorded since the previous
        /// call.
        /// </summary>
        public List<RecordedStreamOperation> GetRecordedOperations()
        {
            var result = new List<RecordedStreamOperation>();

            lock (_syncRoot)
            {
                while (_queue.Count > 0)
                {
                    var a = _queue.Dequeue();

                    while (_queue.Count > 0)
                    {
                        RecordedStreamOperation next = _queue.Peek();
                        RecordedStreamOperation newItem;
                        if (!_compressor.TryCompress(a, next, out newItem))
                        {
                            break;
                        }

                        _queue.Dequeue();
                        a = newItem;
                    }

                    result.Add(a);
                }
            }

            return result;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        public override long Length => _length;

        public override long Position
        {
            get
            {
                return _position;
            }

            set
            {
                // The setter is recorded as an absolute seek from Begin, so replay reaches the
                // same position.
                EnqueueSeekOp(value, SeekOrigin.Begin);
                _position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException();
        }

        private void EnqueueFlushOp()
        {
            lock (_syncRoot)
            {
                var op = new RecordedStreamOperation { Type = StreamOpType.Flush };
                _queue.Enqueue(op);
            }
        }

        public override void Flush()
        {
            // Besides recording the flush, this moves the tracked position to the current length,
            // e.g. to 100 after writing 100 bytes and seeking back to 10.
            _position = _length;
            EnqueueFlushOp();
        }

        private void EnqueueSeekOp(long offset, SeekOrigin origin)
        {
            lock (_syncRoot)
            {
                var op = new RecordedStreamOperation { Type = StreamOpType.Seek, Offset = offset, SeekOrigin = origin };
                _queue.Enqueue(op);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            EnqueueSeekOp(offset, origin);

            if (origin == SeekOrigin.Begin)
            {
                _position = offset;
            }

            if (origin == SeekOrigin.End)
            {
                // End is relative to the tracked length: with _length at 50, Seek(-10, End) gives
                // position 40.
                _position = _length + offset;
            }

            if (origin == SeekOrigin.Current)
            {
                _position += offset;
            }

            return _position;
        }

        private void EnqueueSetLengthOp(long value)
        {
            lock (_syncRoot)
            {
                var op = new RecordedStreamOperation { Type = StreamOpType.SetLength, Offset = value };
                _queue.Enqueue(op);
            }
        }

        public override void SetLength(long value)
        {
            EnqueueSetLengthOp(value);
            _length = value;
        }

        private void EnqueueWriteOp(byte[] buffer, int offset, int count)
        {
            lock (_syncRoot)
            {
                // Copying the slice lets the caller reuse its buffer after Write returns.
                var data = new byte[count];
                System.Buffer.BlockCopy(buffer, offset, data, 0, count);

                var op = new RecordedStreamOperation { Type = StreamOpType.Write, Data = data };
                _queue.Enqueue(op);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            EnqueueWriteOp(buffer, offset, count);

            _position = _position + count;
            // Length grows only when a write goes past the end; with length 100, seeking to 10 and
            // writing 5 bytes keeps the length at 100.
            if (_position > _length)
            {
                _length = _position;
            }
        }
    }
}
