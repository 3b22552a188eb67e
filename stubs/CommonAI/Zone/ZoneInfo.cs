// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Terrain data of a scene template.
    /// </summary>
    public class ZoneInfo
    {
        public int TemplateID;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
