/*
 * Tells event handlers whether an agent disconnected gracefully.
 */
using System;

namespace Privobex.Agents
{
    internal sealed class AgentDisconnectedEventArgs : EventArgs
    {
        public AgentDisconnectedEventArgs(bool graceful)
        {
            this.Graceful = graceful;
        }

        public bool Graceful { get; }
    }
}
