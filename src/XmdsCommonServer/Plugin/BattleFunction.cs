using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;

namespace XmdsCommonServer.Plugin
{
    /// <summary>
    /// Runs special battle functions by id: the BattleFunctionEvent registered under that id.
    /// A subclass set with SetFactory replaces the default instance.
    /// </summary>
    public class BattleFunction
    {
        private static BattleFunction s_instance = new BattleFunction();

        public static BattleFunction GetInstance()
        {
            return s_instance;
        }

        public static void SetFactory(BattleFunction factory)
        {
            s_instance = factory;
        }

        /// <summary>
        /// Runs the event registered under id from src on dst; false when there is none.
        /// </summary>
        public virtual bool TriggrBattleFunction(int id, XmdsVirtual src, XmdsVirtual dst)
        {
            BattleFunctionEvent ev = XmdsBattleSkill.GetBattleFunctionEvent(id);
            if (ev == null)
            {
                return false;
            }
            ev.OnTrigger(src, dst);
            return true;
        }
    }
}
