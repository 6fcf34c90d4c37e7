using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Hosting;

namespace Privobex.Agents
{
    /// <summary>
    /// A connection between a server and an agent, on which commands are sent and run. Each message
    /// is framed as AgentType (one byte), MessageTypeCode (Int32), then MessageData.
    /// </summary>
    internal sealed class AgentConnection : IDisposable
    {
        private readonly IAgentMessenger messenger;
        /// <summary>
        /// Commands that wait for a reply, oldest first; replies come back in the order sent.
        /// </summary>
        private readonly Queue<TaskCompletionSource<Stream>> pendingReplies = new Queue<TaskCompletionSource<Stream>>();
        /// <summary>
        /// Keeps one message at a time on the messenger, and the reply queue in the order sent.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private bool closed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConnection"/> class.
        /// </summary>
        /// <param name="messenger">The channel that messages travel on.</param>
        public AgentConnection(IAgentMessenger messenger)
        {
            this.messenger = messenger;
        }

        /// <summary>
        /// Raised when the receive loop ends.
        /// </summary>
        public event EventHandler<AgentDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Gets the context that a SetConnectionContext command left on this connection.
        /// </summary>
        public IConnectionContext ConnectionContext { get; private set; }

        /// <summary>
        /// Keeps the context where later commands read it.
        /// </summary>
        /// <param name="context">The connection context.</param>
        public void SetConnectionContext(IConnectionContext context)
        {
            this.ConnectionContext = context;
        }

        /// <summary>
        /// Sends a command. A command with a reply completes with the deserialized reply; others
        /// complete with null once sent.
        /// </summary>
        /// <param name="command">The command to send.</param>
        /// <returns>The reply, or null.</returns>
        public async Task<object> SendCommandAsync(AgentCommand command)
        {
            var withResponse = command as IAgentCommandWithResponse;
            var reply = withResponse != null ? new TaskCompletionSource<Stream>(TaskCreationOptions.RunContinuationsAsynchronously) : null;
            await this.SendAsync(command.ToMessage(), reply).ConfigureAwait(false);
            if (reply == null)
                return null;

            return withResponse.DeserializeResponse(await reply.Task.ConfigureAwait(false));
        }

        /// <summary>
        /// Receives messages until the messenger returns null or a message fails; replies complete
        /// the commands that wait for them, and other messages run as commands.
        /// </summary>
        public async Task RunAsync()
        {
            try
            {
                Stream stream;
                while ((stream = await this.messenger.GetNextMessageAsync().ConfigureAwait(false)) != null)
                {
                    var message = ReadMessage(stream);
                    if (message.MessageTypeCode == MessageTypeCodes.MessageResponse)
                    {
                        lock (this.pendingReplies)
                        {
                            this.pendingReplies.Dequeue().SetResult(message.MessageData);
                        }
                    }
                    else
                    {
                        await this.ExecuteAsync(AgentCommand.FromMessage(message)).ConfigureAwait(false);
                    }
                }
            }
            catch
            {
                this.messenger.Dispose();
                this.Close(false);
                throw;
            }

            this.Close(true);
        }

        public void Dispose()
        {
            this.messenger.Dispose();
        }

        private static AgentMessage ReadMessage(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true))
            {
                return new AgentMessage((AgentType)reader.ReadByte(), reader.ReadInt32(), stream);
            }
        }

        private async Task ExecuteAsync(AgentCommand command)
        {
            command.Connection = this;
            if (command is IAgentCommandWithResponse withResponse)
            {
                var response = new MemoryStream();
                await withResponse.ExecuteAsync(response).ConfigureAwait(false);
                response.Position = 0;
                await this.SendAsync(new OutgoingMessage(MessageTypeCodes.MessageResponse, response), null).ConfigureAwait(false);
            }
            else
            {
                await command.ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Frames and sends a message; a reply source, when given, joins the queue in the order sent.
        /// </summary>
        private async Task SendAsync(OutgoingMessage message, TaskCompletionSource<Stream> reply)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write((byte)message.AgentType);
                writer.Write(message.MessageTypeCode);
            }

            message.MessageData.CopyTo(stream);
            stream.Position = 0;

            await this.sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (reply != null)
                {
                    lock (this.pendingReplies)
                    {
                        if (this.closed)
                            throw new AgentConnectionException(AgentConnectionError.ConnectionDropped);
                        this.pendingReplies.Enqueue(reply);
                    }
                }

                await this.messenger.SendMessageAsync(stream).ConfigureAwait(false);
            }
            finally
            {
                this.sendLock.Release();
            }
        }

        /// <summary>
        /// Fails the commands that still wait for a reply and raises Disconnected.
        /// </summary>
        private void Close(bool graceful)
        {
            lock (this.pendingReplies)
            {
                this.closed = true;
                while (this.pendingReplies.Count > 0)
                    this.pendingReplies.Dequeue().SetException(new AgentConnectionException(AgentConnectionError.ConnectionDropped));
            }

            this.Disconnected?.Invoke(this, new AgentDisconnectedEventArgs(graceful));
        }
    }
}
