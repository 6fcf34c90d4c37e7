using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    /// <summary>
    /// Base class for an agent command. Each concrete command carries its message type code in an
    /// <see cref="AgentCommandAttribute"/>, which maps it to and from messages.
    /// </summary>
    internal abstract class AgentCommand
    {
        /// <summary>
        /// Command classes of this assembly by the message type code of their attribute.
        /// </summary>
        private static readonly Dictionary<int, Type> CommandTypes = typeof(AgentCommand).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<AgentCommandAttribute>() != null)
            .ToDictionary(t => t.GetCustomAttribute<AgentCommandAttribute>().MessageTypeCode);

        /// <summary>
        /// Gets or sets the connection the command was received on.
        /// </summary>
        public AgentConnection Connection { get; set; }

        /// <summary>
        /// Creates the command that a received message carries.
        /// </summary>
        /// <param name="message">The received message.</param>
        /// <returns>The deserialized command.</returns>
        /// <exception cref="AgentConnectionException">No command class carries the message type code.</exception>
        public static AgentCommand FromMessage(AgentMessage message)
        {
            if (!CommandTypes.TryGetValue(message.MessageTypeCode, out var type))
                throw new AgentConnectionException(AgentConnectionError.UnknownCommand);

            var command = (AgentCommand)Activator.CreateInstance(type);
            command.Deserialize(message.MessageData);
            return command;
        }

        /// <summary>
        /// Serializes the command into a message tagged with its class's message type code.
        /// </summary>
        /// <returns>The message to send.</returns>
        public OutgoingMessage ToMessage()
        {
            var stream = new MemoryStream();
            this.Serialize(stream);
            stream.Position = 0;
            return new OutgoingMessage(this.GetType().GetCustomAttribute<AgentCommandAttribute>().MessageTypeCode, stream);
        }

        public abstract Task ExecuteAsync();
        protected abstract void Serialize(Stream stream);
        protected abstract void Deserialize(Stream stream);
    }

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
