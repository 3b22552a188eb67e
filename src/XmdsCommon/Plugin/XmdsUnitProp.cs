/*
 * Keeps a unit's battle stats as flat fields, with base values and their per-10000 bonuses stored
 * apart and joined only when the derived properties are read, through AddPercent. AddTo folds
 * another stat set into this one field by field and changes the element arrays in place. Because
 * MemberwiseClone alone would leave two objects sharing those arrays, Clone copies them, so clone
 * a shared stat set before calling AddTo on it.
 */
using CommonAI.Data;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Battle stats of a unit. Rates, percents and damage changes are in 1/10000; element arrays
    /// are indexed 0 gold, 1 wood, 2 soil, 3 water, 4 fire.
    /// </summary>
    public class XmdsUnitProp
    {
        /// <summary>
        /// The scale of every per-stat: 10000 is 100%, so AddPercent multiplies by (10000 + per) /
        /// 10000.
        /// </summary>
        private const int PERER = 10000;

        /// <summary>
        /// Current HP, kept apart from the derived MaxHP; AddTo and the derived properties never
        /// touch it.
        /// </summary>
        public int HP = -1;
        public int ShieldValue;

        /// <summary>
        /// Each Base/Per pair feeds a derived property below; for example, BaseMaxHP 5000 with
        /// HPPer 2000 gives MaxHP 5000 * 12000 / 10000 = 6000.
        /// </summary>
        public int BaseMaxHP;
        public int HPPer;
        public int BaseAttack;
        public int AttackPer;
        public int BaseDefence;
        public int DefencePer;
        public int BaseIgnoreDefense;
        public int IgnoreDefensePer;

        public int CritRate;
        public int CritDamage;
        public int CritDamageRes;
        public int ResCritRate;
        public int NormalAtkCriteRate;
        public int HealEffect;
        public int HealedEffect;
        public int PlayerDamageAdd;
        public int PlayerDamageReduce;
        public int AllDmgAdd;
        public int AllDmgReduce;
        public int monsterDamageAdd;
        public int monsterDamageReduce;
        public int SkillDamageAdd;
        public int ActiveAtkLeech;
        public int NormalAtkLeech;
        public int HPReborn;
        public int MaxHPReborn;
        public int HPRecoverPer;
        public int AttackSpeed;
        public int SkillCD;
        public int CtrlTimeReduce;
        public int VelocityAddition;
        public int ToBossCritRate;
        public int ToBossCritDamage;
        public int ControlUp;
        public int KillValuePer;
        public int YaoQiLevel;
        public int ArtifactMainPer;

        public int monsterAtk;
        public int monsterDef;
        public int monsterAtkPer;
        public int monsterDefPer;

        public int CurInventorySize;
        public int CurTeamInventorySize;
        /// <summary>
        /// Element of the artifact, -1 when the unit has none.
        /// </summary>
        public int ArtifactIndex = -1;
        public int ArtifactDefenceIndex = -1;

        public UnitFateType fateType;
        public int fateValue;

        public float MoveSpeed;
        public float pickupRange;

        /// <summary>
        /// Five slots, one per element in the order of the class summary; Clone copies each array
        /// and AddTo adds to it slot by slot.
        /// </summary>
        public int[] ArtifactAttack = new int[5];
        public int[] ArtifactDefense = new int[5];
        public int[] ArtifactRestraint = new int[5];
        public int[] ArtifactResist = new int[5];
        public int[] MonsterRestraint = new int[5];
        public int[] cardWeight = new int[5];

        /// <summary>
        /// These are worked out on every read and never cached, so a change to a Base or Per field
        /// shows at once; a Per of -10000 gives 0.
        /// </summary>
        public int MaxHP { get { return AddPercent(BaseMaxHP, HPPer); } }
        public int MaxAttack { get { return AddPercent(BaseAttack, AttackPer); } }
        public int Defence { get { return AddPercent(BaseDefence, DefencePer); } }
        public int IgnoreDefense { get { return BaseIgnoreDefense; } }
        public int MaxMonsterAttack { get { return AddPercent(monsterAtk, monsterAtkPer); } }
        public int MaxMonsterDef { get { return AddPercent(monsterDef, monsterDefPer); } }

        /// <summary>
        /// Attack used against a target: against monsters the monster attack is added.
        /// </summary>
        public int GetFinalAttack(bool targetIsMonster)
        {
            // For example, MaxAttack 1000 and MaxMonsterAttack 200 give 1200 against a monster and
            // 1000 against anything else.
            return targetIsMonster ? MaxAttack + MaxMonsterAttack : MaxAttack;
        }

        /// <summary>
        /// Adds every stat of ext into this one (HP, shield, indexes, fate and inventory sizes stay).
        /// </summary>
        public void AddTo(XmdsUnitProp ext)
        {
            // ext must not be null, since its fields are read without a check. The order of the
            // sums does not matter, and every stat, per-stats included, is a plain integer sum.
            BaseMaxHP += ext.BaseMaxHP;
            HPPer += ext.HPPer;
            BaseAttack += ext.BaseAttack;
            AttackPer += ext.AttackPer;
            BaseDefence += ext.BaseDefence;
            DefencePer += ext.DefencePer;
            BaseIgnoreDefense += ext.BaseIgnoreDefense;
            IgnoreDefensePer += ext.IgnoreDefensePer;
            CritRate += ext.CritRate;
            CritDamage += ext.CritDamage;
            CritDamageRes += ext.CritDamageRes;
            ResCritRate += ext.ResCritRate;
            NormalAtkCriteRate += ext.NormalAtkCriteRate;
            HealEffect += ext.HealEffect;
            HealedEffect += ext.HealedEffect;
            PlayerDamageAdd += ext.PlayerDamageAdd;
            PlayerDamageReduce += ext.PlayerDamageReduce;
            AllDmgAdd += ext.AllDmgAdd;
            AllDmgReduce += ext.AllDmgReduce;
            monsterDamageAdd += ext.monsterDamageAdd;
            monsterDamageReduce += ext.monsterDamageReduce;
            SkillDamageAdd += ext.SkillDamageAdd;
            ActiveAtkLeech += ext.ActiveAtkLeech;
            NormalAtkLeech += ext.NormalAtkLeech;
            HPReborn += ext.HPReborn;
            MaxHPReborn += ext.MaxHPReborn;
            HPRecoverPer += ext.HPRecoverPer;
            AttackSpeed += ext.AttackSpeed;
            SkillCD += ext.SkillCD;
            CtrlTimeReduce += ext.CtrlTimeReduce;
            VelocityAddition += ext.VelocityAddition;
            ToBossCritRate += ext.ToBossCritRate;
            ToBossCritDamage += ext.ToBossCritDamage;
            ControlUp += ext.ControlUp;
            KillValuePer += ext.KillValuePer;
            YaoQiLevel += ext.YaoQiLevel;
            ArtifactMainPer += ext.ArtifactMainPer;
            monsterAtk += ext.monsterAtk;
            monsterDef += ext.monsterDef;
            monsterAtkPer += ext.monsterAtkPer;
            monsterDefPer += ext.monsterDefPer;
            // The float stats are added directly, with no per-10000 scaling.
            MoveSpeed += ext.MoveSpeed;
            pickupRange += ext.pickupRange;
            // The arrays are changed in place, so any prop sharing these array objects with this
            // one sees the additions too.
            AddArray(ArtifactAttack, ext.ArtifactAttack);
            AddArray(ArtifactDefense, ext.ArtifactDefense);
            AddArray(ArtifactRestraint, ext.ArtifactRestraint);
            AddArray(ArtifactResist, ext.ArtifactResist);
            AddArray(MonsterRestraint, ext.MonsterRestraint);
            AddArray(cardWeight, ext.cardWeight);
        }

        /// <summary>
        /// Deep copy: the arrays are copied too.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every scalar field, but the arrays would still be shared, so
            // each one is replaced by its own copy below; callers cast the returned object back.
            XmdsUnitProp ret = (XmdsUnitProp)MemberwiseClone();
            ret.ArtifactAttack = CopyArray(ArtifactAttack);
            ret.ArtifactDefense = CopyArray(ArtifactDefense);
            ret.ArtifactRestraint = CopyArray(ArtifactRestraint);
            ret.ArtifactResist = CopyArray(ArtifactResist);
            ret.MonsterRestraint = CopyArray(MonsterRestraint);
            ret.cardWeight = CopyArray(cardWeight);
            return ret;
        }

        private static int AddPercent(int value, int per)
        {
            // The long product avoids int overflow in the middle step: 300000 * 15000 is 4.5e9,
            // which is above int's range. The division truncates toward zero, so 999 with per 1
            // gives 999 * 10001 / 10000 = 999.
            return (int)((long)value * (PERER + per) / PERER);
        }

        private static void AddArray(int[] dst, int[] src)
        {
            // When either array is null, dst is left as it is.
            if (dst == null || src == null)
            {
                return;
            }
            // The loop stops at the shorter array, so only the slots both arrays have are added.
            for (int i = 0; i < dst.Length && i < src.Length; i++)
            {
                dst[i] += src[i];
            }
        }

        private static int[] CopyArray(int[] src)
        {
            // A shallow array copy is enough here, because int elements are values and the copy is
            // fully independent.
            return src == null ? null : (int[])src.Clone();
        }
    }
}
