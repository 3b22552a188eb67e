/*
 * Holds the skill id that boss card triggers are built around.
 */
using XmdsCommon.CYVATROModule.Interface;

namespace XmdsCommon.CYVATROModule.Interface {
    public class XmdsComSrvData
    {
        public static readonly int BOSS_CARD_SKILLID = 1999000;
    }
}
