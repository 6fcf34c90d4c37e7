/*
 * Tests a server and an agent AgentConnection talking through real CircularBufferMessengers on two
 * blocks from CircularBufferTests.Allocate, one block for each direction. Each test starts only
 * the receive loops it needs. It then checks either a round trip of replies and side effects, or
 * how RunAsync ends and what it raises on Disconnected. The Dispose method disposes both
 * connections and frees both blocks after every test.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Privobex.Agents.Commands;
using Privobex.Agents.Hosting;
using Xunit;

namespace Privobex.Agents.Tests
{
    /// <summary>
    /// A server and an agent connection on the real messenger over two 1024-byte buffers.
    /// </summary>
    public sealed class AgentConnectionTests : IDisposable
    {
        /// <summary>
        /// Both messengers must be given the data size the blocks were allocated with, which is
        /// 1024 bytes here.
        /// </summary>
        private const int Size = CircularBufferTests.Size;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets fresh, zeroed blocks, and
        /// Dispose frees them.
        /// </summary>
        private readonly IntPtr toAgent = CircularBufferTests.Allocate();
        private readonly IntPtr toServer = CircularBufferTests.Allocate();
        private readonly AgentConnection server;
        private readonly AgentConnection agent;

        public AgentConnectionTests()
        {
            // The server reads toServer and writes toAgent, and the agent's messenger is built on
            // the same two blocks swapped.
            this.server = new AgentConnection(new CircularBufferMessenger(this.toServer, this.toAgent, Size));
            this.agent = new AgentConnection(new CircularBufferMessenger(this.toAgent, this.toServer, Size));
        }

        [Fact]
        public async Task RepliesAndEffectsArriveFromTheOtherSide()
        {
            // Both loops must run: the agent's loop executes the commands and the server's loop
            // completes the waiting replies.
            var loops = Task.WhenAll(this.server.RunAsync(), this.agent.RunAsync());

            var info = Assert.IsType<MetaAgentEnvironmentInfo>(await this.server.SendCommandAsync(new GetMetaAgentEnvironmentInfoCommand()));
            Assert.Equal(PrivobexAgentPlatform.Windows, info.Platform);

            // Longer than the buffer, so it crosses in several writes.
            var instanceId = new string('i', 3 * Size);
            // SetConnectionContextCommand has no reply, so SendCommandAsync completes with null
            // once the message is written, not once the agent has applied it.
            Assert.Null(await this.server.SendCommandAsync(new SetConnectionContextCommand { InstanceId = instanceId, UserName = "user" }));
            // Awaiting this reply also means the agent has already run the context command,
            // because its loop executes messages one at a time in the order they arrive.
            Assert.Equal(true, await this.server.SendCommandAsync(new HostedProcessHealthCheckCommand()));
            Assert.Equal(instanceId, this.agent.ConnectionContext.InstanceId);
            Assert.Equal("user", this.agent.ConnectionContext.UserName);

            this.server.Dispose();
            this.agent.Dispose();
            await loops;
        }

        [Fact]
        public async Task AnUnknownCodeEndsTheLoopUngracefully()
        {
            AgentDisconnectedEventArgs disconnected = null;
            this.agent.Disconnected += (sender, e) => disconnected = e;
            // Only the agent's loop runs; the server's send of a command with no reply completes
            // as soon as it is written.
            var loop = this.agent.RunAsync();

            await this.server.SendCommandAsync(new UnknownCommand());
            // FromMessage rejects code 99, and RunAsync's catch disposes the messenger, raises
            // Disconnected with false and rethrows.
            var error = await Assert.ThrowsAsync<AgentConnectionException>(() => loop);
            Assert.Equal(AgentConnectionError.UnknownCommand, error.Reason);
            Assert.False(disconnected.Graceful);
        }

        [Fact]
        public async Task DisposingFailsACommandThatWaits()
        {
            AgentDisconnectedEventArgs disconnected = null;
            this.server.Disconnected += (sender, e) => disconnected = e;
            var loop = this.server.RunAsync();
            // No agent loop runs, so this health check only waits in the reply queue.
            var waiting = this.server.SendCommandAsync(new HostedProcessHealthCheckCommand());

            // Disposing makes the messenger return null, the loop ends normally, and Close(true)
            // fails the queued reply with ConnectionDropped.
            this.server.Dispose();
            var error = await Assert.ThrowsAsync<AgentConnectionException>(() => waiting);
            Assert.Equal(AgentConnectionError.ConnectionDropped, error.Reason);
            await loop;
            Assert.True(disconnected.Graceful);
        }

        /// <summary>
        /// Connections already disposed by a test are disposed again here; the messenger's Dispose
        /// only sets its flag.
        /// </summary>
        public void Dispose()
        {
            this.server.Dispose();
            this.agent.Dispose();
            Marshal.FreeHGlobal(this.toAgent);
            Marshal.FreeHGlobal(this.toServer);
        }

        /// <summary>
        /// The receiving side's FromMessage rejects code 99 with UnknownCommand, as
        /// ProtocolFaultsGiveTheirReasons also shows.
        /// </summary>
        [AgentCommand(99)]
        private sealed class UnknownCommand : AgentCommand
        {
            public override Task ExecuteAsync() => Util.CompletedTask;
            protected override void Serialize(Stream stream)
            {
            }
            protected override void Deserialize(Stream stream)
            {
            }
        }
    }
}
