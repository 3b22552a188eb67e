using System.Collections.Generic;
using CommonAI.Data;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game constants of the plug-in. Times are in ms, ranges in map units.
    /// </summary>
    public class XmdsConfig
    {
        public static XmdsConfig Instance { get; private set; } = new XmdsConfig();

        /// <summary>
        /// Time without fighting after which a monster / player leaves combat.
        /// </summary>
        public int OUTOF_BATTLE_MONSTER = 10000;
        public int OUTOF_BATTLE_PLAYER = 5000;

        /// <summary>
        /// Interval of an auto-guarding player's search for items to pick.
        /// </summary>
        public int GUARD_FIND_ITEM_CYCLE_TIME = 1000;
        public int DUNGEON_AUTO_GUARD_RANGE = 30;
        public int PVP_AUTO_GUARD_RANGE = 20;
        public int NORMALSCENE_AUTO_GUARD_RANGE = 15;

        /// <summary>
        /// Default idle wandering of Normal-World monsters.
        /// </summary>
        public int MAX_HOLD_TIMEMS = 8000;
        public int MIN_HOLD_TIMEMS = 3000;
        public int MAX_MOVE_TIMEMS = 3000;
        public int MIN_MOVE_TIMEMS = 1000;
        public float WANDE_RRANGE = 5f;

        public float PET_IDLE_FOLLOW_MAX_DISTANCE = 3f;
        /// <summary>
        /// Units farther than this from a dead monster share no award.
        /// </summary>
        public float SHARED_AWARD_MAX_RANGE = 30f;
        /// <summary>
        /// Players at or below this level are protected from PK.
        /// </summary>
        public int PK_PROTECT_LV = 30;

        public float PVP_DAMAGE_K = 0.7f;
        public float BOSS_LEVEL_SUBDUE_K = 0.05f;
        /// <summary>
        /// Element restraint damage (1/10000).
        /// </summary>
        public int S_ArtifactDamage = 1000;
        public float PET_HIT_DAMAGE_K = 4.0f;
        /// <summary>
        /// Defence constant per state level 0..12 for players / monsters (13 comma-separated values).
        /// </summary>
        public string Coefficient_Defence = "4342,4342,4543,4793,5085,5411,5763,6131,6501,6855,7165,7396,7500";
        public string monster_Defence = "0,100,300,800,2000,5000,10000,15000,20000,20000,20000,20000,20000";

        /// <summary>
        /// Card-ball settings per profession; slot 0 serves monsters and professions without an entry.
        /// </summary>
        public List<XmdsCardCfg> CARD_CFG = new List<XmdsCardCfg>() { new XmdsCardCfg() };
        /// <summary>
        /// Cards in hand are cleared after this time out of combat.
        /// </summary>
        public int CARD_OUTBATTLE_VALID_TIME = 30000;
        /// <summary>
        /// Test mode: drawn cards follow CARD_GET_LIST in turn.
        /// </summary>
        public bool CARD_OPEN_TEST = false;
        public List<CardType> CARD_GET_LIST = new List<CardType>();
    }

    /// <summary>
    /// Card-ball settings of a profession.
    /// </summary>
    public class XmdsCardCfg
    {
        public XmdsUnitPro pro;
        /// <summary>
        /// Chance of a ball per hit, out of GlobalData.RATE_BASE.
        /// </summary>
        public int rate = 3000;
        /// <summary>
        /// Time after a ball before the next can come.
        /// </summary>
        public int interval = 2000;
    }
}
