// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// A summon made by a skill.
    /// </summary>
    public class SummonUnit
    {
    }
}
