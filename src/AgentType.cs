/*
 * Product codes; SetConnectionContextCommand sends the chosen value as one byte.
 */
namespace Privobex.Agents
{
    public enum AgentType
    {
        Meta = 0,
        Otter = 1,
        BuildMaster = 2,
        Hedgehog = 3
    }
}
