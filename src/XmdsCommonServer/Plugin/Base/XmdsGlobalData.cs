/*
 * Holds process-wide static tables keyed by skill id: talent values and per-skill shield-break
 * values.
 */
using CommonLang;
using XmdsCommonServer.XLS.Data;
namespace XmdsCommonServer.Plugin.Base
{
    public class XmdsGlobalData
    {
        public static readonly XmdsSkillValue DefaultValue = new XmdsSkillValue("", false);

        private static HashMap<int, XmdsSkillValue> mTalentInfo = new HashMap<int, XmdsSkillValue>();
        public static void PutTalentData(int skillID, XmdsSkillValue data)
        {
	        // The data is stored only when value 1 or 2 is positive, so any other talent reads
	        // back as DefaultValue.
	        if (data.GetValue(1) > 0 || data.GetValue(2) > 0) {
                mTalentInfo.Put(skillID, data);
            }
        }

        public static XmdsSkillValue GetTalentData(int skillID)
        {
            XmdsSkillValue data;
            mTalentInfo.TryGetValue(skillID, out data);
            // Missing talents return the shared DefaultValue instead of null.
            return data == null ? DefaultValue : data;
        }

        private static HashMap<int, int> mSkillBreakShieldValue = new HashMap<int, int>();
        public static void PutSkillBreakShieldValue(int skillId, int value)
        {
            mSkillBreakShieldValue.Put(skillId, value);
        }
        public static int GetSkillBreakShieldValue(int skillId)
        {
            return mSkillBreakShieldValue.Get(skillId);
        }
    }
}
