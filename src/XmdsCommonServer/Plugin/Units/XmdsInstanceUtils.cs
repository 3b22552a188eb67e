/*
 * Classifies buffs for combat logic. IsDebuff tests one ability against nine debuff values.
 * IsControlBuff checks a template's silent, no-move and stun flags first, then scans its ability
 * list. IsControlBuff_Monster does the same scan, but it does not count LIMIT_ATTACK as control.
 */
using CommonAI.Zone;
using System.Collections.Generic;
using XmdsCommon.Plugin;
using static XmdsCommon.Plugin.XmdsBuffProperties;

namespace XmdsCommonServer.Plugin.Units
{
    public class XmdsInstanceUtils
    {
        public static bool IsDebuff(XmdsBuffAbility ability)
        {
            // Nine abilities count as a debuff; any other value returns false.
            if (ability == XmdsBuffAbility.DEBUFF_MECH ||
                ability == XmdsBuffAbility.LIMIT_SKILL||
                ability == XmdsBuffAbility.SNARE||
                ability == XmdsBuffAbility.LIMITED_LINKING||
                ability == XmdsBuffAbility.BURNING||
                ability == XmdsBuffAbility.LIMITED_PATROL||
                ability == XmdsBuffAbility.LIMIT_ATTACK||
                ability == XmdsBuffAbility.SILENCE ||
                ability == XmdsBuffAbility.IGNITE)
            {
                return true;
            }
        
            return false;
        }

 

        //判断控制技能 针对玩家
        public static  bool IsControlBuff(BuffTemplate buff)
        {
            // The template flags decide first, so a stun buff is control even without an ability
            // list.
            if (buff.IsSilent || !buff.IsCanMove || buff.MakeStun)
                return true;

            XmdsBuffProperties properties = buff.Properties as XmdsBuffProperties;
            // Properties of another type fail the cast and give false, the same as a missing list.
            if (properties == null || properties.BuffAbilityList == null)
                return false;

            List<XmdsBuffAbilityNode> abilityList = properties.BuffAbilityList;
            for (int i = 0; i < abilityList.Count; ++i)
            {
                // Returns on the first control ability; for example, a list of BURNING then SNARE
                // is true at index 1.
                if (IsControlAbilityBuff(abilityList[i].ability))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The player-side set is SNARE, SILENCE, LIMITED_LINKING, LIMITED_PATROL and LIMIT_ATTACK.
        /// </summary>
        private static bool IsControlAbilityBuff(XmdsBuffAbility ability)
        {
            if (ability == XmdsBuffAbility.SNARE ||
                ability == XmdsBuffAbility.SILENCE ||
                ability == XmdsBuffAbility.LIMITED_LINKING||
                ability == XmdsBuffAbility.LIMITED_PATROL||
                ability == XmdsBuffAbility.LIMIT_ATTACK)
            {
                return true;
            }
            return false;
        }

        //判断控制技能 针对怪物
        public static bool IsControlBuff_Monster(BuffTemplate buff)
        {
            // Uses the same flag shortcut as the player check.
            if (buff.IsSilent || !buff.IsCanMove || buff.MakeStun)
                return true;

            XmdsBuffProperties properties = buff.Properties as XmdsBuffProperties;
            if (properties == null || properties.BuffAbilityList == null)
                return false;

            List<XmdsBuffAbilityNode> abilityList = properties.BuffAbilityList;
            for (int i = 0; i < abilityList.Count; ++i)
            {
                if (IsControlAbilityBuff_Monster(abilityList[i].ability))
                    return true;
            }
            return false;
        }

        private static bool IsControlAbilityBuff_Monster(XmdsBuffAbility ability)
        {
            // Same as the player set minus LIMIT_ATTACK, so an attack-limit buff controls players
            // but not monsters.
            if (ability == XmdsBuffAbility.SNARE ||
                ability == XmdsBuffAbility.SILENCE ||
                ability == XmdsBuffAbility.LIMITED_LINKING||
                ability == XmdsBuffAbility.LIMITED_PATROL)
            {
                return true;
            }
            return false;
        }
    }
}
