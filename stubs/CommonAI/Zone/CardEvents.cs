// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Data;

namespace CommonAI.Zone
{
    /// <summary>
    /// A boss's four card slots.
    /// </summary>
    public class RefreshBossCardInfo : ObjectEvent
    {
        public byte[] cardData = new byte[4];

        public RefreshBossCardInfo(uint unitID) : base(unitID)
        {
        }
    }

    /// <summary>
    /// A boss fired a card skill.
    /// </summary>
    public class BossTriggerCardSkill : ObjectEvent
    {
        public int cardSkill;
        public CardType type;
        public byte layer;
        public byte[] cardData = new byte[4];

        public BossTriggerCardSkill(uint unitID) : base(unitID)
        {
        }
    }

    /// <summary>
    /// A player's four card slots.
    /// </summary>
    public class RefreshCardInfo : ObjectEvent
    {
        public byte[] cardData = new byte[4];
    }

    /// <summary>
    /// A player fired a card skill.
    /// </summary>
    public class PlayerLaunchCardSkill : ObjectEvent
    {
        public int cardSkill;
        public CardType type;
        public byte layer;
        public byte[] cardData = new byte[4];
    }
}
