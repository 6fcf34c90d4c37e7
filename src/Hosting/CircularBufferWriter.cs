using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Privobex.Agents.Hosting
{
    internal sealed unsafe class CircularBufferWriter : CircularBufferBase
    {
        public CircularBufferWriter(IntPtr buffer, int size)
            : base(buffer, size)
        {
        }

        /// <summary>
        /// Returns the number of bytes actually stored, possibly fewer than length or 0 when the
        /// buffer is full. Only one writer may use a buffer at a time.
        /// </summary>
        public int Write(byte[] buffer, int offset, int length)
        {
            // make a copy of the positions to avoid the race conditions
            var positions = this.Positions;
            int localReadPosition = positions->ReadPosition;
            int localWritePosition = positions->WritePosition;

            // save this for use with CAS later
            int originalLocalWritePosition = localWritePosition;

            // Clamped so the write position never catches up to the read position.
            length = Math.Min(this.GetMaxWriteBytes(localReadPosition, localWritePosition), length);

            // no need to continue if we don't have anything to write
            if (length == 0)
                return 0;

            int bytesCopied = 0;

            // this is a tricky one
            if (localWritePosition >= localReadPosition)
            {
                // first, write to the area between write position and end of the buffer, as this is the fastest way
                int firstBytesToWrite = Math.Min(length, this.BufferSize - localWritePosition);
                if (firstBytesToWrite > 0)
                {
                    Marshal.Copy(buffer, offset, new IntPtr(this.Data + sizeof(BufferPositions) + localWritePosition), firstBytesToWrite);

                    length -= firstBytesToWrite;
                    localWritePosition = (localWritePosition + firstBytesToWrite) & this.PositionMask;
                    bytesCopied = firstBytesToWrite;
                }
            }

            if (localWritePosition < localReadPosition)
            {
                // Keeps one byte free before the read position, e.g. read 10, write 0 allows at
                // most 9 bytes.
                int secondBytesToWrite = Math.Min(length, localReadPosition - localWritePosition - 1);
                if (secondBytesToWrite > 0)
                {
                    Marshal.Copy(buffer, offset + bytesCopied, new IntPtr(this.Data + sizeof(BufferPositions) + localWritePosition), secondBytesToWrite);

                    bytesCopied += secondBytesToWrite;
                }
            }

            // calculate the new write position
            int newLocalWritePosition = originalLocalWritePosition + bytesCopied & this.PositionMask;

            if (Interlocked.CompareExchange(ref positions->WritePosition, newLocalWritePosition, originalLocalWritePosition) != originalLocalWritePosition)
            {
                // another thread changed the position, i.e. it wrote some other data to this buffer
                // while this thread was writing the data and calculating its new position
                // since this write is already completed, there's no way to shift the buffer back
                // in theory, this should never happen, as there should be only one producer thread
                throw new Exception();
            }

            return bytesCopied;
        }

        private int GetMaxWriteBytes(int readPos, int writePos)
        {
            // positions are equal, therefore the buffer is empty
            if (readPos == writePos)
                return this.BufferSize - 1;

            // writePos < readPos, therefore concentrate on the area between write and read
            if (readPos > writePos)
                return readPos - writePos - 1;

            // write position is ahead of the read position
            // therefore, write up to the end of the buffer and then up to readPos
            return this.BufferSize - writePos + readPos - 1;
        }
    }
}
