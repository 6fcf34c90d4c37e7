/*
 * Carries a new agent package to the agent, where ExecuteAsync hands the command to the hosted
 * process manager to install. The package travels as an Int32 byte count, then the bytes.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Commands
{
    [AgentCommand(MessageTypeCodes.UpdateAgent)]
    internal sealed class UpdateAgentCommand : AgentCommand
    {
        /// <summary>
        /// Gets or sets the bytes of the new agent package.
        /// </summary>
        public byte[] Package { get; set; }
        public override Task ExecuteAsync()
        {
            SlimHostedProcessManager.Instance.InstallAgentUpdate(this);
            return Util.CompletedTask;
        }
        protected override void Serialize(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(this.Package.Length);
                writer.Write(this.Package);
            }
        }
        /// <summary>
        /// A negative count or a short stream throws InvalidDataException.
        /// </summary>
        protected override void Deserialize(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true))
            {
                var count = reader.ReadInt32();
                if (count < 0)
                    throw new InvalidDataException("Unexpected value received for byte count.");
                this.Package = reader.ReadBytes(count);
                if (this.Package.Length != count)
                    throw new InvalidDataException("Unable to read specified number of bytes.");
            }
        }
    }
}
