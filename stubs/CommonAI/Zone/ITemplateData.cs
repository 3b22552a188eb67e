// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Marks an editor template (unit, skill, spell, item, buff).
    /// </summary>
    public interface ITemplateData
    {
    }
}
