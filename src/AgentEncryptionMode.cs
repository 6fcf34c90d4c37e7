/*
 * Transport encryption choices for the agent link: none, SSL or AES.
 */
namespace Privobex.Agents
{
    public enum AgentEncryptionMode
    {
        None = 0,
        Ssl = 1,
        Aes = 2
    }
}
