/*
 * Declares the contract for a unit's card-skill module, extending ICardModule. An implementation
 * is bound to its owner unit through Init, then receives periodic Update calls and hit callbacks
 * both when the owner deals damage and when it takes it. Card weights, added cards and pending
 * strengthen effects are managed through the same object. Dispose ends its life.
 */
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;

using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommonServer.XLS.Data;
using XmdsCommonSkill.Plugin.CardSkill;

using ICardModule = CommonAI.data.ICardModule;

namespace XmdsCommon.CYVATROModule.Interface;
public interface IJSCardSkillModule : ICardModule
{
	void Init(XmdsVirtual owner);
	void Update(int interval, bool slowRefresh);
	void OnHitOther(XmdsVirtual hitter, AttackSource source, int damage, DamageType damageType);
	void OnHitDamage(XmdsVirtual attacker, AttackSource source, int damage, DamageType damageType);
	void Dispose();
	void ReloadCardSkillWeight();
	void OnSkillDataChange(GameSkill info);
	void OnInitOver(GameSkill gs, IJSGCardSkill cardSkill);
	//权重修改
	void ChangeCardWeight(CardType type, CardRateChgType chgType, int value, int validTime, bool isPrecent = true, int validTimes = -1, int uniqueID = 0);
	//添加卡片
	void AddCard(CardType type, int nums);
	/// <summary>
	/// Overload that takes a count and a random flag instead of a specific CardType.
	/// </summary>
	void AddCard(int nums, bool random);

	GetCardData GetLastCardData();
	void TriggerSkillLoadStrength(CardSkillData skillData, int sameNums);
	IntIntData GetStrengthInfo(CardStrengthenType strgnthenType);
	/// <summary>
	/// Only type, strengthen kind, two values and validTime must be given; validTimes defaults to
	/// -1, needSames to 0, dmgType to None and layerRules to null.
	/// </summary>
	NextCardStrengthenInfo AddNextStrengthInfo(CardType type, CardStrengthenType strenghType,
		int value1, int value2, int validTime, int validTimes = -1, byte needSames = 0, DamageType dmgType = DamageType.None, CardLayerRule layerRules = null);
}
