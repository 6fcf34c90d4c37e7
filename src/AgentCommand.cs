using System;
using System.Threading.Tasks;
using System.IO;

namespace Privobex.Agents
{
    /// <summary>
    /// Base class for an agent command whose result must be returned.
    /// </summary>
    /// <typeparam name="TResponse">Return value of the command</typeparam>
    internal abstract class AgentCommand<TResponse> : AgentCommand, IAgentCommandWithResponse
    {
        async Task IAgentCommandWithResponse.ExecuteAsync(Stream responseStream)
        {
            // Runs outside the try so that a failure in the command itself propagates unchanged
            // and is not reported as a serialization error.
            var result = await this.GetResponseAsync().ConfigureAwait(false);

            try
            {
                this.SerializeResponse(responseStream, result);
            }
            catch (Exception ex)
            {
                // Any exception from writing the result, including one thrown by the stream,
                // surfaces as a connection serialization error.
                throw new AgentConnectionException(AgentConnectionError.SerializationError, ex);
            }
        }
        object IAgentCommandWithResponse.DeserializeResponse(Stream stream) => this.DeserializeResponse(stream);
        public abstract void SerializeResponse(Stream stream, TResponse result);
        public abstract TResponse DeserializeResponse(Stream stream);
        public abstract Task<TResponse> GetResponseAsync();

        /// <summary>
        /// Sealed so derived commands implement GetResponseAsync only; this path runs the command
        /// and discards its result.
        /// </summary>
        public sealed override Task ExecuteAsync() => this.GetResponseAsync();
    }
}
