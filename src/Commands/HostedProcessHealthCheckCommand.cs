/*
 * Health check whose reply has no body: the responder always answers true, and the requester
 * returns true without reading the stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Privobex.Agents.Commands
{
    [AgentCommand(MessageTypeCodes.HealthCheck)]
    internal sealed class HostedProcessHealthCheckCommand : AgentCommand<bool>
    {
        /// <summary>
        /// Created on the first call and reused afterwards, so every check returns the same
        /// completed task.
        /// </summary>
        private static Task<bool> TrueTask;
        public override Task<bool> GetResponseAsync()
        {
            return TrueTask ?? (TrueTask = Task.FromResult(true));
        }
        public override void SerializeResponse(Stream stream, bool result)
        {
        }
        public override bool DeserializeResponse(Stream stream)
        {
            return true;
        }
        protected override void Serialize(Stream stream)
        {
        }
        protected override void Deserialize(Stream stream)
        {
        }
    }
}
