/*
 * Abstracts a channel that yields incoming messages as streams and sends outgoing message streams.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Privobex.Agents.Hosting
{
    internal interface IAgentMessenger : IDisposable
    {
        Task<Stream> GetNextMessageAsync();
        Task SendMessageAsync(Stream stream);
    }
}
