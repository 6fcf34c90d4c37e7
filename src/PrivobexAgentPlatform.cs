/*
 * Operating-system codes, sent as one byte in the environment-info reply.
 */
namespace Privobex.Agents
{
    public enum PrivobexAgentPlatform
    {
        Windows = 0,
        Linux = 1
    }
}
