using System;
using System.Runtime.Serialization;

namespace Privobex.Agents
{
    /// <summary>
    /// Thrown when an agent is unable to connect.
    /// </summary>
    [Serializable]
    public class AgentConnectionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        public AgentConnectionException()
            : this(AgentConnectionError.Unknown)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="reason">The reason the connection failed.</param>
        public AgentConnectionException(AgentConnectionError reason)
            : base(GetDefaultMessage(reason))
        {
            this.Reason = reason;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public AgentConnectionException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="reason">The reason the connection failed.</param>
        /// <param name="message">The exception message.</param>
        public AgentConnectionException(AgentConnectionError reason, string message)
            : base(message)
        {
            this.Reason = reason;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">The inner exception.</param>
        public AgentConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="reason">The reason the connection failed.</param>
        /// <param name="inner">The inner exception.</param>
        public AgentConnectionException(AgentConnectionError reason, Exception inner)
            : base(GetDefaultMessage(reason), inner)
        {
            this.Reason = reason;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="reason">The reason the connection failed.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">The inner exception.</param>
        public AgentConnectionException(AgentConnectionError reason, string message, Exception inner)
            : base(message, inner)
        {
            this.Reason = reason;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnectionException"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        protected AgentConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The reason is stored as an int under "Reason", so renumbering AgentConnectionError
            // members changes what older serialized exceptions deserialize to.
            this.Reason = (AgentConnectionError)info.GetInt32("Reason");
        }

        /// <summary>
        /// Gets the reason the connection failed.
        /// </summary>
        public AgentConnectionError Reason { get; }
        /// <summary>
        /// Falls back to a per-reason default text, so instances built without a message still
        /// report something useful.
        /// </summary>
        public override string Message
        {
            get
            {
                string message = base.Message;
                // Constructors without a message pass the reason's text to the base, since
                // Exception substitutes its own generic text for a null message; an empty message
                // falls back here.
                if (!string.IsNullOrEmpty(message))
                    return message;

                // Default texts come from GetDefaultMessage, which never returns null.
                return GetDefaultMessage(this.Reason);
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Must mirror the key and int cast read in the serialization constructor.
            info.AddValue("Reason", (int)this.Reason);
        }
        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <returns>A string representation of the current exception.</returns>
        public override string ToString()
        {
            // With a message, given or the reason's default, the standard format already includes
            // it and the inner exception.
            if (!string.IsNullOrEmpty(base.Message))
                return base.ToString();

            // Built by hand so the reason-based default message appears; this path omits any inner
            // exception.
            return typeof(AgentConnectionException).FullName + ": " + this.Message + Environment.NewLine + this.StackTrace;
        }

        private static string GetDefaultMessage(AgentConnectionError error)
        {
            switch (error)
            {
                case AgentConnectionError.Unknown:
                // Any value outside the listed members, including ones added later without a case,
                // falls back to the unknown text.
                default:
                    return "An unknown error occurred.";
                case AgentConnectionError.BadHandshake:
                    return "The handshake was incorrect.";
                case AgentConnectionError.BadCertificate:
                    return "The SSL certificate is invalid.";
                case AgentConnectionError.BadEncryptionKey:
                    return "The encryption key is invalid.";
                case AgentConnectionError.ConnectionRefused:
                    return "The connection was refused.";
                case AgentConnectionError.DestinationUnreachable:
                    return "The server did not respond in a timely fashion.";
                case AgentConnectionError.ConnectionDropped:
                    return "The connection was dropped.";
                case AgentConnectionError.UnknownCommand:
                    return "A command code was received that is not recognized.";
                case AgentConnectionError.SerializationError:
                    return "A command or command response was not serialized or deserialized correctly.";
            }
        }
    }
}
