/*
 * Reports a failure to start a process as another user. Its message is always built from the user
 * name and the reason, and serialization keeps both values.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.Agents
{
    [Serializable]
    public class AgentImpersonationException : Exception
    {
        public string Reason;
        /// <summary>
        /// No message is passed to the base constructor; the Message override builds the text
        /// instead.
        /// </summary>
        public AgentImpersonationException(string userName, string reason)
        {
            this.UserName = userName;
            this.Reason = reason;
        }
        /// <summary>
        /// Reads the values back under the same keys that GetObjectData writes.
        /// </summary>
        protected AgentImpersonationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.UserName = info.GetString("UserName");
            this.Reason = info.GetString("Reason");
        }

        public string UserName { get; }
        public override string Message
        {
            get
            {
                return "Could not start process as " + this.UserName + ": " + this.Reason;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("UserName", this.UserName);
            info.AddValue("Reason", this.Reason);
        }
    }
}
