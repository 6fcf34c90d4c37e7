/*
 * Runtime codes, sent as one byte in the environment-info reply.
 */
namespace Privobex.Agents
{
    public enum PrivobexAgentFramework
    {
        Net452 = 0,
        NetCore31 = 1
    }
}
