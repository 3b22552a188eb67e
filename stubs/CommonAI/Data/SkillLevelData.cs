// Stand-in for the zone engine (not the engine itself): only what this project uses.
using XmdsCommon.Plugin;

namespace CommonAI.Data
{
    /// <summary>
    /// Levels of one skill sent by the game server.
    /// </summary>
    public class SkillLevelData
    {
        public int SkillLevel;
        public int TalentSkillLevel1;
        public int TalentSkillLevel2;
        public int TalentSkillLevel3;
        public XmdsSkillType skillType;
    }
}
