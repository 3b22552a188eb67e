// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.Vector
{
    public interface IVector2
    {
        float X { get; }
        float Y { get; }
    }
}
