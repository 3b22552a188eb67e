// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System.Collections.Generic;
using CommonAI.Zone.Formula;

namespace CommonAI.Zone
{
    /// <summary>
    /// Terrain kinds of the editor; passed through to terrain maps.
    /// </summary>
    public class TERRAIN_DEF
    {
    }

    /// <summary>
    /// Holds the editor templates of a data root, the engine settings, and the plug-in's formula
    /// and zone factory.
    /// </summary>
    public class TemplateManager
    {
        /// <summary>
        /// Engine settings.
        /// </summary>
        public class Config
        {
            public float PET_FOLLOW_DISTANCE_MAX = 15f;
            public float PET_FOLLOW_DISTANCE_LIMIT = 5f;
            public float TEAMER_FOLLOW_DISTANCE_LIMIT = 5f;
            public int AI_FOLLOW_AND_ATTACK_HOLD_TIME_MS = 1000;
            public int AI_FOLLOW_AND_ATTACK_ADJUST_ESCAPE_PCT = 30;
            public int AI_NPC_ATTACK_IDLE_SCATTER_PCT = 30;
            public int AI_NPC_ATTACK_IDLE_INTERVAL = 2000;
        }

        public static bool IsEditor = false;
        public static IFormula Formula;
        public static ZoneFactory Factory;

        public Config CFG = new Config();
        public TERRAIN_DEF TerrainDefinition = new TERRAIN_DEF();

        public Dictionary<int, UnitInfo> Units = new Dictionary<int, UnitInfo>();
        public Dictionary<int, SkillTemplate> Skills = new Dictionary<int, SkillTemplate>();
        public Dictionary<int, SpellTemplate> Spells = new Dictionary<int, SpellTemplate>();
        public Dictionary<int, BuffTemplate> Buffs = new Dictionary<int, BuffTemplate>();

        public UnitInfo getUnit(int id)
        {
            return Units.GetValueOrDefault(id);
        }

        public SkillTemplate getSkill(int id)
        {
            return Skills.GetValueOrDefault(id);
        }

        public SpellTemplate getSpell(int id)
        {
            return Spells.GetValueOrDefault(id);
        }

        public BuffTemplate getBuff(int id)
        {
            return Buffs.GetValueOrDefault(id);
        }
    }
}
