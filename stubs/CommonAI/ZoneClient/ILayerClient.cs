// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.ZoneClient
{
    /// <summary>
    /// The client a zone layer reports to.
    /// </summary>
    public interface ILayerClient
    {
    }
}
