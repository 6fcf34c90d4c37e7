/*
 * Protocol version constants: Agent1 is 1000 and Agent2 is 2000.
 */
namespace Privobex.Agents
{
    internal static class AgentProtocolVersions
    {
        public const int Agent1 = 1000;
        public const int Agent2 = 2000;
    }
}
