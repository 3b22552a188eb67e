using CommonAI.Zone;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of an attack (the object in AttackProp.Properties): the skill template that made it.
    /// </summary>
    public class XmdsAttackProperties : IAttackProperties
    {
        public int SkillTemplateID;

        public int GetAttackID()
        {
            return SkillTemplateID;
        }
    }
}
