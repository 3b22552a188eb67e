/*
 * Declares the delegate signatures that skill hooks must match, covering hits, damage, healing,
 * MP, buffs, launches, triggers, card balls and spells. Many hooks take ref or out parameters, so
 * a handler can rewrite values such as damage, buff template, launch state or spell start
 * position. Several return bool or a number that the caller acts on. AbstractSkillType closes the
 * file with four plain values.
 */
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;

using XmdsCommon;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;
using XmdsCommonSkill.Plugin.CardSkill;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;

/// <summary>
/// Handler receives a target and skill and returns a unit chosen as the attack target.
/// </summary>
public delegate XmdsVirtual IGetAtkTarget(XmdsVirtual target, GameSkill sk);
/// <summary>
/// source is passed by ref so a handler can replace the attack source before damage is worked out.
/// </summary>
public delegate void IGetSkillDamageInfo(XmdsVirtual attacker, XmdsVirtual hitter, ref AttackSource source, GameSkill gs);
/// <summary>
/// result and damage are both ref, so a handler can rewrite the damage number and the attack result
/// together.
/// </summary>
public delegate bool ICalDamage(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, GameSkill gs, ref XmdsVirtual.AtkResult result, ref int damage);
public delegate void ICalThreadValue(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, GameSkill gs, ref XmdsVirtual.AtkResult result);
/// <summary>
/// Returns a float damage value. isEndDispatch is ref so a handler can set a flag the caller reads
/// after the call.
/// </summary>
public delegate float IOnHit(float damage, XmdsVirtual hitted, XmdsVirtual attacker, AttackSource source, ref XmdsVirtual.AtkResult result, CommonAI.Data.DamageType damageType, GameSkill skill, ref bool isEndDispatch);
public delegate bool IOnKillOtherUnitEvent(XmdsVirtual attacker, XmdsVirtual deader, GameSkill info);
/// <summary>
/// finalHP is out, so every handler must assign it before returning, even when it returns false.
/// </summary>
public delegate bool IAddOtherHPEvent(int hp, InstanceUnit sender, InstanceUnit hitter, AttackSource source, out int finalHP);
/// <summary>
/// Returns an integer and exposes the same ref isEndDispatch flag as IOnHit.
/// </summary>
public delegate int IShareMasterDmgEvent(int hp, InstanceUnit sender, InstanceUnit unit, GameSkill info, ref bool isEndDispatch);
/// <summary>
/// finalMP is out and must be assigned before returning. Unlike IAddOtherHPEvent, source comes last
/// here.
/// </summary>
public delegate bool IReduceOtherMpEvent(int mp, InstanceUnit sender, InstanceUnit hitter, out int finalMP, AttackSource source);

/// <summary>
/// buff is ref so a handler can swap in a different template before it is applied.
/// </summary>
public delegate bool ITryAddBuffEvent(ref BuffTemplate buff, XmdsVirtual attacker, XmdsVirtual hitter, GameSkill skill);
public delegate void ISendBuffEvent(BuffTemplate buff, XmdsVirtual attacker, XmdsVirtual hitter);
/// <summary>
/// ref buff plus a BuffRemoveType lets a handler change the template during Normal, Replace or
/// Remove removal.
/// </summary>
public delegate bool IRemoveBuffEvent(ref BuffTemplate buff, XmdsVirtual player, BuffRemoveType type);
public delegate void IOnBuffEvent(XmdsVirtual unit, InstanceUnit.BuffState buff, string result, GameSkill sk);

public delegate bool ITestLaunchSkill(XmdsVirtual unit, InstanceUnit.SkillState skill, GameSkill sk);
public delegate void IOnTriggerStart(XmdsVirtual unit, XmdsVirtual target, UnitTriggerTemplate trigger, GameSkill sk);

/// <summary>
/// Receives the finished launch state and returns an integer to the caller.
/// </summary>
public delegate int ILaunchSkillOver(GameSkill info, XmdsVirtual attacker, InstanceUnit.SkillState state);
public delegate void IStateSkillEnd(XmdsVirtual owner, InstanceUnit.StateSkill state, GameSkill gs);

public delegate bool ISkillBlockEvent(XmdsVirtual launcher, InstanceUnit.StateSkill skill, InstanceUnit.State newState);

/// <summary>
/// Both skill state and launch parameters are ref, so a handler can alter them before launch.
/// </summary>
public delegate bool ITryLaunchSkillEvent(GameSkill skillInfo, ref InstanceUnit.SkillState skill, XmdsVirtual launcher, ref InstanceUnit.LaunchSkillParam param);

/// <summary>
/// 触发宠物充能技能前
/// </summary>
public delegate bool ITriggerPetSkillEvent(GameSkill skillInfo, ref InstanceUnit.SkillState skill, XmdsVirtual launcher, ref InstanceUnit.LaunchSkillParam param);


/// <summary>
/// CreateCardBallSource tells the handler whether a ball came from Normal play or from CardLogic
/// itself.
/// </summary>
public delegate bool ITryAddCardBallEvent(XmdsVirtual player, CreateCardBallSource type, CommonAI.Data.CardType cardType);

public delegate bool ITriggerCardSkillEvent(XmdsVirtual player, XmdsVirtual hitter, GameSkill info, CommonAI.Data.CardType cardType, int sameNums);

/// <summary>
/// spell, createData and both start coordinates are ref, so a handler may replace the spell and
/// move its start point.
/// </summary>
public delegate void ITrySendSpellEvent(GameSkill skill, XmdsVirtual launcher, LaunchSpell launch, ref SpellTemplate spell, ref CommonAI.Data.CYVATROCreateSpellData createData, ref float startX, ref float startY);
/// <summary>
/// Receives the final spell and start coordinates by value after sending.
/// </summary>
public delegate void ISendSpellOverEvent(LaunchSpell launch, XmdsVirtual launcher, SpellTemplate spell, GameSkill skill, float startX, float startY);


/// <summary>
/// Implicit values run from 0 for Value1 to 3 for Value4.
/// </summary>
public enum AbstractSkillType
{
    Value1,
    Value2,
    Value3,
    Value4,
};
