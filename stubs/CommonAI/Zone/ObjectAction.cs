// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Base of every action a client sends to its unit.
    /// </summary>
    public class ObjectAction
    {
    }
}
