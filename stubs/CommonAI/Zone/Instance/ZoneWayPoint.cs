// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// A named way point of the scene.
    /// </summary>
    public class ZoneWayPoint
    {
        public string Name;
        public float X;
        public float Y;
    }
}
