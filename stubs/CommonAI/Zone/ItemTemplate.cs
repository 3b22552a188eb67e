// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Item template.
    /// </summary>
    public class ItemTemplate : ITemplateData
    {
        public int TemplateID;
        public bool Pickable;
        public object Properties;
    }
}
