using System;

namespace Privobex.Agents
{
    /// <summary>
    /// Identifies a class as an inter-agent command that has a message type code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class AgentCommandAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentCommandAttribute"/> class.
        /// </summary>
        /// <param name="messageTypeCode">The ID number to associate with the agent command to uniquely identify it.</param>
        public AgentCommandAttribute(int messageTypeCode)
        {
            // Each command kind needs a distinct code. Because the attribute is not inherited, a
            // derived command class must declare its own.
            this.MessageTypeCode = messageTypeCode;
        }

        /// <summary>
        /// Gets the ID number to associate with the agent command to uniquely identify it.
        /// </summary>
        public int MessageTypeCode { get; }
    }
}
