namespace Privobex.Agents
{
    /// <summary>
    /// A connection between a server and an agent, on which commands are sent and run.
    /// </summary>
    internal sealed class AgentConnection
    {
        /// <summary>
        /// Gets the context that a SetConnectionContext command left on this connection.
        /// </summary>
        public IConnectionContext ConnectionContext { get; private set; }

        /// <summary>
        /// Keeps the context where later commands read it.
        /// </summary>
        /// <param name="context">The connection context.</param>
        public void SetConnectionContext(IConnectionContext context)
        {
            this.ConnectionContext = context;
        }
    }
}
