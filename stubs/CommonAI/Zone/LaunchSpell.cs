// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// A spell launched by a skill or buff.
    /// </summary>
    public class LaunchSpell
    {
        public int SpellID;
    }
}
