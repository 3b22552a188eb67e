// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// Extra data the plug-in gives to a spell it lets launch.
    /// </summary>
    public class CYVATROCreateSpellData
    {
    }
}
