/*
 * Tests CircularBufferWriter and CircularBufferReader on a single block, whose positions header
 * both share. One test checks reads and writes across the end of the data area and the full-buffer
 * limit. Another checks which constructor arguments are rejected. Allocate is also used by
 * AgentConnectionTests to build its blocks.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Privobex.Agents.Hosting;
using Xunit;

namespace Privobex.Agents.Tests
{
    public class CircularBufferTests
    {
        /// <summary>
        /// 1024 is the smallest size the constructors accept.
        /// </summary>
        internal const int Size = 1024;

        [Fact]
        public void WriterAndReaderMeetAcrossTheWrapAround()
        {
            var block = Allocate();
            try
            {
                var writer = new CircularBufferWriter(block, Size);
                var reader = new CircularBufferReader(block, Size);
                var first = new byte[1000];
                // Writing and then reading 1000 bytes moves both positions to 1000, so the next
                // 100 bytes wrap: 24 fit before the end and 76 go to the start (1000 + 100 - 1024
                // = 76).
                Assert.Equal(1000, writer.Write(first, 0, first.Length));
                Assert.Equal(1000, reader.Read(new byte[1000], 0, 1000));

                var data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
                Assert.Equal(100, writer.Write(data, 0, data.Length));
                var read = new byte[101];
                // The read lands at offset 1, so read[0] stays zero and the comparison skips it.
                Assert.Equal(100, reader.Read(read, 1, 100));
                Assert.Equal(data, read.Skip(1));
                // An empty buffer returns 0 at once instead of waiting.
                Assert.Equal(0, reader.Read(read, 0, 1));

                // Full: one byte stays free, so the writer stores Size - 1 bytes and no more.
                Assert.Equal(Size - 1, writer.Write(new byte[Size], 0, Size));
                // A full buffer makes Write return 0 at once; waiting is left to callers such as
                // CircularBufferMessenger.
                Assert.Equal(0, writer.Write(new byte[1], 0, 1));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        [Fact]
        public void SizeMustBeAPowerOfTwoOfAtLeast1024()
        {
            // A null block pointer is checked before the size.
            Assert.Throws<ArgumentNullException>(() => new CircularBufferReader(IntPtr.Zero, Size));
            var block = Allocate();
            try
            {
                // 512 is below the minimum, and 1028 and 1032 are above it but are not powers of
                // two.
                Assert.Throws<ArgumentException>(() => new CircularBufferWriter(block, 512));
                Assert.Throws<ArgumentException>(() => new CircularBufferWriter(block, 1028));
                Assert.Throws<ArgumentException>(() => new CircularBufferWriter(block, 1032));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        /// <summary>
        /// Allocates a zeroed block: the positions header, then Size data bytes.
        /// </summary>
        internal static IntPtr Allocate()
        {
            var blockSize = Marshal.SizeOf<CircularBufferBase.BufferPositions>() + Size;
            var block = Marshal.AllocHGlobal(blockSize);
            // AllocHGlobal memory is not initialized, so zeroing the header starts the reader and
            // writer at the same position with the buffer empty.
            Marshal.Copy(new byte[blockSize], 0, block, blockSize);
            return block;
        }
    }
}
