using System.Collections.Generic;
using CommonAI.Zone;
using XmdsCommon.Plugin;

namespace XmdsCommon.Message
{
    /// <summary>
    /// The damage one player dealt to a monster.
    /// </summary>
    public class PlayerDamageInfo
    {
        public string PlayerUUID;
        public int Damage;
        public XmdsUnitBaseInfo PlayerInfo;
    }

    /// <summary>
    /// The damage ranking on a monster, with the asking player's own rank and damage (0 if none).
    /// </summary>
    public class MonsterSufferDamageInfoB2C : ObjectEvent
    {
        public int PlayerDamage;
        public int PlayerRank;
        public List<PlayerDamageInfo> InfoList;
    }
}
