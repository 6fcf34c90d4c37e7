/*
 * Example: a server connection and an agent connection on two shared-memory circular buffers in
 * one process. The server sends the agent its commands and prints the replies; a small hosted
 * process manager of the example's own stands in for the agent's host and prints the size of the
 * update package it is handed.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Privobex.Agents.Commands;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Example
{
    internal static class Program
    {
        private const int BufferSize = 64 * 1024;
        /// <summary>
        /// Each block is the positions header followed by BufferSize data bytes, and the messengers
        /// are given BufferSize alone as the data count; 64 KiB satisfies the readers' and writers'
        /// power-of-two, at-least-1024 rule.
        /// </summary>
        private static readonly int BlockSize = Marshal.SizeOf<CircularBufferBase.BufferPositions>() + BufferSize;

        private static async Task<int> Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: <user> <password> <update-package-file>");
                // Exit code 2 signals a wrong argument count, and no memory has been allocated
                // yet.
                return 2;
            }

            var toAgent = Allocate();
            var toServer = Allocate();
            try
            {
                // Each block is written by one side and read by the other: the server writes
                // toAgent and reads toServer, and the agent does the reverse.
                var server = new AgentConnection(new CircularBufferMessenger(toServer, toAgent, BufferSize));
                var agent = new AgentConnection(new CircularBufferMessenger(toAgent, toServer, BufferSize));
                server.Disconnected += (s, e) => Console.WriteLine("Server disconnected, graceful: " + e.Graceful);
                agent.Disconnected += (s, e) => Console.WriteLine("Agent disconnected, graceful: " + e.Graceful);
                // The loops are started before any command is sent, since the server's loop
                // completes replies and the agent's loop runs commands.
                var loops = Task.WhenAll(server.RunAsync(), agent.RunAsync());
                // Set before UpdateAgentCommand is sent, because the agent's ExecuteAsync calls
                // InstallAgentUpdate on this static instance.
                SlimHostedProcessManager.Instance = new ExampleHostedProcessManager();

                var info = (MetaAgentEnvironmentInfo)await server.SendCommandAsync(new GetMetaAgentEnvironmentInfoCommand());
                Console.WriteLine("Environment: " + info.Platform + ", " + info.Framework);
                await server.SendCommandAsync(new SetConnectionContextCommand
                {
                    Product = AgentType.Otter,
                    InstanceId = "example",
                    Isolated = true,
                    UserName = args[0],
                    Password = new NetworkCredential(string.Empty, args[1]).SecurePassword
                });
                // This command has no reply, so the await only covers writing it, not installing
                // it.
                await server.SendCommandAsync(new UpdateAgentCommand { Package = File.ReadAllBytes(args[2]) });
                // The agent runs messages in arrival order, so once this reply arrives the context
                // and update commands have already run on the agent.
                Console.WriteLine("Health check: " + await server.SendCommandAsync(new HostedProcessHealthCheckCommand()));

                var context = agent.ConnectionContext;
                // An empty password arrives as null, hence the check.
                Console.WriteLine("Agent context: user " + context.UserName + ", " + (context.Password != null ? "password of " + context.Password.Length + " characters" : "no password"));

                // Disposing makes each messenger return null, so both loops end gracefully before
                // the blocks are freed.
                server.Dispose();
                agent.Dispose();
                await loops;
                return 0;
            }
            finally
            {
                Marshal.FreeHGlobal(toAgent);
                Marshal.FreeHGlobal(toServer);
            }
        }

        /// <summary>
        /// Allocates a zeroed block: the positions header, then the buffer's data bytes.
        /// </summary>
        private static IntPtr Allocate()
        {
            var block = Marshal.AllocHGlobal(BlockSize);
            // AllocHGlobal memory is not initialized; zeroing the header starts each buffer empty
            // with equal read and write positions.
            Marshal.Copy(new byte[BlockSize], 0, block, BlockSize);
            return block;
        }

        private sealed class ExampleHostedProcessManager : SlimHostedProcessManager
        {
            public override void InstallAgentUpdate(UpdateAgentCommand update)
            {
                // Only prints the package size instead of installing it.
                Console.WriteLine("Agent update received: " + update.Package.Length + " bytes");
            }
        }
    }
}
