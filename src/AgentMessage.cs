/*
 * Pairs an agent type and a message type code with the stream that holds the message payload.
 */
using System.IO;

namespace Privobex.Agents
{
    internal sealed class AgentMessage
    {
        public AgentMessage(AgentType agentType, int messageTypeCode, Stream messageData)
        {
            this.AgentType = agentType;
            this.MessageTypeCode = messageTypeCode;
            this.MessageData = messageData;
        }

        /// <summary>
        /// When no agent type is given, the message is addressed to Meta.
        /// </summary>
        public AgentMessage(int messageTypeCode, Stream messageData)
            : this(AgentType.Meta, messageTypeCode, messageData)
        {
        }

        /// <summary>
        /// This is the only property that can be reassigned after construction.
        /// </summary>
        public AgentType AgentType { get; set; }
        public int MessageTypeCode { get; }
        public Stream MessageData { get; }
    }
}
