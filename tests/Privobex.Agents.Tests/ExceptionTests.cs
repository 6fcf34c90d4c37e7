using System;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

#pragma warning disable SYSLIB0050, SYSLIB0051

namespace Privobex.Agents.Tests
{
    public class ExceptionTests
    {
        /// <summary>
        /// Writes the exception with GetObjectData and reads it back with its serialization constructor.
        /// </summary>
        private static T RoundTrip<T>(T exception)
            where T : Exception
        {
            var info = new SerializationInfo(typeof(T), new FormatterConverter());
            var context = new StreamingContext(StreamingContextStates.All);
            exception.GetObjectData(info, context);
            // Activator reaches the non-public constructor taking SerializationInfo and
            // StreamingContext, and throws MissingMethodException if a type lacks one.
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { info, context }, null);
        }

        [Fact]
        public void FieldsSurviveSerialization()
        {
            var connection = RoundTrip(new AgentConnectionException(AgentConnectionError.BadCertificate, "message"));
            Assert.Equal(AgentConnectionError.BadCertificate, connection.Reason);
            Assert.Equal("message", connection.Message);

            var impersonation = RoundTrip(new AgentImpersonationException("user", "denied"));
            Assert.Equal("user", impersonation.UserName);
            Assert.Equal("denied", impersonation.Reason);
            // The message is composed from the user name and the reason, and it survives the round
            // trip together with both fields.
            Assert.Equal("Could not start process as user: denied", impersonation.Message);
        }

        [Fact]
        public void AReasonAloneGivesItsText()
        {
            // A reason alone gives that reason's standard text, and no arguments give the
            // unknown-error text.
            Assert.Equal("A command code was received that is not recognized.", new AgentConnectionException(AgentConnectionError.UnknownCommand).Message);
            Assert.Equal("An unknown error occurred.", new AgentConnectionException().Message);
            // An explicit message takes the place of the reason's standard text.
            Assert.Equal("given", new AgentConnectionException(AgentConnectionError.UnknownCommand, "given").Message);
        }
    }
}
