/*
 * Read-only view of the connection details that SetConnectionContextCommand implements and
 * delivers.
 */
using System.Security;

namespace Privobex.Agents
{
    internal interface IConnectionContext
    {
        AgentType Product { get; }
        string InstanceId { get; }
        bool Isolated { get; }
        string UserName { get; }
        SecureString Password { get; }
    }
}
