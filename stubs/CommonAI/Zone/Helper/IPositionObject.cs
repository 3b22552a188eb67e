// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.Helper
{
    public interface IPositionObject
    {
        float X { get; }
        float Y { get; }
    }
}
