/*
 * An IAgentMessenger over two shared-memory circular buffers: it reads messages from one block
 * and writes them to the other, and the other end makes its messenger on the same blocks swapped.
 * A message travels as an Int32 length, then its bytes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Privobex.Agents.Hosting
{
    internal sealed class CircularBufferMessenger : IAgentMessenger
    {
        private readonly CircularBufferReader reader;
        private readonly CircularBufferWriter writer;
        private volatile bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CircularBufferMessenger"/> class.
        /// </summary>
        /// <param name="readBuffer">The block that messages are read from, allocated by the caller.</param>
        /// <param name="writeBuffer">The block that messages are written to, allocated by the caller.</param>
        /// <param name="size">The number of data bytes in each block, after its positions header.</param>
        public CircularBufferMessenger(IntPtr readBuffer, IntPtr writeBuffer, int size)
        {
            this.reader = new CircularBufferReader(readBuffer, size);
            this.writer = new CircularBufferWriter(writeBuffer, size);
        }

        /// <summary>
        /// Waits for the next whole message; returns null once the messenger is disposed.
        /// </summary>
        public async Task<Stream> GetNextMessageAsync()
        {
            var length = new byte[4];
            if (!await this.ReadAsync(length).ConfigureAwait(false))
                return null;

            var data = new byte[BitConverter.ToInt32(length, 0)];
            if (!await this.ReadAsync(data).ConfigureAwait(false))
                return null;

            return new MemoryStream(data);
        }
        /// <summary>
        /// Writes the message's length and bytes, waiting while the buffer is full.
        /// </summary>
        public async Task SendMessageAsync(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            await this.WriteAsync(BitConverter.GetBytes((int)data.Length)).ConfigureAwait(false);
            await this.WriteAsync(data.ToArray()).ConfigureAwait(false);
        }
        public void Dispose()
        {
            this.disposed = true;
        }

        private async Task<bool> ReadAsync(byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                if (this.disposed)
                    return false;

                int read = this.reader.Read(buffer, offset, buffer.Length - offset);
                offset += read;
                if (read == 0)
                    await Task.Delay(1).ConfigureAwait(false);
            }

            return true;
        }
        private async Task WriteAsync(byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int written = this.writer.Write(buffer, offset, buffer.Length - offset);
                offset += written;
                if (written == 0)
                    await Task.Delay(1).ConfigureAwait(false);
            }
        }
    }
}
