/*
 * Abstract hook, reached through a settable static instance, for installing an agent update
 * command.
 */
using Privobex.Agents.Commands;

namespace Privobex.Agents.Hosting
{
    internal abstract class SlimHostedProcessManager
    {
        public static SlimHostedProcessManager Instance { get; set; }

        public abstract void InstallAgentUpdate(UpdateAgentCommand update);
    }
}
