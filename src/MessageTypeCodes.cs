/*
 * Integer codes that AgentCommand attributes attach to each command type, where 0 marks a message
 * response rather than a command.
 */
namespace Privobex.Agents
{
    internal static class MessageTypeCodes
    {
        public const int MessageResponse = 0;
        public const int JobMessage = 1;
        public const int UpdateAgent = 2;
        public const int GetAgentRootPath = 3;
        public const int HealthCheck = 4;
        public const int SetConnectionContext = 5;
        public const int GetMetaAgentEnvironmentInfo = 6;
    }
}
