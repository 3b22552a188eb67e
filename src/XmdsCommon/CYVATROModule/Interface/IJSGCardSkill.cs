/*
 * Contract for one card skill: it maps a skill level and a sameNums count to an effect ID, and
 * triggers the skill for a player against a target.
 */
using CommonAI.Zone.Formula;

using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonSkill.Plugin.CardSkill;

namespace XmdsCommon.CYVATROModule.Interface;
public interface IJSGCardSkill
{
	int GetEffectID(int skillLv, int sameNums);
	void TriggerCardSkill(XmdsVirtual player, XmdsVirtual hitter, AttackSource source, CardSkillData skillData, int sameNums);
}
