using XmdsCommon.Plugin;

namespace XmdsCommon.Message
{
    /// <summary>
    /// What clients see of a monster or NPC (the unit's VisibleInfo).
    /// </summary>
    public class MonsterVisibleDataB2C
    {
        /// <summary>
        /// Monster.xlsx isAttack: 0 never attacks.
        /// </summary>
        public enum MonsterAttackType : byte
        {
            Common = 0,
            AT_Melee = 1,
        }

        /// <summary>
        /// Monster.xlsx Atype.
        /// </summary>
        public enum MonsterAtype : byte
        {
            FoodChain = 0,
            BOSS = 1,
        }

        /// <summary>
        /// Monster.xlsx Type; REGULAR is the same value as XmdsCommon.Plugin.MonsterType.REGULAR.
        /// </summary>
        public enum MonsterType : byte
        {
            REGULAR = 0,
            MONSTE = 1,
        }

        /// <summary>
        /// Monster.xlsx Qcolor, the colour of the name.
        /// </summary>
        public enum MonsterQcolor : byte
        {
            WHITE = 0,
            GREEN = 1,
        }

        /// <summary>
        /// The heir a monster shows under its name.
        /// </summary>
        public class HeirInfo
        {
            public string Name = null;
            public int hpPercent = 0;
            public XmdsUnitPro ProType;
        }

        public int MonsterID = 0;
        public string DisplayName = null;
        public string Title = null;
        /// <summary>
        /// The Monster.xlsx sheet (scene hardness) the data came from, or "NpcList".
        /// </summary>
        public string SenceType = null;
        /// <summary>
        /// Number of HP bars.
        /// </summary>
        public byte hpPlies = 1;
        public MonsterAttackType AttackType = MonsterAttackType.Common;
        public MonsterAtype Atype = MonsterAtype.FoodChain;
        public MonsterType MType = MonsterType.REGULAR;
        public MonsterQcolor Qcolor = MonsterQcolor.WHITE;
        /// <summary>
        /// Null when the monster has no heir.
        /// </summary>
        public HeirInfo UnitHeirInfo = null;
    }
}
