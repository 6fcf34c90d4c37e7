/*
 * Carries the caller's connection details, including the password, to the agent, where
 * ExecuteAsync hands the deserialized command itself to Connection as the connection context.
 * Fields are written and read in one fixed order with no tags, so Serialize and Deserialize must
 * change together.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Privobex.Agents.Commands
{
    [AgentCommand(MessageTypeCodes.SetConnectionContext)]
    internal sealed class SetConnectionContextCommand : AgentCommand, IConnectionContext
    {
        public AgentType Product { get; set; }
        public string InstanceId { get; set; }
        public bool Isolated { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public override Task ExecuteAsync()
        {
            this.Connection.SetConnectionContext(this);
            // Completes at once, because this command sends no response body.
            return Task.FromResult<object>(null);
        }
        protected override void Serialize(Stream stream)
        {
            var encoding = new UTF8Encoding(false);
            using (var writer = new BinaryWriter(stream, encoding, leaveOpen: true))
            {
                // Product goes out as one byte, and BinaryWriter length-prefixes the strings. A
                // null InstanceId or UserName is written as empty, so it arrives as an empty
                // string.
                writer.Write((byte)this.Product);
                writer.Write(this.InstanceId ?? string.Empty);
                writer.Write(this.Isolated);
                writer.Write(this.UserName ?? string.Empty);
                WriteSecureString(this.Password, encoding, writer);
            }
        }
        protected override void Deserialize(Stream stream)
        {
            var encoding = Encoding.UTF8;
            using (var reader = new BinaryReader(stream, encoding, leaveOpen: true))
            {
                this.Product = (AgentType)reader.ReadByte();
                this.InstanceId = reader.ReadString();
                this.Isolated = reader.ReadBoolean();
                this.UserName = reader.ReadString();
                this.Password = ReadSecureString(encoding, reader);
            }
        }

        /// <summary>
        /// Writes an Int32 byte count and then the UTF-8 bytes; a null or empty password writes
        /// only a count of 0. For example, "pé" gives a count of 3 and the bytes 70 C3 A9.
        /// </summary>
        private static unsafe void WriteSecureString(SecureString s, Encoding encoding, BinaryWriter writer)
        {
            if (s != null && s.Length > 0)
            {
                // Copies the secret into unmanaged memory as UTF-16, and the outer finally zeroes
                // and frees that copy even if the writing fails.
                var ptr = Marshal.SecureStringToCoTaskMemUnicode(s);
                try
                {
                    var chars = (char*)ptr.ToPointer();
                    // Encodes straight from the unmanaged chars, so no managed string holding the
                    // password is ever created.
                    int count = encoding.GetByteCount(chars, s.Length);
                    var bytes = new byte[count];
                    try
                    {
                        fixed (byte* bytesptr = bytes)
                        {
                            encoding.GetBytes(chars, s.Length, bytesptr, bytes.Length);
                        }

                        writer.Write(count);
                        writer.Write(bytes);
                    }
                    finally
                    {
                        Array.Clear(bytes, 0, bytes.Length);
                    }
                }
                finally
                {
                    Marshal.ZeroFreeCoTaskMemUnicode(ptr);
                }
            }
            else
            {
                writer.Write(0);
            }
        }
        /// <summary>
        /// Reverses WriteSecureString. A count of 0 yields null, so an empty password arrives as
        /// null, while a negative count or a short stream throws InvalidDataException.
        /// </summary>
        private static unsafe SecureString ReadSecureString(Encoding encoding, BinaryReader reader)
        {
            var count = reader.ReadInt32();
            if (count == 0)
                return null;
            if (count < 0)
                throw new InvalidDataException("Unexpected value received for byte count.");
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, hence
            // the length check.
            var bytes = reader.ReadBytes(count);
            try
            {
                if (bytes.Length != count)
                    throw new InvalidDataException("Unable to read specified number of bytes.");

                var chars = encoding.GetChars(bytes);
                try
                {
                    fixed (char* charsptr = chars)
                    {
                        // Builds the read-only SecureString from the pinned chars, and both
                        // temporary buffers are cleared in the finally blocks.
                        var s = new SecureString(charsptr, chars.Length);
                        s.MakeReadOnly();
                        return s;
                    }
                }
                finally
                {
                    Array.Clear(chars, 0, chars.Length);
                }
            }
            finally
            {
                Array.Clear(bytes, 0, bytes.Length);
            }
        }
    }
}
