/*
 * Holds a player's battle values as plain public fields with no logic of their own. They fall into
 * general stats, the five-element attack, defence, restraint and resist groups, and boss, PvP,
 * leech and monster-related bonuses. Whoever sends the event fills the fields and sets the bits in
 * Mask.
 */
using CommonAI.Zone;

namespace XmdsCommon.Message
{
    /// <summary>
    /// A player's battle properties for the client. Mask gathers the bits of the properties that
    /// changed since the last one sent.
    /// </summary>
    public class PlayerBattlePropChangeEventB2C : ObjectEvent
    {
        /// <summary>
        /// Starts at 0, so a new event marks no property as changed until bits are set.
        /// </summary>
        public ulong Mask = 0;

        public int MaxHP;
        public float MoveSpeed;
        public int HPReborn;
        public int HPPer;
        public int Attack;
        public int AttackPer;
        public int Def;
        public int DefPer;
        public int IgnoreDefensePer;
        public int CritRate;
        public int ResCritRate;
        public int CritDamage;
        public int IncAllDamage;
        public int AllDamageReduce;
        public int CtrlTimeReduce;
        public int SkillCD;
        public int HealEffect;
        public int HealedEffect;
        public int SkillDamage;
        public int AttackSpeed;
        public int ControlUp;

        /// <summary>
        /// These groups run gold, wood, water, fire, soil, while MonsterRestraint below runs gold,
        /// wood, soil, water, fire. Match element values by name, not by position.
        /// </summary>
        public int GoldAttack;
        public int WoodAttack;
        public int WaterAttack;
        public int FireAttack;
        public int SoilAttack;
        public int GoldDefense;
        public int WoodDefense;
        public int WaterDefense;
        public int FireDefense;
        public int SoilDefense;
        public int GoldRestraint;
        public int WoodRestraint;
        public int WaterRestraint;
        public int FireRestraint;
        public int SoilRestraint;
        public int GoldResist;
        public int WoodResist;
        public int WaterResist;
        public int FireResist;
        public int SoilResist;

        public int ToBossCritRate;
        public int ToBossCritDamage;
        public int PvpKillValue;
        public int YaoQiLevel;
        public int NormalAtkLeech;
        public int ActiveAtkLeech;
        public int ArtifactMainPer;
        public int FieldBossDamageAdd;
        public int MaxHPExt;
        public int DungeonMonsterDamageAdd;
        public int MoveSpeedAddition;
        /// <summary>
        /// One entry per element: gold, wood, soil, water, fire.
        /// </summary>
        public int[] MonsterRestraint = new int[5];
        /// <summary>
        /// The monster-related attack and defence values, each with a matching percent field.
        /// </summary>
        public int monsterAtk;
        public int monsterDef;
        public int monsterAtkPer;
        public int monsterDefPer;
    }
}
