// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A unit that another unit summoned.
    /// </summary>
    public interface ISummonedUnit
    {
        InstanceUnit SummonerUnit { get; }
    }
}
