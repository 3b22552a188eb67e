// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.Instance;
using XmdsCommon.Plugin;

namespace CommonAI.Zone.Formula
{
    /// <summary>
    /// Where a hit comes from; the Out fields are filled by the formula.
    /// </summary>
    public class AttackSource
    {
        public AttackProp Attack;
        public XmdsSkillType FromSkillType;
        public SkillTemplate.CastTarget FromExpectTarget;
        public InstanceUnit.SkillState FromSkillState;
        public InstanceUnit.BuffState FromBuffState;
        public BuffTemplate FromBuff;
        public SpellTemplate FromSpell;
        public object FromSpellUnit;
        public int ignoreDef;
        public float mDmgAddPer;

        public bool OutIsDamage = true;
        public int OutClientState;

        public AttackSource()
        {
        }

        public AttackSource(AttackProp attack)
        {
            Attack = attack;
        }
    }
}
