using CommonAI.Zone;
using XmdsCommon.Plugin;

namespace XmdsCommon.Message
{
    /// <summary>
    /// A number floating over a unit (damage, heal, MP change...).
    /// </summary>
    public class BattleHintNumberB2C : ObjectEvent
    {
        public int Value;
        /// <summary>
        /// How the number is shown: a UnitHitEventState, 7 for an MP change.
        /// </summary>
        public byte State;
        public uint TargetObjID;
    }

    /// <summary>
    /// Kind of floating tip the scene editor can send; the client knows the values.
    /// </summary>
    public enum BattleFloatTipsType : byte
    {
    }

    /// <summary>
    /// A floating tip in battle.
    /// </summary>
    public class BattleFloatTipsEventB2C : ObjectEvent
    {
        public BattleFloatTipsType Type;
    }

    /// <summary>
    /// A text tip (a message key) for the player.
    /// </summary>
    public class ShowTipsEventB2C : ObjectEvent
    {
        public string Msg;
    }

    /// <summary>
    /// A speech bubble over the unit.
    /// </summary>
    public class BubbleTipsEventB2C : ObjectEvent
    {
        public string Msg;
    }

    /// <summary>
    /// Tells a player which player attacks it.
    /// </summary>
    public class UnderAttackNotifyB2C : ObjectEvent
    {
        public uint AttackerID;
        public XmdsUnitBaseInfo AttackerInfo;
    }
}
