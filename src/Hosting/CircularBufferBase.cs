/*
 * Shared base for the circular buffer reader and writer over unmanaged memory. It checks the size,
 * exposes the read/write position header at the start of the buffer, and provides a mask that
 * wraps positions.
 */
using System;
using System.Runtime.InteropServices;

namespace Privobex.Agents.Hosting
{
    internal unsafe abstract class CircularBufferBase
    {
        protected CircularBufferBase(IntPtr buffer, int size)
        {
            if (buffer == IntPtr.Zero)
                throw new ArgumentNullException(nameof(buffer));

            if (size < 1024)
                throw new ArgumentException("Size must be at least 1024.");
            if ((size % 8) != 0)
                throw new ArgumentException("Size must be a multiple of 8.");
            // A power of two has exactly one bit set, so size & (size - 1) is zero; for example,
            // 1024 & 1023 = 0.
            if ((size & (size - 1)) != 0)
                throw new ArgumentException("Size must be a power of 2.");

            this.BufferSize = size;
            // Positions wrap with an AND instead of a modulo; with size 1024, (1020 + 8) & 1023 =
            // 4.
            this.PositionMask = size - 1;

            this.Data = (byte*)buffer.ToPointer();
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct BufferPositions
        {
            public int ReadPosition;
            public int WritePosition;
        }

        internal BufferPositions* Positions => (BufferPositions*)this.Data;
        internal byte* Data { get; }
        internal int PositionMask { get; }
        protected int BufferSize { get; }
    }
}
