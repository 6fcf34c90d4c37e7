/*
 * Codes classifying why an agent connection failed, with 0 for an unknown cause.
 */
namespace Privobex.Agents
{
    public enum AgentConnectionError
    {
        Unknown = 0,
        BadHandshake = 1,
        BadCertificate = 2,
        BadEncryptionKey = 3,
        ConnectionRefused = 4,
        DestinationUnreachable = 5,
        ConnectionDropped = 6,
        UnknownCommand = 7,
        SerializationError = 8
    }
}
