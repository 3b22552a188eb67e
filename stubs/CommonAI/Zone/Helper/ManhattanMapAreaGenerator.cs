// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// Holds the terrain its areas are made from.
    /// </summary>
    public class ManhattanMapAreaGenerator
    {
        public readonly ZoneInfo Data;

        public ManhattanMapAreaGenerator(ZoneInfo data)
        {
            this.Data = data;
        }
    }
}
