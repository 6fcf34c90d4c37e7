/*
 * Tests command serialization without a connection or messenger. RoundTrip turns a command into an
 * OutgoingMessage and feeds its data to AgentCommand.FromMessage, and Receive feeds raw bytes the
 * same way. The tests check the bytes written for replies and passwords, that malformed counts
 * throw InvalidDataException, and the AgentConnectionException reasons for an unknown code and a
 * failed reply write. One test swaps the process-wide SlimHostedProcessManager.Instance for a
 * recorder.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Privobex.Agents.Commands;
using Privobex.Agents.Hosting;
using Xunit;

namespace Privobex.Agents.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Sends a command the way a connection does: command, OutgoingMessage, AgentMessage, command.
        /// </summary>
        private static T RoundTrip<T>(T command)
            where T : AgentCommand
        {
            var message = command.ToMessage();
            // The AgentMessage is built straight from the code and data, skipping the AgentType
            // byte and Int32 framing that AgentConnection adds.
            return Assert.IsType<T>(AgentCommand.FromMessage(new AgentMessage(message.MessageTypeCode, message.MessageData)));
        }

        private static AgentCommand Receive(int code, byte[] data)
        {
            return AgentCommand.FromMessage(new AgentMessage(code, new MemoryStream(data)));
        }

        [Fact]
        public async Task RepliesTravelAsTheirCommandsWriteThem()
        {
            IAgentCommandWithResponse info = RoundTrip(new GetMetaAgentEnvironmentInfoCommand());
            var reply = new MemoryStream();
            await info.ExecuteAsync(reply);
            // The environment reply is two zero bytes, which deserialize to Windows and Net452
            // below.
            Assert.Equal(new byte[] { 0, 0 }, reply.ToArray());
            // The reply is rewound so DeserializeResponse reads from its start.
            reply.Position = 0;
            var environment = Assert.IsType<MetaAgentEnvironmentInfo>(info.DeserializeResponse(reply));
            Assert.Equal(PrivobexAgentPlatform.Windows, environment.Platform);
            Assert.Equal(PrivobexAgentFramework.Net452, environment.Framework);

            IAgentCommandWithResponse health = RoundTrip(new HostedProcessHealthCheckCommand());
            reply = new MemoryStream();
            await health.ExecuteAsync(reply);
            Assert.Equal(true, health.DeserializeResponse(reply));
        }

        [Fact]
        public void SetConnectionContextArrivesWhole()
        {
            var command = RoundTrip(new SetConnectionContextCommand
            {
                Product = AgentType.Hedgehog,
                InstanceId = "instance",
                Isolated = true,
                UserName = "user",
                Password = new NetworkCredential("", "pé").SecurePassword
            });
            Assert.Equal(AgentType.Hedgehog, command.Product);
            Assert.Equal("instance", command.InstanceId);
            Assert.True(command.Isolated);
            Assert.Equal("user", command.UserName);
            Assert.Equal("pé", new NetworkCredential("", command.Password).Password);

            var data = new MemoryStream();
            new SetConnectionContextCommand { Password = command.Password }.ToMessage().MessageData.CopyTo(data);
            // The trailing seven bytes are a little-endian Int32 count of 3, then UTF-8 'p' (0x70)
            // and 'é' (0xC3 0xA9); the count is in bytes, not in the two characters.
            Assert.Equal(new byte[] { 3, 0, 0, 0, 0x70, 0xC3, 0xA9 }, data.ToArray()[^7..]);

            // An empty password arrives as null, not as an empty SecureString.
            Assert.Null(RoundTrip(new SetConnectionContextCommand { Password = new NetworkCredential("", "").SecurePassword }).Password);
        }

        [Fact]
        public async Task UpdateAgentArrivesWholeAndReachesTheManager()
        {
            var package = new byte[5000];
            // A fixed seed makes the 5000 package bytes repeatable between runs.
            new Random(1).NextBytes(package);
            var command = RoundTrip(new UpdateAgentCommand { Package = package });
            Assert.Equal(package, command.Package);

            var manager = new RecordingManager();
            // Instance is static, so this replacement stays in force after the test.
            SlimHostedProcessManager.Instance = manager;
            await command.ExecuteAsync();
            // UpdateAgentCommand hands itself to the manager, so the same object is recorded.
            Assert.Same(command, manager.Update);
        }

        [Fact]
        public void BadCountsThrowInvalidData()
        {
            // Empty product, instance id, isolated and user name, then the password's count.
            var context = new byte[] { 0, 0, 0, 0 };
            // 0xFF four times reads as an Int32 of -1, a negative count.
            Assert.Throws<InvalidDataException>(() => Receive(MessageTypeCodes.SetConnectionContext, [.. context, 0xFF, 0xFF, 0xFF, 0xFF]));
            // The count says 3 bytes but only one follows, so the read comes up short.
            Assert.Throws<InvalidDataException>(() => Receive(MessageTypeCodes.SetConnectionContext, [.. context, 3, 0, 0, 0, 0x70]));
            Assert.Throws<InvalidDataException>(() => Receive(MessageTypeCodes.UpdateAgent, [0xFF, 0xFF, 0xFF, 0xFF]));
            // These are the same two cases for UpdateAgentCommand, which rejects a negative count
            // and a short read.
            Assert.Throws<InvalidDataException>(() => Receive(MessageTypeCodes.UpdateAgent, [3, 0, 0, 0, 1]));
        }

        [Fact]
        public async Task ProtocolFaultsGiveTheirReasons()
        {
            var unknown = Assert.Throws<AgentConnectionException>(() => Receive(99, []));
            Assert.Equal(AgentConnectionError.UnknownCommand, unknown.Reason);

            IAgentCommandWithResponse info = new GetMetaAgentEnvironmentInfoCommand();
            // Writing the reply to a read-only stream throws NotSupportedException, which is
            // wrapped as SerializationError with the original as its inner exception.
            var failed = await Assert.ThrowsAsync<AgentConnectionException>(() => info.ExecuteAsync(new MemoryStream(new byte[2], writable: false)));
            Assert.Equal(AgentConnectionError.SerializationError, failed.Reason);
            Assert.IsType<NotSupportedException>(failed.InnerException);
        }

        private sealed class RecordingManager : SlimHostedProcessManager
        {
            public UpdateAgentCommand Update { get; private set; }

            public override void InstallAgentUpdate(UpdateAgentCommand update)
            {
                this.Update = update;
            }
        }
    }
}
