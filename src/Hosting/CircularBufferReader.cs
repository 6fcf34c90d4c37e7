using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Privobex.Agents.Hosting
{
    internal sealed unsafe class CircularBufferReader : CircularBufferBase
    {
        public CircularBufferReader(IntPtr buffer, int size)
            : base(buffer, size)
        {
        }

        /// <summary>
        /// Returns between 0 and length bytes; 0 means the buffer was empty. Only one reader may
        /// use a buffer at a time.
        /// </summary>
        public int Read(byte[] buffer, int offset, int length)
        {
            // make a copy of the positions to avoid the race conditions
            var positions = this.Positions;
            int localReadPosition = positions->ReadPosition;
            int localWritePosition = positions->WritePosition;

            // save these to check with CAS later
            int originalLocalReadPosition = localReadPosition;

            // Clamped to what the writer has published, so bytes not yet committed are never read.
            length = Math.Min(this.GetMaxReadBytes(localReadPosition, localWritePosition), length);

            // no need to continue if there's nothing to read
            if (length == 0)
                return 0;

            int bytesCopied = 0;

            // if the write is before the read, do a wrap-around read
            if (localReadPosition > localWritePosition)
            {
                // First copy runs to the physical end, e.g. size 1024, read 1000, write 20, length
                // 50 gives 24 here and then 20 from the start.
                int firstBytesToRead = Math.Min(length, this.BufferSize - localReadPosition);
                if (firstBytesToRead > 0)
                {
                    Marshal.Copy(new IntPtr(this.Data + sizeof(BufferPositions) + localReadPosition), buffer, offset, firstBytesToRead);

                    length -= firstBytesToRead;
                    // The mask wraps an end-of-buffer position back to 0.
                    localReadPosition = (localReadPosition + firstBytesToRead) & this.PositionMask;
                    bytesCopied = firstBytesToRead;
                }
            }

            // Also runs after a wrap, continuing from position 0 up to the write position.
            if (localReadPosition < localWritePosition)
            {
                int secondBytesToRead = Math.Min(length, localWritePosition - localReadPosition);
                if (secondBytesToRead > 0)
                {
                    Marshal.Copy(new IntPtr(this.Data + sizeof(BufferPositions) + localReadPosition), buffer, offset + bytesCopied, secondBytesToRead);

                    bytesCopied += secondBytesToRead;
                }
            }

            // this new read position is what will replace the current one
            int newLocalReadPosition = originalLocalReadPosition + bytesCopied & this.PositionMask;

            // change it but only if the value hasn't changed in another thread
            if (Interlocked.CompareExchange(ref positions->ReadPosition, newLocalReadPosition, originalLocalReadPosition) != originalLocalReadPosition)
            {
                // another thread changed the position, i.e. it read some other data from this buffer
                // while this thread was reading the data and calculating its new position
                // since this read is already completed, there's no way to shift the buffer back
                // in theory, this should never happen, as there should be only one consumer thread
                throw new Exception();
            }

            return bytesCopied;
        }

        /// <summary>
        /// Equal positions mean empty; the writer keeps one slot free so that full never looks the
        /// same as empty.
        /// </summary>
        private int GetMaxReadBytes(int readPos, int writePos)
        {
            // positions are equal, therefore there is nothing to read
            if (readPos == writePos)
                return 0;

            // writePos is before the readPos
            // therefore, read from readPos to the end of the buffer and then up to writePos
            if (readPos > writePos)
                return this.BufferSize - readPos + writePos;

            // the area between readPos and writePos
            return writePos - readPos;
        }
    }
}
