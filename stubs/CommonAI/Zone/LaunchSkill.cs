// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// A skill a unit template carries.
    /// </summary>
    public class LaunchSkill
    {
        public int SkillID;
        public bool AutoLaunch;
    }
}
