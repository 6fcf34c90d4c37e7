namespace Privobex.Agents
{
    /// <summary>
    /// Contains information about an agent's environment.
    /// </summary>
    public sealed class MetaAgentEnvironmentInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaAgentEnvironmentInfo"/> class.
        /// </summary>
        /// <param name="platform">Agent platform code.</param>
        /// <param name="framework">Agent framework code.</param>
        public MetaAgentEnvironmentInfo(PrivobexAgentPlatform platform, PrivobexAgentFramework framework)
        {
            // Both values are fixed at construction; the class is immutable and reports the
            // platform and framework codes describing the machine the agent runs on.
            this.Platform = platform;
            this.Framework = framework;
        }

        /// <summary>
        /// Agent platform code.
        /// </summary>
        public PrivobexAgentPlatform Platform { get; }
        /// <summary>
        /// Agent .NET framework code.
        /// </summary>
        public PrivobexAgentFramework Framework { get; }
    }
}
