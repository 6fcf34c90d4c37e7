/*
 * Answers a request for the agent's platform and runtime. The request has no body, and the reply
 * is two bytes, platform code then framework code, read back in that same order into a
 * MetaAgentEnvironmentInfo.
 */
using System.IO;
using System.Threading.Tasks;

namespace Privobex.Agents.Commands
{
    [AgentCommand(MessageTypeCodes.GetMetaAgentEnvironmentInfo)]
    internal sealed class GetMetaAgentEnvironmentInfoCommand : AgentCommand<MetaAgentEnvironmentInfo>
    {
        public override Task<MetaAgentEnvironmentInfo> GetResponseAsync()
        {
            return Task.FromResult(GetInfo());
        }
        public override void SerializeResponse(Stream stream, MetaAgentEnvironmentInfo result)
        {
            // Each code travels as a single byte, so the fixed reply below goes out as bytes 0
            // then 0.
            stream.WriteByte((byte)result.Platform);
            stream.WriteByte((byte)result.Framework);
        }
        public override MetaAgentEnvironmentInfo DeserializeResponse(Stream stream)
        {
            var platform = (PrivobexAgentPlatform)stream.ReadByte();
            var framework = (PrivobexAgentFramework)stream.ReadByte();
            return new MetaAgentEnvironmentInfo(platform, framework);
        }
        protected override void Serialize(Stream stream)
        {
        }
        protected override void Deserialize(Stream stream)
        {
        }

        /// <summary>
        /// Returns fixed values and does not inspect the host it runs on.
        /// </summary>
        private static MetaAgentEnvironmentInfo GetInfo()
        {
            return new MetaAgentEnvironmentInfo(PrivobexAgentPlatform.Windows, PrivobexAgentFramework.Net452);
        }
    }
}
